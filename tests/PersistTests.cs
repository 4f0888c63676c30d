/*
 * Persist as SettingsMenu's frame drives it: a setter's change reaches the config
 * file on the next tick, but not while the left mouse button is held with the panel open; a ban
 * made in the game's ability grid, which does not mark the config dirty, reaches the file by the
 * next write, here the one on quit. Writing at once on close and quit is covered in
 * OverlayTests.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class PersistTests
    {
        static string file => File.ReadAllText(Host.configPath);

        [Fact]
        public void AChangeIsWrittenOnTheNextFrameUnlessTheMouseIsHeldOverTheOpenPanel()
        {
            Overlay.start();
            Host.press(Keyboard.current.tabKey);
            // Nothing changed since the first frame's write: no frame writes.
            File.Delete(Host.configPath);
            Host.step();
            Assert.False(File.Exists(Host.configPath));
            Overlay.flip("Auto continue");
            Host.step();
            Assert.Contains("AutoContinue = true", file);
            Mouse.current.leftButton.Press();
            Overlay.flip("Auto continue");
            Host.step(3);
            Assert.Contains("AutoContinue = true", file);
            Mouse.current.leftButton.Release();
            Host.step();
            Assert.Contains("AutoContinue = false", file);
        }

        [Fact]
        public void ABanFromTheGamesAbilityGridReachesTheFile()
        {
            Host.start();
            GameWorld.CharacterSelect(1);
            Host.step(2);
            AbilityGridEntry entry = Object.FindObjectsOfType<AbilityGridEntry>()[3];
            string name = SteamManager.instance.abilityIcons.sprites[4].name;
            Assert.NotNull(EventSystem.Click(entry.gameObject, PointerEventData.InputButton.Right));
            Assert.True(BannedAbilities.contains(name));
            Engine.Quit();
            Assert.Contains("Banned = " + name, file);
        }
    }
}
