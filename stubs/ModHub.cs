// Stand-in for ModHub, the hub mod that other mods put their settings windows into; its maker's,
// so not fetched. A small working replacement: a plugin of its own with a hub window of tiles,
// the input block, the drawing helpers and styles TrophyMenu calls (through the GUI stand-in),
// and the peer look-ups of a server session.
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace ModHub
{
    [BepInPlugin("ModHub", "ModHub", "1.0.0")]
    public class ModHubPlugin : BaseUnityPlugin
    {
        private void Update()
        {
            if (ModHubAPI.HubOpen && (Input.GetKeyDown(ModHubAPI.HubKey) || Input.GetKeyDown(KeyCode.Escape)))
                ModHubAPI.CloseHub();
            else if (Input.GetKeyDown(ModHubAPI.HubKey))
                ModHubAPI.OpenHub();
        }

        private void OnGUI()
        {
            if (!ModHubAPI.HubOpen) return;
            Vector2 screen = HubUI.BeginScaled();
            Rect win = HubUI.Centered(screen, 600f, 140f + 90f * ModHubAPI.Tiles.Count);
            HubUI.Window(win, "Mods", true);
            if (HubUI.CloseButton(win)) ModHubAPI.CloseHub();
            float y = win.y + 90f;
            foreach (ModHubAPI.Tile tile in ModHubAPI.Tiles.Values)
            {
                bool open = HubUI.Button(new Rect(win.x + 40f, y, win.width - 80f, 40f), tile.Title());
                GUI.Label(new Rect(win.x + 40f, y + 44f, win.width - 80f, 30f), tile.Description(), HubUI.LabelDimStyle);
                y += 90f;
                if (open)
                {
                    // The hub gives up its input block first, so the tile's window may open.
                    ModHubAPI.CloseHub();
                    tile.Open();
                    break;
                }
            }
            HubUI.EndScaled();
        }
    }

    public static class ModHubAPI
    {
        public sealed class Tile
        {
            public Func<string> Title;
            public Func<string> Description;
            public Action Open;
        }

        private const string HubOwner = "modhub";

        public static KeyCode HubKey = KeyCode.F7;
        internal static readonly Dictionary<string, Tile> Tiles = new Dictionary<string, Tile>();
        private static readonly HashSet<string> Blocks = new HashSet<string>();

        public static bool HubOpen { get; private set; }

        /// <summary>Title and description are asked for on each draw, so they follow the language.</summary>
        public static void RegisterTile(string id, Func<string> title, Func<string> description, Action open)
        {
            Tiles[id] = new Tile { Title = title, Description = description, Open = open };
        }

        /// <summary>False while some window holds the game's input.</summary>
        public static bool CanOpenMenu()
        {
            return Blocks.Count == 0;
        }

        public static void SetInputBlock(string owner, bool on)
        {
            if (on) Blocks.Add(owner);
            else Blocks.Remove(owner);
        }

        public static void OpenHub()
        {
            if (!CanOpenMenu()) return;
            HubOpen = true;
            SetInputBlock(HubOwner, true);
        }

        public static void CloseHub()
        {
            HubOpen = false;
            SetInputBlock(HubOwner, false);
        }
    }

    public static class HubUI
    {
        public static readonly Color GoldBright = new Color(1f, 0.85f, 0.45f);
        public static readonly Color Gold = new Color(0.85f, 0.68f, 0.3f);
        public static readonly Color GoldDim = new Color(0.55f, 0.45f, 0.25f);
        public static readonly Color Text = new Color(0.92f, 0.9f, 0.85f);
        public static readonly Color TextDim = new Color(0.6f, 0.58f, 0.55f);
        public static readonly Color Danger = new Color(0.95f, 0.4f, 0.35f);

        public static readonly GUIStyle LabelStyle = Style(16, TextAnchor.MiddleLeft, Text);
        public static readonly GUIStyle LabelCenterStyle = Style(16, TextAnchor.MiddleCenter, Text);
        public static readonly GUIStyle LabelDimStyle = Style(14, TextAnchor.MiddleLeft, TextDim);
        public static readonly GUIStyle HeaderStyle = Style(20, TextAnchor.MiddleLeft, GoldBright);
        public static readonly GUIStyle InnerFrameStyle = new GUIStyle();
        public static readonly GUIStyle ThumbStyle = new GUIStyle();

        private static GUIStyle Style(int size, TextAnchor alignment, Color color)
        {
            GUIStyle s = new GUIStyle();
            s.fontSize = size;
            s.alignment = alignment;
            s.normal.textColor = color;
            return s;
        }

        /// <summary>The hub draws at one scale on every screen; this gives the screen's size in it.</summary>
        public static Vector2 BeginScaled()
        {
            return new Vector2(Screen.width, Screen.height);
        }

        public static void EndScaled()
        {
        }

        public static GUIStyle NoWrap(GUIStyle style)
        {
            style.wordWrap = false;
            return style;
        }

        public static Rect Centered(Vector2 screen, float w, float h)
        {
            return new Rect((screen.x - w) * 0.5f, (screen.y - h) * 0.5f, w, h);
        }

        /// <summary>A framed window with its title. Nothing is rendered here, so dim (darken the game
        /// behind it) changes nothing.</summary>
        public static void Window(Rect rect, string title, bool dim)
        {
            GUI.Box(rect, GUIContent.none, InnerFrameStyle);
            GUI.Label(new Rect(rect.x, rect.y + 20f, rect.width, 40f), title, HeaderStyle);
        }

        public static bool CloseButton(Rect window)
        {
            return Button(new Rect(window.xMax - 52f, window.y + 22f, 30f, 30f), "X");
        }

        public static bool Button(Rect rect, string text)
        {
            return GUI.Button(rect, text);
        }

        public static void Slot(Rect rect, bool hover, bool selected)
        {
            GUI.Box(rect, GUIContent.none, InnerFrameStyle);
        }

        public static string TextField(Rect rect, string text)
        {
            return GUI.TextField(rect, text);
        }

        public static void DrawSprite(Rect rect, Sprite sprite)
        {
            GUI.DrawTexture(rect, null);
        }

        public static void Header(Rect rect, string text)
        {
            GUI.Label(rect, text, HeaderStyle);
        }

        public static bool Toggle(Rect rect, bool value, string text)
        {
            GUI.Box(new Rect(rect.x, rect.y + 3f, 24f, 24f), new GUIContent(value ? "[x]" : "[ ]"), InnerFrameStyle);
            GUI.Label(new Rect(rect.x + 34f, rect.y, rect.width - 34f, rect.height), text, LabelStyle);
            return GUI.Button(rect, GUIContent.none, GUIStyle.none) ? !value : value;
        }
    }

    public static class HubNet
    {
        /// <summary>The server's peer at the far end of that connection.</summary>
        public static ZNetPeer FindPeer(ZRpc rpc)
        {
            if (ZNet.instance == null) return null;
            return ZNet.instance.GetPeers().Find(p => p.m_rpc == rpc);
        }

        public static bool IsAdmin(ZNetPeer peer)
        {
            return peer != null && ZNet.instance != null && ZNet.instance.m_adminList.Contains(peer.m_uid);
        }

        /// <summary>The client's connection to its server; null on the server itself.</summary>
        public static ZRpc ServerRpc()
        {
            return ZNet.instance != null && !ZNet.instance.IsServer() ? ZNet.instance.GetServerRPC() : null;
        }
    }
}
