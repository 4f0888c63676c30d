/*
 * Holds the data for one random-weights settings row; info is a Func, so its text is produced each
 * time it is called rather than stored.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    /// <summary>
    /// One line and its controls: the title, the master switch, the sliders, the line's own
    /// switch and the info text.
    /// </summary>
    public class RandomRow
    {
        public string title;
        public SettingsEntry master;
        public SettingsEntry[] sliders;
        public SettingsEntry sub;
        public Func<string> info;
    }
}
