// Stand-in for the game's own assembly (global namespace), which no registry serves. Plain: it
// keeps the game's names and does what the mod and the host example call, computed from its
// input: drops rolled against their chances, a player's trophies, prefabs and spawn lists,
// a localization table, real bytes in a ZPackage, and ZNet sessions whose ZRpc ends are joined
// in pairs inside one process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Localization
{
    public static Localization instance;

    private readonly Dictionary<string, Dictionary<string, string>> _words =
        new Dictionary<string, Dictionary<string, string>>();
    private string _language = "English";

    public string GetSelectedLanguage()
    {
        return _language;
    }

    public void SetLanguage(string language)
    {
        _language = language;
    }

    public void AddWord(string language, string token, string text)
    {
        if (!_words.ContainsKey(language)) _words[language] = new Dictionary<string, string>();
        _words[language][token] = text;
    }

    /// <summary>The selected language's word, else the English one, else the token as it is.</summary>
    public string Localize(string token)
    {
        Dictionary<string, string> words;
        string text;
        if (_words.TryGetValue(_language, out words) && words.TryGetValue(token, out text)) return text;
        if (_words.TryGetValue("English", out words) && words.TryGetValue(token, out text)) return text;
        return token;
    }
}

public class ZPackage
{
    private readonly MemoryStream _stream;
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    public ZPackage() : this(new byte[0])
    {
    }

    public ZPackage(byte[] data)
    {
        _stream = new MemoryStream();
        _stream.Write(data, 0, data.Length);
        _stream.Position = 0;
        _writer = new BinaryWriter(_stream);
        _reader = new BinaryReader(_stream);
    }

    public void Write(int data) { _writer.Write(data); }
    public void Write(bool data) { _writer.Write(data); }
    public void Write(float data) { _writer.Write(data); }
    public void Write(string data) { _writer.Write(data); }
    public int ReadInt() { return _reader.ReadInt32(); }
    public bool ReadBool() { return _reader.ReadBoolean(); }
    public float ReadSingle() { return _reader.ReadSingle(); }
    public string ReadString() { return _reader.ReadString(); }

    public byte[] GetArray()
    {
        return _stream.ToArray();
    }
}

/// <summary>
/// One end of a connection. Invoke hands a copy of the package to the handler that the other end
/// registered under that name, with the other end's ZNet as ZNet.instance meanwhile; a name the
/// other end did not register is dropped, as the game drops it.
/// </summary>
public class ZRpc
{
    private readonly Dictionary<string, Action<ZRpc, ZPackage>> _handlers = new Dictionary<string, Action<ZRpc, ZPackage>>();
    private readonly ZNet _owner;
    private ZRpc _other;

    public ZRpc(ZNet owner)
    {
        _owner = owner;
    }

    public static void Join(ZRpc a, ZRpc b)
    {
        a._other = b;
        b._other = a;
    }

    public void Register<T>(string name, Action<ZRpc, T> handler) where T : ZPackage
    {
        _handlers[name] = (rpc, pkg) => handler(rpc, (T)pkg);
    }

    public void Invoke(string method, params object[] parameters)
    {
        Action<ZRpc, ZPackage> handler;
        if (_other == null || !_other._handlers.TryGetValue(method, out handler)) return;
        ZPackage copy = new ZPackage(((ZPackage)parameters[0]).GetArray());
        ZNet was = ZNet.instance;
        ZNet.instance = _other._owner;
        try
        {
            handler(_other, copy);
        }
        finally
        {
            ZNet.instance = was;
        }
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc;
    public long m_uid;
    public string m_playerName = "";
}

/// <summary>A session: a server until it connects to one.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance { get; internal set; }

    /// <summary>Peer ids that may change the server's settings.</summary>
    public readonly List<long> m_adminList = new List<long>();
    private readonly List<ZNetPeer> _peers = new List<ZNetPeer>();
    private ZRpc _serverRpc;

    private void Awake()
    {
        instance = this;
    }

    public bool IsServer()
    {
        return _serverRpc == null;
    }

    public List<ZNetPeer> GetPeers()
    {
        return _peers;
    }

    /// <summary>Null once the server's peer has left the list, as when its connection drops.</summary>
    public ZRpc GetServerRPC()
    {
        return _peers.Exists(p => p.m_rpc == _serverRpc) ? _serverRpc : null;
    }

    /// <summary>
    /// Joins this session as a client to a server in the same process, as the game's handshake
    /// does: both sides run OnNewConnection, then the client's peer info reaches the server. With
    /// no server the far end belongs to no session of this process and answers nothing.
    /// </summary>
    public void Connect(ZNet server, long uid, string playerName)
    {
        ZRpc mine = new ZRpc(this);
        ZRpc theirs = new ZRpc(server);
        ZRpc.Join(mine, theirs);
        _serverRpc = mine;
        OnNewConnection(new ZNetPeer { m_rpc = mine });
        if (server != null) server.OnNewConnection(new ZNetPeer { m_rpc = theirs, m_uid = uid });
        ZPackage info = new ZPackage();
        info.Write(playerName);
        mine.Invoke("PeerInfo", info);
    }

    // Not inlined, so the mod's Harmony patch on it always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnNewConnection(ZNetPeer peer)
    {
        _peers.Add(peer);
        peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
    }

    private void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        ZNetPeer peer = _peers.Find(p => p.m_rpc == rpc);
        if (peer != null) peer.m_playerName = pkg.ReadString();
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; private set; }

    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.Find(p => p.name == name);
    }
}

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }
}

public class SpawnSystem : MonoBehaviour
{
    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    public class SpawnData
    {
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }
}

public class SpawnSystemList
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    public int m_level = 1;
    public bool m_boss;

    public int GetLevel()
    {
        return m_level;
    }

    public bool IsBoss()
    {
        return m_boss;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    private readonly HashSet<string> m_trophies = new HashSet<string>();

    /// <summary>Takes up an item; a trophy goes into the player's trophies, as in the game.</summary>
    public void Pickup(GameObject item)
    {
        ItemDrop drop = item.GetComponent<ItemDrop>();
        if (drop != null && drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
            m_trophies.Add(item.name);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public Sprite GetIcon()
        {
            return m_shared.m_icons[0];
        }

        public enum ItemType
        {
            Material = 1,
            Trophy = 13
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    public class Drop
    {
        public GameObject m_prefab;
        public float m_chance = 1f;
    }

    /// <summary>Rolls each drop against its chance; what dropped comes back, one of each.</summary>
    // Not inlined, so the mod's Harmony patch on it always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> result = new List<KeyValuePair<GameObject, int>>();
        foreach (Drop d in m_drops)
            if (UnityEngine.Random.value < d.m_chance) result.Add(new KeyValuePair<GameObject, int>(d.m_prefab, 1));
        return result;
    }
}
