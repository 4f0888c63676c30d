/*
 * Holds back setting changes made while the panel pauses a local round. open notes the values the
 * running match uses (the entries OnlineSync shares and the game's ability count) and puts back any
 * changes still waiting from an earlier pause, so the panel shows what the player chose. close keeps
 * what differs from the match's values as pending and puts the match's values back, so the round
 * plays on with its own settings. apply puts the pending values in place once the match is over,
 * or on quit.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
namespace SuperBoplBattle;

public static class PendingSettings {
	/// <summary>
	/// True while any change waits for the match to end.
	/// </summary>
	public static bool waiting;
	/// <summary>
	/// The values the running match uses, noted by open; abilities is the game's stored count.
	/// </summary>
	static readonly Dictionary<ConfigEntryBase, object> match = new();
	static int abilities;
	/// <summary>
	/// The changes waiting; pendingAbilities is 0 when the count is not among them.
	/// </summary>
	static readonly Dictionary<ConfigEntryBase, object> pending = new();
	static int pendingAbilities;

	public static void open() {
		// close put the match's values back, so the values in place now are the match's.
		match.Clear();
		foreach (ConfigEntryBase entry in OnlineSync.entries()) match[entry] = entry.BoxedValue;
		Settings settings = Settings.Get();
		// stored skips the round's rolled count and reads the player's own setting.
		abilities = RandomAmountGetter.stored(settings);
		if (!waiting) return;
		foreach (KeyValuePair<ConfigEntryBase, object> pair in pending) pair.Key.BoxedValue = pair.Value;
		if (pendingAbilities > 0) settings.NumberOfAbilities = pendingAbilities;
		BannedAbilities.reload();
	}

	public static void close() {
		// The panel showed every waiting change, so what differs now is the whole of what waits;
		// a change set back before closing drops out.
		pending.Clear();
		foreach (KeyValuePair<ConfigEntryBase, object> pair in match) {
			if (Equals(pair.Key.BoxedValue, pair.Value)) continue;
			pending[pair.Key] = pair.Key.BoxedValue;
			pair.Key.BoxedValue = pair.Value;
		}
		Settings settings = Settings.Get();
		int chosen = RandomAmountGetter.stored(settings);
		pendingAbilities = chosen != abilities ? chosen : 0;
		if (pendingAbilities > 0) settings.NumberOfAbilities = abilities;
		waiting = pending.Count > 0 || pendingAbilities > 0;
		// The in-memory ban set follows the stored string back to the match's bans.
		BannedAbilities.reload();
	}

	public static void apply() {
		foreach (KeyValuePair<ConfigEntryBase, object> pair in pending) pair.Key.BoxedValue = pair.Value;
		if (pendingAbilities > 0) Settings.Get().NumberOfAbilities = pendingAbilities;
		pending.Clear();
		pendingAbilities = 0;
		BannedAbilities.reload();
		Persist.dirty = true;
		waiting = false;
	}
}
