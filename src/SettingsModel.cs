/*
 * Holds the settings model: a card groups a random entry, a sub entry, and lists of fixed and
 * random entries, while each entry reaches its low and high values through get and store
 * delegates. An entry can put back its saved initial values, map a number to a clamped step index,
 * and swap a reversed low/high pair, setting Persist.dirty whenever it writes a value.
 */
using System;
using TMPro;
using UnityEngine;

namespace SuperBoplBattle
{
	public class Scale
	{
		public double origin;
		public double unit = 1;
		public bool signed;
		public bool whole;
		public string suffix = "";
		public double floor = double.NegativeInfinity;
		public double ceiling = double.PositiveInfinity;
	}

	public class SettingsEntry
	{
		public string label, helpKey, helpTitle;
		public EntryKind kind;
		public bool wide;
		public float share = 0.4f;
		public string[] names;
		public int max, mark = -1;
		public float valueMin = 0.56f;
		public TextAlignmentOptions valueAlign = TextAlignmentOptions.MidlineRight;
		public Func<int> get; public Action<int> set;
		public Func<int> getHigh; public Action<int> setHigh;
		public int[] marks;
		public Func<bool> enabled;
		public string reason;
		public bool synced, localOnly;
		public float captionWidth;
		public bool inline;
		public string prefix = "";
		public float arrow = 44f;
		public bool focused, highActive;
		public RectTransform[] parts;
		public Func<double> value;
		public Action<double> store;
		public Func<double> valueHigh;
		public Action<double> storeHigh;
		public Func<double, float> position;
		public Func<int, double> valueAt;
		public Func<double, string> format;
		public Func<string, double?> parse;
		public Func<double, double> rank;
		public double? initial;
		public double? initialHigh;

		/// <summary>
		/// Takes initialHigh or initial; a null default leaves both the value and the dirty flag
		/// untouched.
		/// </summary>
		public void restore(bool high)
		{
			double? value = high ? initialHigh : initial;
			if (value == null) return;
			if (high) storeHigh(value.Value);
			else store(value.Value);
			Persist.dirty = true;
		}

		public void restoreAll()
		{
			restore(false);
			restore(true);
		}

		/// <summary>
		/// Rounds the position delegate's result and clamps it to 0..max; for example, 2.6 with max
		/// 2 gives 2, and -0.4 gives 0.
		/// </summary>
		public int index(double number) => Mathf.Clamp(Mathf.RoundToInt(position(number)), 0, max);

		/// <summary>
		/// Compares through rank, so the order can differ from that of the raw numbers.
		/// </summary>
		public bool swapped => rank(value()) > rank(valueHigh());

		public void normalize()
		{
			if (!swapped) return;
			double low = value();
			store(valueHigh());
			storeHigh(low);
			Persist.dirty = true;
		}
	}

	public class SettingCard
	{
		public string title;
		public string helpKey, helpTitle;
		public string randomKey;
		public SettingsEntry random, sub;
		public SettingsEntry[] fixedEntries;
		public SettingsEntry[] randomEntries;
		public Func<string> info;
		public bool wide;
	}
}
