// The host example: does the part of BepInEx (loading the plugins), of the engine (frames and
// input) and of the game (a small world, a player, sessions) around the mod, on the stand-ins in
// stubs/. Program reads the user's actions; the tests drive the same Host.
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class Host
{
    public const long LocalId = 1;

    // Creature, its name token, boss, its trophy, the trophy's chance, the item that is no
    // trophy, the biomes it spawns in (None: no spawn data).
    private static readonly (string Prefab, string Token, bool Boss, string Trophy, float Chance, string Item,
        Heightmap.Biome Biomes)[] Creatures =
    {
        ("Deer", "$enemy_deer", false, "TrophyDeer", 0.5f, "DeerHide", Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest),
        ("Boar", "$enemy_boar", false, "TrophyBoar", 0.15f, "LeatherScraps", Heightmap.Biome.Meadows),
        ("Greydwarf", "$enemy_greydwarf", false, "TrophyGreydwarf", 0.05f, "Resin", Heightmap.Biome.BlackForest | Heightmap.Biome.Swamp),
        ("Skeleton", "$enemy_skeleton", false, "TrophySkeleton", 0.1f, "BoneFragments", Heightmap.Biome.Swamp),
        ("Skeleton_NoArcher", "$enemy_skeleton", false, "TrophySkeleton", 0.1f, "BoneFragments", Heightmap.Biome.None),
        ("Eikthyr", "$enemy_eikthyr", true, "TrophyEikthyr", 1f, "HardAntler", Heightmap.Biome.None),
        ("Tick", "$enemy_tick", false, "TrophyTick", 0.1f, "GiantBloodSack", Heightmap.Biome.None)
    };

    // Token, English, Russian (empty: not translated).
    private static readonly string[][] Words =
    {
        new[] { "$enemy_boar", "Boar", "Кабан" },
        new[] { "$enemy_deer", "Deer", "Олень" },
        new[] { "$enemy_greydwarf", "Greydwarf", "" },
        new[] { "$enemy_skeleton", "Skeleton", "" },
        new[] { "$enemy_eikthyr", "Eikthyr", "" },
        new[] { "$enemy_tick", "Tick", "" },
        new[] { "$item_trophy_boar", "Boar trophy", "Трофей: кабан" },
        new[] { "$item_trophy_deer", "Deer trophy", "Трофей: олень" },
        new[] { "$item_trophy_greydwarf", "Greydwarf trophy", "" },
        new[] { "$item_trophy_skeleton", "Skeleton trophy", "" },
        new[] { "$item_trophy_eikthyr", "Eikthyr trophy", "" },
        new[] { "$item_trophy_tick", "Tick trophy", "" },
        new[] { "$item_leatherscraps", "Leather scraps", "Обрезки кожи" },
        new[] { "$item_deerhide", "Deer hide", "Оленья шкура" },
        new[] { "$item_resin", "Resin", "" },
        new[] { "$item_bonefragments", "Bone fragments", "" },
        new[] { "$item_hardantler", "Hard antler", "" },
        new[] { "$item_giantbloodsack", "Bloodbag", "" }
    };

    /// <summary>The dedicated server of the last join with the mod, else null.</summary>
    public ZNet Server { get; private set; }

    public Host()
    {
        Engine.Reset();
        Localization.instance = new Localization();
        foreach (string[] w in Words)
        {
            Localization.instance.AddWord("English", w[0], w[1]);
            if (w[2].Length > 0) Localization.instance.AddWord("Russian", w[0], w[2]);
        }

        // BepInEx loads every plugin at the game's start, the hub first, as the others use it.
        GameObject manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<ModHub.ModHubPlugin>();
        manager.AddComponent<TrophyTweaks.TrophyTweaksPlugin>();

        ZNetScene scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
        SpawnSystemList spawns = new SpawnSystemList();
        foreach (var c in Creatures)
        {
            GameObject creature = new GameObject(c.Prefab);
            Character character = creature.AddComponent<Character>();
            character.m_name = c.Token;
            character.m_boss = c.Boss;
            CharacterDrop drops = creature.AddComponent<CharacterDrop>();
            drops.m_drops.Add(new CharacterDrop.Drop { m_prefab = Item(scene, c.Trophy, true), m_chance = c.Chance });
            drops.m_drops.Add(new CharacterDrop.Drop { m_prefab = Item(scene, c.Item, false), m_chance = 1f });
            scene.m_prefabs.Add(creature);
            foreach (Heightmap.Biome b in Enum.GetValues(typeof(Heightmap.Biome)))
                if (b != Heightmap.Biome.None && (c.Biomes & b) != 0)
                    spawns.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = creature, m_biome = b });
        }
        GameObject zoneCtrl = new GameObject("_ZoneCtrl");
        zoneCtrl.AddComponent<SpawnSystem>().m_spawnLists.Add(spawns);
        scene.m_prefabs.Add(zoneCtrl);

        // A single-player world: this machine is the server.
        new GameObject("_ZNet").AddComponent<ZNet>();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Frame();
    }

    private static GameObject Item(ZNetScene scene, string prefab, bool trophy)
    {
        GameObject go = scene.GetPrefab(prefab);
        if (go != null) return go;
        go = new GameObject(prefab);
        ItemDrop.ItemData.SharedData shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + prefab.ToLowerInvariant().Replace("trophy", "trophy_");
        shared.m_itemType = trophy ? ItemDrop.ItemData.ItemType.Trophy : ItemDrop.ItemData.ItemType.Material;
        shared.m_icons = new[] { new Sprite() };
        scene.m_prefabs.Add(go);
        return go;
    }

    /// <summary>The game's name of a creature or an item in the selected language.</summary>
    public static string Name(GameObject prefab)
    {
        Character c = prefab.GetComponent<Character>();
        ItemDrop i = prefab.GetComponent<ItemDrop>();
        return Localization.instance.Localize(c != null ? c.m_name : i.m_itemData.m_shared.m_name);
    }

    public void Frame()
    {
        Engine.Frame();
    }

    /// <summary>
    /// The creature dies count times at that level, and the player picks up what dropped. Gives how
    /// many of each of its drops came, by item prefab, or null for no such creature.
    /// </summary>
    public Dictionary<string, int> Kill(string creature, int count, int level)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(creature);
        CharacterDrop drops = prefab != null ? prefab.GetComponent<CharacterDrop>() : null;
        if (drops == null) return null;
        prefab.GetComponent<Character>().m_level = level;
        Dictionary<string, int> counts = new Dictionary<string, int>();
        foreach (CharacterDrop.Drop d in drops.m_drops) counts[d.m_prefab.name] = 0;
        for (int i = 0; i < count; i++)
        {
            foreach (KeyValuePair<GameObject, int> item in drops.GenerateDropList())
            {
                Player.m_localPlayer.Pickup(item.Key);
                counts[item.Key.name] += item.Value;
            }
        }
        Frame();
        return counts;
    }

    public void Lang(string language)
    {
        Localization.instance.SetLanguage(language);
        Frame();
    }

    public void Key(KeyCode key)
    {
        Engine.Press(key);
        Frame();
    }

    /// <summary>Clicks the middle of the first text the last frame drew that starts with text.</summary>
    public bool Click(string text)
    {
        int i = Engine.Drawn.FindIndex(d => d.Value.StartsWith(text, StringComparison.Ordinal));
        if (i >= 0) Engine.Click(Engine.Drawn[i].Key.center);
        Frame();
        return i >= 0;
    }

    public void Type(string text)
    {
        Engine.Type(text);
        Frame();
    }

    /// <summary>What the last frame drew, top to bottom, one text a line with its position.</summary>
    public List<string> Screen()
    {
        List<KeyValuePair<Rect, string>> drawn = new List<KeyValuePair<Rect, string>>(Engine.Drawn);
        drawn.Sort((a, b) => a.Key.y != b.Key.y ? a.Key.y.CompareTo(b.Key.y) : a.Key.x.CompareTo(b.Key.x));
        return drawn.ConvertAll(d => string.Format("{0,5:0} {1,5:0}  {2}", d.Key.x, d.Key.y, d.Value));
    }

    /// <summary>
    /// Joins a dedicated server in this process, with the local player on its admin list or not.
    /// Without the mod the server's end answers nothing the mod sends.
    /// </summary>
    public void Join(bool withMod, bool admin)
    {
        Server = withMod ? new GameObject("_ZNet_Server").AddComponent<ZNet>() : null;
        if (Server != null && admin) Server.m_adminList.Add(LocalId);
        new GameObject("_ZNet").AddComponent<ZNet>().Connect(Server, LocalId, "Player");
        Frame();
    }

    /// <summary>Back to the single-player world.</summary>
    public void Leave()
    {
        Server = null;
        new GameObject("_ZNet").AddComponent<ZNet>();
        Frame();
    }
}
