/*
 * These tests check the plugin from end to end through the host. They cover patching and the hub
 * tile at start, how the patched drop list turns settings into trophy counts over many kills, the
 * order of the trophy catalog, kept settings across a restart, and the switch of language. Killing
 * many creatures at a chance of 0% or 100% makes each count exact.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace TrophyTweaks.Tests
{
    public class PluginTests : HostTest
    {
        private static CharacterDrop.Drop TrophyOf(string creature)
        {
            // The first entry of a creature's drop table is taken as its trophy.
            return ZNetScene.instance.GetPrefab(creature).GetComponent<CharacterDrop>().m_drops[0];
        }

        [Fact]
        public void Start_LoadsVanillaPatchesOnceAndRegistersTheTile()
        {
            Assert.True(TrophyTweaksPlugin.Local.SameAs(TrophySettings.Vanilla()));
            Patches patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(CharacterDrop), "GenerateDropList"));
            // GenerateDropList has exactly one prefix, and the plugin owns it.
            Assert.Equal(TrophyTweaksPlugin.Guid, Assert.Single(patches.Prefixes).owner);
            // The hub key opens the hub, and the hub shows the tile's title and its description.
            Host.Key(ModHub.ModHubAPI.HubKey);
            Assert.Contains("Trophy", Texts);
            Assert.Contains("Trophy drop chance", Texts);
        }

        [Fact]
        public void Drop_FixedHundredAlwaysDropsAndPutsTheChanceBack()
        {
            TrophyTweaksPlugin.Local = new TrophySettings { Mode = ChanceMode.Fixed, FixedChance = 100f };
            CharacterDrop.Drop trophy = TrophyOf("Boar");
            trophy.m_chance = 0f;
            // At a fixed 100%, all 50 boars drop their trophy even though the vanilla chance is 0.
            // After that the table reads 0 again, which shows the chance was put back.
            Assert.Equal(50, Host.Kill("Boar", 50, 1)["TrophyBoar"]);
            Assert.Equal(0f, trophy.m_chance);
        }

        [Fact]
        public void Drop_ModOffKeepsVanilla()
        {
            TrophyTweaksPlugin.Local = new TrophySettings { Enabled = false, Mode = ChanceMode.Fixed, FixedChance = 100f };
            TrophyOf("Boar").m_chance = 0f;
            // With the mod off the vanilla 0% holds, so not one trophy drops.
            Assert.Equal(0, Host.Kill("Boar", 50, 1)["TrophyBoar"]);
        }

        [Fact]
        public void Drop_BossTrophyChangesOnlyWithAffectBosses()
        {
            TrophyTweaksPlugin.Local = new TrophySettings { Mode = ChanceMode.Fixed, FixedChance = 0f };
            // As long as bosses are unaffected, Eikthyr keeps its vanilla chance and drops 20
            // trophies from 20 kills. Once AffectBosses is set, the fixed 0% applies and none
            // drop.
            Assert.Equal(20, Host.Kill("Eikthyr", 20, 1)["TrophyEikthyr"]);
            TrophyTweaksPlugin.Local.AffectBosses = true;
            Assert.Equal(0, Host.Kill("Eikthyr", 20, 1)["TrophyEikthyr"]);
        }

        [Fact]
        public void Drop_FirstTrophyIsSureOnlyUntilThePlayerHasIt()
        {
            TrophyTweaksPlugin.Local = new TrophySettings { Mode = ChanceMode.Fixed, FixedChance = 0f, FirstGuaranteed = true };
            // The first boar drops its trophy even at 0%. After that the player has it, so the
            // remaining 19 fall back to 0% and the total is exactly 1.
            Assert.Equal(1, Host.Kill("Boar", 20, 1)["TrophyBoar"]);
        }

        [Fact]
        public void Drop_StarBonusCountsEachStarAboveLevelOne()
        {
            TrophyTweaksPlugin.Local = new TrophySettings { Mode = ChanceMode.Fixed, FixedChance = 0f, StarBonus = 50f };
            Assert.Equal(0, Host.Kill("Boar", 20, 1)["TrophyBoar"]);
            // Level 3 means two stars above level one, so the chance is 0% + 2 × 50% = 100% and
            // all 20 drop. At level 1 there is no bonus and none drop.
            Assert.Equal(20, Host.Kill("Boar", 20, 3)["TrophyBoar"]);
        }

        [Fact]
        public void Catalog_GroupsBossTableBiomeOtherAndSorts()
        {
            var list = TrophyCatalog.Build();
            // Within each group trophies are sorted by prefab name. The Meadows come first, then
            // the Black Forest, then Bosses, then Other.
            Assert.Equal(new[] { "TrophyBoar", "TrophyDeer", "TrophyGreydwarf", "TrophySkeleton", "TrophyEikthyr", "TrophyTick" },
                list.Select(e => e.Prefab));
            Assert.Equal(new[] { TrophyGroup.Meadows, TrophyGroup.Meadows, TrophyGroup.BlackForest, TrophyGroup.BlackForest,
                TrophyGroup.Bosses, TrophyGroup.Other }, list.Select(e => e.Group));
            // The skeleton trophy has two source creatures.
            Assert.Equal(new[] { "Skeleton", "Skeleton_NoArcher" }, list[3].Sources.Select(s => s.CreaturePrefab));
            Assert.Equal("Boar trophy", list[0].Name);
        }

        [Fact]
        public void Kept_SettingsSurviveARestart()
        {
            TrophySettings s = new TrophySettings { Mode = ChanceMode.Fixed, FixedChance = 30f };
            s.Overrides["TrophyBoar"] = 70f;
            TrophyTweaksPlugin.SaveLocal(s);
            TrophyTweaksPlugin.Local = TrophySettings.Vanilla();
            // A fresh Start reads the saved file back, replacing the vanilla Local that was set
            // just before it.
            Host = Start();
            Assert.True(TrophyTweaksPlugin.Local.SameAs(s));
        }

        [Fact]
        public void Kept_UnreadableFileGivesVanillaAndAWarning()
        {
            // The file's content cannot be read, so loading falls back to vanilla instead of
            // keeping the earlier Local with a multiplier of 5.
            File.WriteAllBytes(Path.Combine(ConfigDir, "TrophyTweaks.dat"), new byte[] { 1, 2 });
            TrophyTweaksPlugin.Local = new TrophySettings { Multiplier = 5f };
            string log = Logged(() => Host = Start());
            Assert.True(TrophyTweaksPlugin.Local.SameAs(TrophySettings.Vanilla()));
            Assert.Contains("[Warning:TrophyTweaks] Kept settings unreadable", log);
        }

        [Fact]
        public void Lang_FollowsTheGameFromTheNextFrame()
        {
            Assert.Equal("Trophies", Loc.T("title"));
            Localization.instance.SetLanguage("Russian");
            // Right after SetLanguage the lookup still gives English, because the new language
            // only takes effect with the next frame.
            Assert.Equal("Trophies", Loc.T("title"));
            Host.Frame();
            Assert.Equal("Трофеи", Loc.T("title"));
            // After the switch to German, the title is in English again.
            Host.Lang("German");
            Assert.Equal("Trophies", Loc.T("title"));
        }
    }
}
