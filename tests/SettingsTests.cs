/*
 * These are unit tests of TrophySettings on its own, without the host. Compute takes a prefab, a
 * vanilla chance as a fraction, a level and two flags, a boss flag and a flag that skips the
 * trophy's own chance, and gives the chance to use. The other tests check the package round trip,
 * SameAs and Clone.
 */
using Xunit;

namespace TrophyTweaks.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Compute_KeepsVanillaWhenOffOrForAnUnaffectedBoss()
        {
            TrophySettings s = new TrophySettings { Mode = ChanceMode.Fixed, FixedChance = 50f };
            // A boss with AffectBosses off keeps its vanilla 1.0, even in fixed 50% mode.
            Assert.Equal(1f, s.Compute("TrophyEikthyr", 1f, 1, true, false));
            s.AffectBosses = true;
            Assert.Equal(0.5f, s.Compute("TrophyEikthyr", 1f, 1, true, false));
            s.Enabled = false;
            // With Enabled false the vanilla 0.1 is kept, despite level 3 and fixed mode.
            Assert.Equal(0.1f, s.Compute("TrophyBoar", 0.1f, 3, false, false));
        }

        [Fact]
        public void Compute_OwnChanceWinsUnlessIgnored()
        {
            TrophySettings s = new TrophySettings { Mode = ChanceMode.Fixed, FixedChance = 50f };
            s.Overrides["TrophyBoar"] = 20f;
            // Overrides and FixedChance are percents while Compute gives a fraction, so an
            // override of 20 becomes 0.2. Setting the last flag skips the override and falls back
            // to the fixed 0.5, the same value a trophy with no override gets.
            Assert.Equal(0.2f, s.Compute("TrophyBoar", 0.1f, 1, false, false));
            Assert.Equal(0.5f, s.Compute("TrophyBoar", 0.1f, 1, false, true));
            Assert.Equal(0.5f, s.Compute("TrophyDeer", 0.1f, 1, false, false));
        }

        [Fact]
        public void Compute_MultipliesAddsEachStarAndClamps()
        {
            TrophySettings s = new TrophySettings { Multiplier = 3f, StarBonus = 10f };
            // This is multiply mode: 0.1 × 3 = 0.3. At level 3, two stars × 10% add 0.2 to make
            // 0.5, and 0.5 × 3 = 1.5 is clamped to 1. The float results are compared to 5 decimal
            // places.
            Assert.Equal(0.3f, s.Compute("TrophyBoar", 0.1f, 1, false, false), 5);
            Assert.Equal(0.5f, s.Compute("TrophyBoar", 0.1f, 3, false, false), 5);
            Assert.Equal(1f, s.Compute("TrophyBoar", 0.5f, 1, false, false));
        }

        [Fact]
        public void WriteRead_KeepsEveryField_AndSameAsSeesAChangedOverride()
        {
            TrophySettings s = new TrophySettings
            {
                Enabled = false, Mode = ChanceMode.Fixed, Multiplier = 2.5f, FixedChance = 40f,
                StarBonus = 15f, FirstGuaranteed = true, AffectBosses = true
            };
            s.Overrides["TrophyBoar"] = 33f;
            // An override of 0 must survive the round trip as a value in its own right.
            s.Overrides["TrophyDeer"] = 0f;
            ZPackage pkg = new ZPackage();
            s.Write(pkg);
            TrophySettings back = TrophySettings.Read(new ZPackage(pkg.GetArray()));
            Assert.Equal((false, ChanceMode.Fixed, 2.5f, 40f, 15f, true, true),
                (back.Enabled, back.Mode, back.Multiplier, back.FixedChance, back.StarBonus, back.FirstGuaranteed, back.AffectBosses));
            Assert.Equal(s.Overrides, back.Overrides);
            Assert.True(back.SameAs(s));

            // The clone has its own Overrides, so changing it leaves back at 33, and SameAs
            // notices the one changed entry.
            TrophySettings clone = back.Clone();
            clone.Overrides["TrophyBoar"] = 34f;
            Assert.False(clone.SameAs(back));
            Assert.Equal(33f, back.Overrides["TrophyBoar"]);
        }
    }
}
