/*
 * These tests drive the trophy window through the host the way a player would: they click on text
 * found on screen, type text and press keys, then check the texts the last frame drew. Each test
 * starts from OpenMenu and then moves through filtering, editing, applying, cancelling and the
 * ways of closing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TrophyTweaks.Tests
{
    public class MenuTests : HostTest
    {
        [Fact]
        public void Window_OpensFromTheHubFiltersEditsAndApplies()
        {
            OpenMenu();
            Assert.Contains("Trophies", Texts);
            // The full list holds six trophies, and two of them are from the Meadows.
            Assert.Contains("All (6)", Texts);
            Assert.Contains("Meadows (2)", Texts);

            // Clicking the search field gives it focus, so the text typed next goes into that
            // field.
            Host.Click("Search");
            Host.Type("deer");
            Assert.DoesNotContain("Boar trophy", Texts);
            // The tabs stand above the field, so their counts follow from the next frame.
            Host.Frame();
            Assert.Contains("All (1)", Texts);

            Host.Click("Deer trophy");
            Assert.Contains("Dropped by", Texts);
            Assert.Contains("vanilla 50%, now 50%", Texts);
            Host.Click("Own chance for this trophy");
            // The "+" button raises the trophy's own chance by one point, so 50% becomes the 51%
            // checked below.
            Host.Click("+");
            Host.Frame();
            Assert.Contains("vanilla 50%, now 51%", Texts);
            Assert.Contains("There are unsaved changes", Texts);

            Host.Click("Apply");
            Assert.Contains("Saved", Texts);
            // Applied overrides are kept as percents, so the stored value is 51 rather than 0.51.
            Assert.Equal(51f, TrophyTweaksPlugin.Local.Overrides["TrophyDeer"]);
        }

        [Fact]
        public void Window_GeneralSettingsCancelAndAllVanilla()
        {
            OpenMenu();
            // The first "-" on screen belongs to the multiplier, and one press brings it to ×0.5.
            Host.Click("-");
            Assert.Contains("×0.5", Texts);
            Host.Click("Same chance for all trophies");
            // In fixed mode the first "-" lowers the fixed chance by one point, which brings it to
            // 99%.
            Host.Click("-");
            Assert.Contains("99%", Texts);
            // The second "+" is the star bonus row's.
            Engine.Click(Engine.Drawn.Where(d => d.Value == "+").ElementAt(1).Key.center);
            Host.Frame();
            Host.Click("First trophy");
            Host.Click("Also change boss");
            Host.Click("Apply");
            TrophySettings s = TrophyTweaksPlugin.Local;
            Assert.Equal((ChanceMode.Fixed, 0.5f, 99f, 5f, true, true),
                (s.Mode, s.Multiplier, s.FixedChance, s.StarBonus, s.FirstGuaranteed, s.AffectBosses));

            Host.Click("Mod enabled");
            Assert.Contains("The mod is off: vanilla chances are used.", Texts);
            // Cancel drops the "Mod enabled" change that was never applied, so the off notice goes
            // away.
            Host.Click("Cancel");
            Host.Frame();
            Assert.DoesNotContain("The mod is off: vanilla chances are used.", Texts);
            Host.Click("All vanilla");
            Host.Click("Apply");
            Assert.True(TrophyTweaksPlugin.Local.SameAs(TrophySettings.Vanilla()));
        }

        [Fact]
        public void Window_ClosesByXBackArrowHubKeyAndEsc()
        {
            OpenMenu();
            Host.Click("X");
            Assert.False(TrophyMenu.IsOpen);

            OpenMenu();
            Host.Click("<");
            Assert.False(TrophyMenu.IsOpen);
            Assert.True(ModHub.ModHubAPI.HubOpen);
            Host.Frame();
            Host.Click("Trophy");
            Assert.True(TrophyMenu.IsOpen);
            // The hub key closes both the trophy window and the hub in a single press.
            Host.Key(ModHub.ModHubAPI.HubKey);
            Assert.False(TrophyMenu.IsOpen);
            Assert.False(ModHub.ModHubAPI.HubOpen);

            OpenMenu();
            Host.Key(KeyCode.Escape);
            Assert.False(TrophyMenu.IsOpen);
        }
    }
}
