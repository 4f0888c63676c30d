/*
 * Holds no logic: it bundles the rectangle, settings entry, press and alternate callbacks, enabled
 * test, reason, hover rectangle and labels for one focus target.
 */
using System;
using UnityEngine;

namespace SuperBoplBattle {
    public class Focus {
        public RectTransform rect;
        public SettingsEntry entry;
        public Action press;
        public Action alternate;
        public Func<bool> enabled;
        public Func<string> reason;
        public RectTransform hover;
        public string key;
        public string title;
        public string caption;
    }
}
