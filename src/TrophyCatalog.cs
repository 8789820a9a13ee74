/*
 * Builds the list of trophies shown in the menu from the game's loaded prefabs. Build scans every
 * networked prefab that has a CharacterDrop and keeps the drops whose item type is Trophy. It
 * merges them into one TrophyEntry per trophy prefab, with one TrophySource for each creature that
 * drops it. Each entry then gets a group and the list is sorted by group, then by localized name.
 * A group comes first from boss status, then from a fixed table, then from the spawn biomes of its
 * droppers, read from the zone controller's spawn lists. IsTrophy caches its answer per prefab
 * name and is also called on every drop by the drop patch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TrophyTweaks
{
    /// <summary>Tabs and list sort follow this order; TrophyMenu counts by the int value.</summary>
    internal enum TrophyGroup
    {
        /// <summary>
        /// All sorts first and is the tab for every trophy. PickGroup never assigns it, because it
        /// returns only boss, table, biome or Other groups.
        /// </summary>
        All,
        Meadows,
        BlackForest,
        Swamp,
        Mountains,
        Plains,
        Mistlands,
        Ashlands,
        DeepNorth,
        Ocean,
        Bosses,
        Other
    }

    /// <summary>One creature drop table item = one chance source.</summary>
    internal sealed class TrophySource
    {
        public string CreaturePrefab;
        public string CreatureName;
        /// <summary>
        /// The chance read from the creature prefab's drop entry at the time Build ran.
        /// </summary>
        public float BaseChance;
        public bool Boss;
    }

    /// <summary>One distinct trophy: name, icon, sources, group.</summary>
    internal sealed class TrophyEntry
    {
        public string Prefab;
        public string Name;
        public Sprite Icon;
        public readonly List<TrophySource> Sources = new List<TrophySource>();
        public TrophyGroup Group;
        /// <summary>
        /// True when any source creature is a boss. It is set with |= in Build, so one boss source
        /// is enough.
        /// </summary>
        public bool Boss;

        /// <summary>
        /// The highest base chance over all sources, or 0 when there are none. For example, sources
        /// with 0.1 and 0.5 give 0.5.
        /// </summary>
        public float MaxBase
        {
            get
            {
                float max = 0f;
                foreach (TrophySource s in Sources) max = Mathf.Max(max, s.BaseChance);
                return max;
            }
        }
    }

    /// <summary>
    /// Builds the trophy list and its grouping from the game's own data:
    /// which prefab is a trophy, who drops it, with which chance, and which world
    /// biome the dropper spawns in. The hardcoded table fixes the group of a few
    /// trophies directly.
    /// </summary>
    internal static class TrophyCatalog
    {
        /// <summary>
        /// Results are keyed by prefab name with ordinal comparison, and false answers are cached
        /// too. Each name is therefore inspected once, however many drops refer to it.
        /// </summary>
        private static readonly Dictionary<string, bool> TrophyCache =
            new Dictionary<string, bool>(StringComparer.Ordinal);

        /// <summary>
        /// These fixed groups override the biome lookup, but a boss trophy still goes to Bosses
        /// first.
        /// </summary>
        private static readonly Dictionary<string, TrophyGroup> KnownGroups =
            new Dictionary<string, TrophyGroup>(StringComparer.Ordinal)
            {
                { "TrophySkeleton", TrophyGroup.BlackForest },
                { "TrophySkeletonPoison", TrophyGroup.BlackForest },
                { "TrophyGhost", TrophyGroup.BlackForest },
                { "TrophyFrostTroll", TrophyGroup.BlackForest },
                { "TrophyBjorn", TrophyGroup.BlackForest },
                { "TrophyDraugrElite", TrophyGroup.Swamp },
                { "TrophyWraith", TrophyGroup.Swamp },
                { "TrophyAbomination", TrophyGroup.Swamp },
                { "TrophyLeech", TrophyGroup.Swamp },
                { "TrophyCultist", TrophyGroup.Mountains },
                { "TrophySGolem", TrophyGroup.Mountains },
                { "TrophyUlv", TrophyGroup.Mountains },
                { "TrophyBjornUndead", TrophyGroup.Plains },
                { "TrophyDvergr", TrophyGroup.Mistlands },
                { "TrophyFallenValkyrie", TrophyGroup.Ashlands },
                { "TrophySerpent", TrophyGroup.Ocean }
            };

        // Biome bit -> group, in the order the first matching biome wins.
        private static readonly KeyValuePair<int, TrophyGroup>[] BiomeOrder = new[]
        {
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.Meadows, TrophyGroup.Meadows),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.BlackForest, TrophyGroup.BlackForest),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.Swamp, TrophyGroup.Swamp),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.Mountain, TrophyGroup.Mountains),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.Plains, TrophyGroup.Plains),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.Mistlands, TrophyGroup.Mistlands),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.AshLands, TrophyGroup.Ashlands),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.DeepNorth, TrophyGroup.DeepNorth),
            new KeyValuePair<int, TrophyGroup>((int)Heightmap.Biome.Ocean, TrophyGroup.Ocean)
        };

        /// <summary>True if the prefab is a trophy (item type Trophy), with a cache.</summary>
        public static bool IsTrophy(GameObject prefab)
        {
            // A null prefab is never a trophy and is not cached.
            if (prefab == null) return false;
            string name = prefab.name;
            bool cached;
            if (TrophyCache.TryGetValue(name, out cached)) return cached;
            bool result = false;
            // A prefab without ItemDrop or shared item data counts as not a trophy, and that
            // result is cached.
            ItemDrop item = prefab.GetComponent<ItemDrop>();
            if (item != null && item.m_itemData != null && item.m_itemData.m_shared != null)
                result = item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
            TrophyCache[name] = result;
            return result;
        }

        /// <summary>
        /// Maps each group to its Loc key. Any value not listed, including Other, falls to
        /// "g_other".
        /// </summary>
        public static string GroupKey(TrophyGroup g)
        {
            switch (g)
            {
                case TrophyGroup.All: return "g_all";
                case TrophyGroup.Meadows: return "g_meadows";
                case TrophyGroup.BlackForest: return "g_blackforest";
                case TrophyGroup.Swamp: return "g_swamp";
                case TrophyGroup.Mountains: return "g_mountains";
                case TrophyGroup.Plains: return "g_plains";
                case TrophyGroup.Mistlands: return "g_mistlands";
                case TrophyGroup.Ashlands: return "g_ashlands";
                case TrophyGroup.DeepNorth: return "g_deepnorth";
                case TrophyGroup.Ocean: return "g_ocean";
                case TrophyGroup.Bosses: return "g_bosses";
                default: return "g_other";
            }
        }

        public static List<TrophyEntry> Build()
        {
            List<TrophyEntry> result = new List<TrophyEntry>();
            ZNetScene scene = ZNetScene.instance;
            // Returns an empty list when no scene or prefab list is loaded yet.
            if (scene == null || scene.m_prefabs == null) return result;

            // Prefab name -> spawn biome mask (dropper name -> place it spawns in).
            Dictionary<string, int> biomes = SpawnBiomes(scene);
            Dictionary<string, TrophyEntry> byPrefab = new Dictionary<string, TrophyEntry>(StringComparer.Ordinal);

            foreach (GameObject go in scene.m_prefabs)
            {
                if (go == null) continue;
                CharacterDrop cd = go.GetComponent<CharacterDrop>();
                if (cd == null || cd.m_drops == null) continue;
                Character ch = go.GetComponent<Character>();
                // The creature's name is localized through the game. A prefab without a Character
                // shows its prefab name instead.
                string who = ch != null ? Loc.Game(ch.m_name) : go.name;
                bool boss = ch != null && ch.IsBoss();
                foreach (CharacterDrop.Drop d in cd.m_drops)
                {
                    if (d == null || !IsTrophy(d.m_prefab)) continue;
                    TrophyEntry e;
                    // The first creature seen with a trophy creates the entry and fixes its name
                    // and icon. Later creatures only add sources.
                    if (!byPrefab.TryGetValue(d.m_prefab.name, out e))
                    {
                        e = new TrophyEntry { Prefab = d.m_prefab.name };
                        ItemDrop item = d.m_prefab.GetComponent<ItemDrop>();
                        e.Name = Loc.Game(item.m_itemData.m_shared.m_name);
                        // An icon that throws while loading leaves the entry without an icon
                        // instead of aborting the build.
                        try { e.Icon = item.m_itemData.GetIcon(); }
                        catch { e.Icon = null; }
                        byPrefab[e.Prefab] = e;
                        result.Add(e);
                    }
                    // OR keeps the flag once any source is a boss.
                    e.Boss |= boss;
                    e.Sources.Add(new TrophySource
                    {
                        CreaturePrefab = go.name,
                        CreatureName = who,
                        BaseChance = d.m_chance,
                        Boss = boss
                    });
                }
            }

            // Grouping waits until all sources are collected, because the biome mask unions every
            // dropper.
            foreach (TrophyEntry e in result) e.Group = PickGroup(e, biomes);
            result.Sort(delegate(TrophyEntry a, TrophyEntry b)
            {
                // Groups compare by their int value, so tabs follow the enum order. Ties are
                // ordered by localized name, case-insensitively, in the current culture.
                int byGroup = a.Group.CompareTo(b.Group);
                return byGroup != 0 ? byGroup : string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
            });
            return result;
        }

        private static TrophyGroup PickGroup(TrophyEntry e, Dictionary<string, int> biomes)
        {
            // Boss trophies always land in Bosses, whatever their droppers' biomes.
            if (e.Boss) return TrophyGroup.Bosses;
            TrophyGroup fixedGroup;
            if (KnownGroups.TryGetValue(e.Prefab, out fixedGroup)) return fixedGroup;
            int mask = 0;
            foreach (TrophySource s in e.Sources)
            {
                int b;
                // Droppers that appear in no spawn list add nothing. A trophy whose droppers are
                // all unlisted ends up in Other.
                if (biomes.TryGetValue(s.CreaturePrefab, out b)) mask |= b;
            }
            // The first matching biome in BiomeOrder wins. A mask with both BlackForest and Swamp
            // bits gives BlackForest.
            foreach (KeyValuePair<int, TrophyGroup> kv in BiomeOrder)
                if ((mask & kv.Key) != 0) return kv.Value;
            return TrophyGroup.Other;
        }

        private static Dictionary<string, int> SpawnBiomes(ZNetScene scene)
        {
            Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.Ordinal);
            try
            {
                // Spawn biomes are taken from the SpawnSystem on the "_ZoneCtrl" prefab. Without
                // it the map stays empty, and grouping falls back to KnownGroups or Other.
                GameObject zoneCtrl = scene.GetPrefab("_ZoneCtrl");
                SpawnSystem ss = zoneCtrl != null ? zoneCtrl.GetComponent<SpawnSystem>() : null;
                if (ss == null || ss.m_spawnLists == null) return result;
                foreach (SpawnSystemList list in ss.m_spawnLists)
                {
                    if (list == null || list.m_spawners == null) continue;
                    foreach (SpawnSystem.SpawnData data in list.m_spawners)
                    {
                        if (data == null || data.m_prefab == null) continue;
                        int mask;
                        // On a miss TryGetValue leaves mask at 0, so the same OR handles first and
                        // repeated entries. A creature listed in several biomes collects all their
                        // bits.
                        result.TryGetValue(data.m_prefab.name, out mask);
                        result[data.m_prefab.name] = mask | (int)data.m_biome;
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries read before the failure are kept, so grouping can still use them.
                TrophyTweaksPlugin.LogWarning("Spawn lists not readable, biome tabs may be incomplete: " + ex.Message);
            }
            return result;
        }
    }
}
