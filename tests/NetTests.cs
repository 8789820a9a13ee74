/*
 * These tests cover the three kinds of session Host.Join can set up: a modded server joined as
 * admin, the same server joined as a plain player, and a server without the mod. They also cover a
 * sync package in another format, which is refused, and leaving, which drops the server's copy so
 * the next session starts from the kept settings.
 */
using Xunit;

namespace TrophyTweaks.Tests
{
    public class NetTests : HostTest
    {
        [Fact]
        public void Admin_ApplyGoesToTheServerWhichKeepsItAndSendsItBack()
        {
            Host.Join(true, true);
            // While the player is on a modded server, the active settings are the server's copy
            // rather than Local.
            Assert.Same(Net.ServerSettings, TrophyTweaksPlugin.Active);
            OpenMenu();
            Host.Click("Same chance for all trophies");
            Host.Click("Apply");
            Assert.Contains("Sent to the server", Texts);
            Assert.Equal(ChanceMode.Fixed, TrophyTweaksPlugin.Local.Mode);
            Assert.Equal(ChanceMode.Fixed, Net.ServerSettings.Mode);
            // In fixed mode at the chance it starts with, every one of the 20 boars drops its
            // trophy.
            Assert.Equal(20, Host.Kill("Boar", 20, 1)["TrophyBoar"]);

            // A send that cannot reach the server leaves the edit unsaved, so Cancel still takes it back.
            Host.Click("Multiply the vanilla chance");
            // Emptying the peer list leaves no server for Apply to send to.
            ZNet.instance.GetPeers().Clear();
            Host.Click("Apply");
            Assert.Contains("Couldn't reach the server", Texts);
            Host.Click("Cancel");
            Host.Frame();
            // The Multiplier label no longer being on screen shows that Cancel brought the window
            // back to fixed mode.
            Assert.DoesNotContain("Multiplier", Texts);
        }

        [Fact]
        public void Player_WindowIsReadOnlyAndARequestIsRefusedAndAnswered()
        {
            Host.Join(true, false);
            OpenMenu();
            Assert.Contains("Server settings: only the host or an admin can change them.", Texts);
            Host.Click("Same chance for all trophies");
            Host.Frame();
            Assert.Contains("Multiplier", Texts);

            // The copy is switched to Fixed here so that reading Multiply afterwards shows the
            // server's answer replaced it.
            Net.ServerSettings.Mode = ChanceMode.Fixed;
            string log = Logged(() => Net.SendToServer(new TrophySettings { Mode = ChanceMode.Fixed }));
            Assert.Contains("Rejected settings change from a non-admin player (Player)", log);
            Assert.Equal(ChanceMode.Multiply, TrophyTweaksPlugin.Local.Mode);
            Assert.Equal(ChanceMode.Multiply, Net.ServerSettings.Mode);
        }

        [Fact]
        public void VanillaServer_ShowsTheNoticeAndApplyKeepsLocally()
        {
            Host.Join(false, false);
            OpenMenu();
            Assert.Contains("The server has no TrophyTweaks: these settings work only for you.", Texts);
            Host.Click("Same chance for all trophies");
            Host.Click("Apply");
            Assert.Contains("Saved", Texts);
            Assert.Equal(ChanceMode.Fixed, TrophyTweaksPlugin.Local.Mode);
        }

        [Fact]
        public void OtherFormats_AreRefused_AndANewSessionDropsTheServersCopy()
        {
            Host.Join(true, true);
            ZPackage pkg = new ZPackage();
            // The package holds only the number 2, which both sides read as sync format 2 and
            // refuse.
            pkg.Write(2);
            ZNet.instance.GetServerRPC().Invoke("TrophyTweaks_Set", pkg);
            // The refused Set changes nothing, so Local is still vanilla.
            Assert.True(TrophyTweaksPlugin.Local.SameAs(TrophySettings.Vanilla()));
            string log = Logged(() => Host.Server.GetPeers()[0].m_rpc.Invoke("TrophyTweaks_Sync", pkg));
            Assert.Contains("[Error:TrophyTweaks] Server uses another TrophyTweaks version (sync format 2)", log);
            // A refused Sync leaves in place the server copy the client already had.
            Assert.NotNull(Net.ServerSettings);

            Host.Leave();
            Assert.Null(Net.ServerSettings);
        }
    }
}
