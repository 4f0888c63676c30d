/*
 * Stand-in for Facepunch.Steamworks' client types, written from the plug-in's callers: SteamClient
 * (whether Steam is up and the local user's id), SteamId and Friend. No Steam, no network: the host
 * or a test sets IsValid and SteamId.
 */
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        public static bool IsValid { get; set; }
        public static SteamId SteamId { get; set; }
    }

    public struct SteamId : IEquatable<SteamId>
    {
        public ulong Value;

        public bool IsValid => Value != 0;

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static implicit operator ulong(SteamId id) => id.Value;

        public bool Equals(SteamId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SteamId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(SteamId a, SteamId b) => a.Value == b.Value;
        public static bool operator !=(SteamId a, SteamId b) => a.Value != b.Value;
        public override string ToString() => Value.ToString();
    }

    public struct Friend
    {
        public SteamId Id;

        public Friend(SteamId id)
        {
            Id = id;
        }
    }
}
