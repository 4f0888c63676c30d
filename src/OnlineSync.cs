/*
 * tick calls poll on a timer and stops for good after any exception. poll works out this client's
 * role in the current lobby. The host restores its own values, publishes its non-default settings
 * as chunked lobby data under a header, and pushes its ability count. A member between matches
 * reads and checks those chunks and applies them with follow. The own dictionary ties following to
 * restore: it holds the local values taken on the first follow, and restore writes them back and
 * clears it. published and applied remember the last body sent or applied, so unchanged polls do
 * no work.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SuperBoplBattle {
    /// <summary>
    /// The host publishes every shared setting that is not at its default into the lobby data,
    /// split into chunks. Everyone else puts their own values aside and follows the host. They
    /// get their own values back on leaving. Only "1.23.4|..." lobbies count.
    /// </summary>
    public static class OnlineSync {
        public const string hostReason = "Set by the lobby host";
        public const string localReason = "Local games only";
        const string key = "SuperBoplBattle";
        const string version = "1.23.4";
        const int chunkSize = 4000;
        /// <summary>
        /// chunkSize is the number of characters per lobby data value, and chunkLimit caps the
        /// count a member accepts from a header, so at most 64 chunks are read.
        /// </summary>
        const int chunkLimit = 64;
        const float interval = 0.5f;
        const float changeDelay = 0.2f;
        /// <summary>
        /// Starts one interval in the past so that the first tick polls at once.
        /// </summary>
        static float lastPoll = -interval;
        static ulong lobbyId;
        static string published;
        static string applied;
        static Dictionary<ConfigEntryBase, string> own;
        /// <summary>
        /// shared backs active. failed stays true once a poll throws, which stops all later polls.
        /// pending shortens the next wait to changeDelay.
        /// </summary>
        static bool shared;
        static bool failed;
        static bool pending;

        /// <summary>
        /// own is non-null exactly between the first follow and the next restore.
        /// </summary>
        public static bool following => own != null;

        /// <summary>
        /// True when every lobby member runs this version and this client either hosts or
        /// follows the host's settings.
        /// </summary>
        public static bool active => shared;

        /// <summary>Following a host, or in an online scene.</summary>
        public static bool online => following || SettingsMenu.onlineScene;

        public static void init(ConfigFile config) {
            // Every setting change marks pending, including the changes follow makes while
            // applying the host's body; that only brings the next poll forward.
            config.SettingChanged += delegate { changed(); };
        }

        /// <summary>A value was just changed here: publish it soon, without waiting for the poll.</summary>
        public static void changed() {
            pending = true;
        }

        public static void release() {
            restore();
        }

        public static List<ConfigEntryBase> entries() {
            List<ConfigEntryBase> list = new List<ConfigEntryBase>();
            list.AddRange(Features.matchEntries());
            list.Add(Features.preventSwap);
            list.Add(Features.bans);
            list.Add(Features.fairDraw);
            list.AddRange(Rando.all);
            // Rando.display is kept out of sync. The list order fixes the line order in current,
            // which lets follow compare a body with the local text.
            list.Remove(Rando.display);
            list.AddRange(AbilitySettings.all);
            list.Add(BannedAbilities.stored);
            return list;
        }

        static string keyOf(ConfigEntryBase entry) {
            return entry.Definition.Section + "." + entry.Definition.Key;
        }

        // FNV-1a: a hash here only has to tell "changed" from "not changed", not resist anything
        static string hash(string text) {
            uint value = 2166136261;
            foreach (char c in text) {
                // unchecked lets the multiply wrap within 32 bits. The result is sent as decimal
                // text, so host and members compare strings.
                value = unchecked((value ^ c) * 16777619u);
            }
            return value.ToString();
        }

        public static void tick() {
            float wait = pending ? changeDelay : interval;
            // With pending set, the next poll comes 0.2 s after the last one instead of 0.5 s.
            if (failed || Time.unscaledTime - lastPoll < wait) {
                return;
            }
            lastPoll = Time.unscaledTime;
            pending = false;
            try {
                poll();
            } catch (Exception e) {
                // One exception turns syncing off for the rest of the session: active reports
                // false and tick never polls again.
                failed = true;
                shared = false;
                Plugin.log.LogError(e);
            }
        }

        static void poll() {
            SteamManager manager = SteamManager.instance;
            // Outside a lobby, or with Steam unavailable, a member gets its own values back.
            if (manager == null || !SteamClient.IsValid || !manager.currentLobby.Id.IsValid) {
                restore();
                shared = false;
                return;
            }
            Lobby lobby = manager.currentLobby;
            // A new lobby holds none of this data, so forgetting published makes the host write
            // the whole body again.
            if (lobby.Id.Value != lobbyId) {
                lobbyId = lobby.Id.Value;
                published = null;
            }
            bool host = SteamManager.LocalPlayerIsLobbyOwner;
            if (host) {
                // restore runs first, so a member who becomes host goes back to its own values
                // before publishing them.
                restore();
                publish(lobby);
                sendAmount(manager);
            } else {
                // settings stay as they are while a match runs
                if (Round.current != null) {
                    // Returning here also leaves shared at its last value until the match ends.
                    return;
                }
                string data = lobby.GetData(key) ?? "";
                // A missing header, or one from another version, means this lobby is not followed.
                if (!data.StartsWith(version + "|")) {
                    restore();
                } else {
                    string body = read(lobby);
                    // An incomplete or mismatched body leaves the current values in place until a
                    // later poll reads it whole.
                    if (body != null) {
                        follow(body);
                    }
                }
            }
            // shared is true only when all members carry the marker and this client either hosts
            // or has applied a host body.
            shared = everyone(lobby) && (host || following);
        }

        /// <summary>
        /// Whether every member carries this version's marker. The local player's marker is set
        /// here when it is missing.
        /// </summary>
        static bool everyone(Lobby lobby) {
            bool all = true;
            foreach (Friend friend in lobby.Members) {
                string marker = lobby.GetMemberData(friend, key);
                if (marker != version) {
                    // The local marker is written here, but this pass still returns false; it
                    // counts from the next poll on.
                    if (friend.Id.Value == SteamClient.SteamId.Value) {
                        lobby.SetMemberData(key, version);
                    }
                    all = false;
                }
            }
            return all;
        }

        static void sendAmount(SteamManager manager) {
            Settings settings = Settings.Get();
            if (!GameLobby.isOnlineGame || Round.current != null || settings == null) {
                return;
            }
            int amount = settings.TrueNumberOfAbilities;
            // Skips when either count is not set yet or when they already match. Example: settings
            // at 3 and lobby at 2 set the lobby to 3 and broadcast once, and the next poll finds
            // them equal.
            if (amount <= 0 || GameLobby.nrOfAbilities <= 0 || GameLobby.nrOfAbilities == amount) {
                return;
            }
            GameLobby.nrOfAbilities = amount;
            manager.BroadcastLobbyInitPacket();
        }

        static string current() {
            StringBuilder sb = new StringBuilder();
            foreach (ConfigEntryBase entry in entries()) {
                // Defaults are left out, which is why follow resets any entry missing from the
                // body.
                if (Equals(entry.BoxedValue, entry.DefaultValue)) {
                    continue;
                }
                // Each line reads Section.Key=serialized value and ends in a newline.
                sb.Append(keyOf(entry)).Append('=').Append(entry.GetSerializedValue()).Append('\n');
            }
            return sb.ToString();
        }

        static void publish(Lobby lobby) {
            string body = current();
            if (body == published) {
                return;
            }
            // Rounds up: 9000 characters give 3 chunks of 4000, 4000 and 1000. An empty body gives
            // 0 chunks and only the header.
            int chunks = (body.Length + chunkSize - 1) / chunkSize;
            // Chunks are written before the header, and the hash in the header lets members reject
            // a body whose chunks do not match it yet.
            for (int i = 0; i < chunks; i++) {
                int start = i * chunkSize;
                lobby.SetData($"{key}.{i}", body.Substring(start, Math.Min(chunkSize, body.Length - start)));
            }
            // version|parts|hash
            lobby.SetData(key, version + "|" + chunks + "|" + hash(body));
            published = body;
        }

        /// <summary>Null until every chunk is there: a half-sent packet never becomes a settings change.</summary>
        static string read(Lobby lobby) {
            string[] parts = lobby.GetData(key).Split('|');
            // The header is ignored unless it has exactly three fields and a count from 0 to 64.
            if (parts.Length != 3 || !int.TryParse(parts[1], out int chunks) || chunks < 0 || chunks > chunkLimit) {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < chunks; i++) {
                // A missing chunk reads as empty and the hash check below then fails. Chunks past
                // the count, left over from a longer body, are never read.
                sb.Append(lobby.GetData($"{key}.{i}") ?? "");
            }
            string body = sb.ToString();
            if (hash(body) != parts[2]) {
                return null;
            }
            return body;
        }

        static void follow(string body) {
            // Skips only when this body was already applied and the local values still serialize
            // to it. A local edit since then makes them differ, and the body is applied again.
            if (body == applied && current() == body) {
                return;
            }
            List<ConfigEntryBase> known = entries();
            // The snapshot is taken once, on the first follow, so later bodies never overwrite the
            // values that restore brings back.
            if (own == null) {
                own = new Dictionary<ConfigEntryBase, string>();
                foreach (ConfigEntryBase entry in known) {
                    own[entry] = entry.GetSerializedValue();
                }
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in body.Split('\n')) {
                int split = line.IndexOf('=');
                // Splits at the first '=', so values may contain '='. The empty line after the
                // final newline and lines without a key are skipped.
                if (split > 0) {
                    values[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
            foreach (ConfigEntryBase entry in known) {
                // An entry the host left out is at its default there, and an entry whose value is
                // refused also falls back to its default.
                if (!values.TryGetValue(keyOf(entry), out string value) || !set(entry, value)) {
                    entry.BoxedValue = entry.DefaultValue;
                }
            }
            applied = body;
            BannedAbilities.reload();
        }

        static bool set(ConfigEntryBase entry, string value) {
            try {
                // Throws when the text does not parse for the entry's type, which is reported as
                // false.
                entry.SetSerializedValue(value);
            } catch (Exception) {
                return false;
            }
            // a NaN or infinite number is refused
            if (entry.BoxedValue is double number) {
                return !double.IsNaN(number) && !double.IsInfinity(number);
            }
            return true;
        }

        static void restore() {
            if (own == null) {
                return;
            }
            foreach (KeyValuePair<ConfigEntryBase, string> pair in own) {
                // Writes each saved value back; the change events this raises set pending again.
                pair.Key.SetSerializedValue(pair.Value);
            }
            own = null;
            // Clearing applied makes the next follow apply its body even if it is the same body as
            // before.
            applied = null;
            BannedAbilities.reload();
        }
    }
}
