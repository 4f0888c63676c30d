/*
 * Per-use value labels (ValueLabels): with unique properties and a random dash property, a
 * dash shows its rolled values in a label above the player who dashed, which fades away; with
 * Display randomizations off no label is shown.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class ValueLabelTests
    {
        static GameObject label() => Object.FindObjectsOfType<Canvas>().Select(c => c.gameObject).SingleOrDefault(g => g.name == "SuperBoplBattleValues");

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DashShowsItsRolledValuesAboveItsPlayerOnlyWithDisplayOn(bool display)
        {
            Host.start("[Randomizer]\nDisplayRandomizations = " + display + "\n[Abilities]\nUniqueProperties = true\nDashLengthRandom = true\n");
            GameWorld.LocalRound(2);
            Host.step();
            SlimeController player = Object.FindObjectsOfType<SlimeController>().Single(s => s.GetPlayerId() == 1);
            player.transform.position = new Vector3(300, 200, 0);
            player.EnterAbility(0, false); // slot 0 holds the dash
            Host.step();
            if (!display)
            {
                Assert.Null(label());
                return;
            }
            Dash dash = player.abilities[0].GetComponent<Dash>();
            string text = string.Join("\n", label().GetComponentsInChildren<TextMeshProUGUI>(false).Select(t => t.text));
            Match length = Regex.Match(text, @"Dash length <color=#\w+>([0-9.]+)x</color>");
            Assert.True(length.Success, text);
            Assert.InRange(double.Parse(length.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), (double)dash.dashLength / 4 - 0.006, (double)dash.dashLength / 4 + 0.006);
            Assert.Matches(@"Dash speed <color=#\w+>1\.00x</color>", text);
            Transform box = label().transform.GetChild(0);
            Assert.Equal(300f, box.position.x, 1);
            Assert.True(box.position.y > 200f);
            Host.step(200);
            Assert.Null(label());
        }
    }
}
