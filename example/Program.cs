/*
 * The start. No BepInEx host runs here, so this does the host's part and no more: with the config
 * under the working directory, it starts the stand-in game in its main menu, loads the plug-in as
 * BepInEx does (a GameObject with Plugin added) and runs the game's frames. Each line of standard
 * input is a key pressed for one frame, such as tab, 2 or escape; after each line the texts on the
 * active canvases are printed, the stand-in's screen. At the end of input the game quits, which
 * writes the config.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace SuperBoplBattle.Example
{
    static class Program
    {
        static void Main()
        {
            GameWorld.MainMenu();
            new GameObject("BepInEx").AddComponent<Plugin>();
            Engine.Step(2);
            show();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                ButtonControl key = find(line.Trim());
                if (key == null) { Console.WriteLine("No key named " + line.Trim()); continue; }
                key.Press();
                Engine.Step();
                key.Release();
                Engine.Step();
                show();
            }
            Engine.Quit();
        }

        /// <summary>
        /// A key by the name of its Keyboard control less "Key": tab, escape, q, 2 (digit2Key).
        /// </summary>
        static ButtonControl find(string name)
        {
            string member = (name.Length == 1 && char.IsDigit(name[0]) ? "digit" + name : name.ToLowerInvariant()) + "Key";
            PropertyInfo property = typeof(Keyboard).GetProperty(member, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property?.GetValue(Keyboard.current) as ButtonControl;
        }

        static void show()
        {
            Console.WriteLine("--- screen ---");
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                if (!canvas.isActiveAndEnabled) { continue; }
                foreach (TMP_Text text in canvas.GetComponentsInChildren<TMP_Text>(false))
                    if (!string.IsNullOrWhiteSpace(text.text)) { Console.WriteLine(text.text); }
            }
        }
    }
}
