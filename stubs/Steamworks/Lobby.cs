/*
 * Stand-in for Facepunch.Steamworks' Lobby, written from the plug-in's callers: an in-memory lobby
 * with lobby data and per-member data. Copies of one Lobby share the same data, as every handle to a
 * Steam lobby reads the same server-side data. A default Lobby has an invalid Id and holds nothing.
 * Stand-in only: the Lobby(SteamId) constructor, AddMember, and SetMemberData(Friend, ...) for
 * setting another member's data in tests.
 */
using System.Collections.Generic;

namespace Steamworks.Data
{
    public struct Lobby
    {
        sealed class State
        {
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public readonly List<SteamId> members = new List<SteamId>();
            public readonly Dictionary<(ulong, string), string> memberData = new Dictionary<(ulong, string), string>();
        }

        State state;

        public SteamId Id { get; }

        public Lobby(SteamId id)
        {
            Id = id;
            state = new State();
        }

        public IEnumerable<Friend> Members
        {
            get
            {
                if (state == null)
                {
                    yield break;
                }
                foreach (SteamId member in state.members.ToArray())
                {
                    yield return new Friend(member);
                }
            }
        }

        public void AddMember(SteamId id)
        {
            if (state != null && !state.members.Contains(id))
            {
                state.members.Add(id);
            }
        }

        /// <summary>"" when the key is not set, as Steam returns.</summary>
        public string GetData(string key)
        {
            return state != null && state.data.TryGetValue(key, out string value) ? value : "";
        }

        public bool SetData(string key, string value)
        {
            if (state == null)
            {
                return false;
            }
            state.data[key] = value;
            return true;
        }

        public string GetMemberData(Friend member, string key)
        {
            return state != null && state.memberData.TryGetValue((member.Id.Value, key), out string value) ? value : "";
        }

        /// <summary>Sets the local user's (SteamClient.SteamId) data.</summary>
        public void SetMemberData(string key, string value)
        {
            SetMemberData(new Friend(SteamClient.SteamId), key, value);
        }

        public void SetMemberData(Friend member, string key, string value)
        {
            if (state != null)
            {
                state.memberData[(member.Id.Value, key)] = value;
            }
        }
    }
}
