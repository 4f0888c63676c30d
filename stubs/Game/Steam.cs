/*
 * Stand-in for the game's Steam side, written from the plug-in's callers: SteamManager (the lobby,
 * its connections, the ability icon list), the DLC purchase check and SteamConnection. No Steam:
 * the DLC reads as not owned unless a test grants it.
 */
using System.Collections.Generic;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static SteamManager instance;
    public static bool LocalPlayerIsLobbyOwner;

    public SteamDLC dlc = new SteamDLC();
    public NamedSpriteList abilityIcons;
    public List<SteamConnection> connectedPlayers = new List<SteamConnection>();
    public Lobby currentLobby;
    /// <summary>Stand-in only: how many lobby init packets were broadcast.</summary>
    public int LobbyInitPacketsSent;

    private void Awake()
    {
        instance = this;
    }

    // Sends the lobby's settings (such as GameLobby.nrOfAbilities) to every member; here counted.
    public void BroadcastLobbyInitPacket()
    {
        LobbyInitPacketsSent++;
    }
}

// The purchase check for the ability DLC. Not owned: nothing in the game stand-in grants it.
public class SteamDLC
{
    private bool owned;

    public bool HasDLC()
    {
        return owned;
    }

    /// <summary>For tests only: makes HasDLC() answer owned. Nothing in the stand-in calls this.</summary>
    public void GrantForTest()
    {
        owned = true;
    }
}

// Another member of the lobby.
public class SteamConnection
{
    public bool lobby_isReady;
    public SteamId id;
}
