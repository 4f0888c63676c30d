/*
 * Online sync through OnlineSync.tick as the menu host runs it each frame: the lobby host
 * publishes its non-default synced settings as chunks with a "1.23.4|chunks|hash" header, sets its
 * member marker and pushes its ability count; a member applies a complete body (missing or refused
 * entries to default), reloads bans, ignores incomplete or mismatched bodies and gets its own
 * values back on leaving or quitting.
 */
using System.IO;
using Steamworks;
using Steamworks.Data;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class OnlineSyncTests
    {
        const string key = "SuperBoplBattle";

        /// <summary>A lobby of players 1 and 2, the other player already marked; this client is local.</summary>
        static Lobby join(ulong local, bool owner)
        {
            Lobby lobby = new Lobby(100);
            lobby.AddMember(1);
            lobby.AddMember(2);
            lobby.SetMemberData(new Friend(3 - local), key, "1.23.4");
            SteamClient.IsValid = true;
            SteamClient.SteamId = local;
            SteamManager.instance.currentLobby = lobby;
            SteamManager.LocalPlayerIsLobbyOwner = owner;
            return lobby;
        }

        /// <summary>Switches this client to player 2, a member of the same lobby.</summary>
        static void becomeMember()
        {
            SteamClient.SteamId = 2;
            SteamManager.LocalPlayerIsLobbyOwner = false;
        }

        [Fact]
        public void HostPublishesAndAMemberFollowsUntilLeaving()
        {
            Host.start();
            Lobby lobby = join(1, true);
            GameLobby.isOnlineGame = true;
            Settings.Get().TrueNumberOfAbilities = 2;
            Features.jumps.Value = 2;
            Rando.display.Value = true;
            BannedAbilities.stored.BoxedValue = "Dash";
            Host.step();
            string[] header = lobby.GetData(key).Split('|');
            Assert.Equal(new[] { "1.23.4", "1" }, header[..2]);
            string body = lobby.GetData(key + ".0");
            Assert.Equal("Match.JumpsAmount=2\nAbilities.Banned=Dash\n", body);
            Assert.Equal("1.23.4", lobby.GetMemberData(new Friend(1), key));
            Assert.Equal(2, GameLobby.nrOfAbilities);
            Assert.Equal(1, SteamManager.instance.LobbyInitPacketsSent);
            Host.step(40);
            Assert.True(OnlineSync.active);

            // The same client as a member with its own values: the host's body replaces them.
            becomeMember();
            Features.jumps.Value = 1;
            Features.castTenths.Value = 7;
            BannedAbilities.stored.BoxedValue = "Rock";
            BannedAbilities.reload();
            Host.step(40);
            Assert.True(OnlineSync.following);
            Assert.True(OnlineSync.active);
            Assert.Equal(2, Features.jumps.Value);
            Assert.Equal(10, Features.castTenths.Value);
            Assert.True(BannedAbilities.contains("Dash"));
            Assert.False(BannedAbilities.contains("Rock"));

            SteamManager.instance.currentLobby = default;
            Host.step(40);
            Assert.False(OnlineSync.following);
            Assert.Equal(1, Features.jumps.Value);
            Assert.Equal(7, Features.castTenths.Value);
            Assert.True(BannedAbilities.contains("Rock"));
            SteamClient.IsValid = false;
        }

        [Fact]
        public void MemberWaitsForTheWholeBodyRefusesBadValuesAndRestoresOnQuit()
        {
            Host.start();
            Lobby lobby = join(1, true);
            // Over 4000 characters: two chunks. A NaN the host holds is refused by the member.
            BannedAbilities.stored.BoxedValue = "Dash," + new string('x', 4100);
            Features.playerScale.Value = double.NaN;
            Features.jumps.Value = 2;
            Host.step();
            string header = lobby.GetData(key);
            Assert.StartsWith("1.23.4|2|", header);
            string second = lobby.GetData(key + ".1");

            becomeMember();
            Features.jumps.Value = 1;
            Features.playerScale.Value = 5;
            lobby.SetData(key + ".1", "");
            Host.step(40);
            Assert.False(OnlineSync.following);
            Assert.Equal(1, Features.jumps.Value);

            lobby.SetData(key + ".1", second);
            lobby.SetData(key, header + "0");
            Host.step(40);
            Assert.Equal(1, Features.jumps.Value);

            lobby.SetData(key, header);
            Host.step(40);
            Assert.Equal(2, Features.jumps.Value);
            Assert.Equal(0, Features.playerScale.Value);
            Assert.True(BannedAbilities.contains("Dash"));

            // A header from another version is not followed.
            lobby.SetData(key, "1.0.0" + header.Substring(6));
            Host.step(40);
            Assert.Equal(1, Features.jumps.Value);
            lobby.SetData(key, header);
            Host.step(40);
            Assert.Equal(2, Features.jumps.Value);

            UnityEngine.Engine.Quit();
            Assert.Equal(1, Features.jumps.Value);
            Assert.Equal(5, Features.playerScale.Value);
            Assert.Contains("JumpsAmount = 1", File.ReadAllText(Host.configPath));
            SteamClient.IsValid = false;
        }
    }
}
