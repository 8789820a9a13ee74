using System;
using System.Collections.Generic;
using UnityEngine;

namespace TrophyTweaks
{
    internal enum ChanceMode
    {
        Multiply,
        Fixed
    }

    /// <summary>
    /// What the mod does to the trophy chances. Percent fields hold 0-100; Compute returns a
    /// fraction, as CharacterDrop.Drop.m_chance does.
    /// </summary>
    internal sealed class TrophySettings
    {
        public bool Enabled = true;
        public ChanceMode Mode = ChanceMode.Multiply;
        public float Multiplier = 1f;
        public float FixedChance = 100f;
        public float StarBonus;
        public bool FirstGuaranteed;
        public bool AffectBosses;
        /// <summary>Trophy prefab name to its own chance in percent.</summary>
        public Dictionary<string, float> Overrides = new Dictionary<string, float>(StringComparer.Ordinal);

        /// <summary>Settings that leave every chance as the game has it (multiplier 1, no extras).</summary>
        public static TrophySettings Vanilla()
        {
            return new TrophySettings();
        }

        public float Compute(string prefab, float vanilla, int level, bool boss, bool ignoreOverride)
        {
            if (!Enabled || (boss && !AffectBosses)) return vanilla;
            float own;
            float chance;
            if (!ignoreOverride && Overrides.TryGetValue(prefab, out own)) chance = own / 100f;
            else if (Mode == ChanceMode.Fixed) chance = FixedChance / 100f;
            else chance = vanilla * Multiplier;
            // Each star above level 1 adds StarBonus percentage points, own chance included.
            chance += Mathf.Max(0, level - 1) * StarBonus / 100f;
            return Mathf.Clamp01(chance);
        }

        public TrophySettings Clone()
        {
            TrophySettings c = (TrophySettings)MemberwiseClone();
            c.Overrides = new Dictionary<string, float>(Overrides, StringComparer.Ordinal);
            return c;
        }

        public bool SameAs(TrophySettings o)
        {
            if (o == null || Enabled != o.Enabled || Mode != o.Mode || Multiplier != o.Multiplier ||
                FixedChance != o.FixedChance || StarBonus != o.StarBonus || FirstGuaranteed != o.FirstGuaranteed ||
                AffectBosses != o.AffectBosses || Overrides.Count != o.Overrides.Count)
                return false;
            foreach (KeyValuePair<string, float> kv in Overrides)
            {
                float other;
                if (!o.Overrides.TryGetValue(kv.Key, out other) || other != kv.Value) return false;
            }
            return true;
        }

        // Write and Read must keep one order: it is the wire format of Net and of the kept file.
        public void Write(ZPackage pkg)
        {
            pkg.Write(Enabled);
            pkg.Write((int)Mode);
            pkg.Write(Multiplier);
            pkg.Write(FixedChance);
            pkg.Write(StarBonus);
            pkg.Write(FirstGuaranteed);
            pkg.Write(AffectBosses);
            pkg.Write(Overrides.Count);
            foreach (KeyValuePair<string, float> kv in Overrides)
            {
                pkg.Write(kv.Key);
                pkg.Write(kv.Value);
            }
        }

        public static TrophySettings Read(ZPackage pkg)
        {
            TrophySettings s = new TrophySettings();
            s.Enabled = pkg.ReadBool();
            s.Mode = (ChanceMode)pkg.ReadInt();
            s.Multiplier = pkg.ReadSingle();
            s.FixedChance = pkg.ReadSingle();
            s.StarBonus = pkg.ReadSingle();
            s.FirstGuaranteed = pkg.ReadBool();
            s.AffectBosses = pkg.ReadBool();
            int count = pkg.ReadInt();
            for (int i = 0; i < count; i++)
                s.Overrides[pkg.ReadString()] = pkg.ReadSingle();
            return s;
        }
    }
}
