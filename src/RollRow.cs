/*
 * Keeps one panel line's values and colors in two parallel lists that add keeps equal in length.
 * text renders TextMeshPro rich text, and length gives the plain width that RollDisplay sizes the
 * panel by.
 */
using System.Collections.Generic;
using System.Text;

namespace SuperBoplBattle
{
    // One line of the panel: a label followed by its values, each tagged with a color.
    public class RollRow
    {
        readonly List<string> texts = new List<string>();
        readonly List<string> colors = new List<string>();
        public string label;

        /// <summary>
        /// Shows two decimals and an "x", so 1.5 becomes "1.50x".
        /// </summary>
        public void add(double value, string color) { add(value.ToString("0.00") + "x", color); }

        public void add(string value, string color)
        {
            texts.Add(value);
            colors.Add(color);
        }

        public string text
        {
            get
            {
                StringBuilder result = new StringBuilder(label);
                for (int i = 0; i < texts.Count; i++)
                    result.Append(" <color=#").Append(colors[i]).Append(">").Append(texts[i]).Append("</color>");
                return result.ToString();
            }
        }

        // The characters shown, color tags left out.
        public int length
        {
            get
            {
                int result = label.Length;
                for (int i = 0; i < texts.Count; i++)
                    result += texts[i].Length + 1;
                return result;
            }
        }
    }
}
