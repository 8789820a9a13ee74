/*
 * Carries trophy settings between a dedicated server and its clients over two named RPCs. On the
 * server, SendTo packs format number 1, the locally stored settings and whether the receiving peer
 * is an admin, and Broadcast repeats this for every connected peer. A client keeps what it
 * receives in ServerSettings and ServerSaysAdmin and tells the menu to refresh. SendToServer sends
 * proposed settings back, and the server's OnSet saves and rebroadcasts them only when they come
 * from an admin. Otherwise it re-sends the current settings to the asker. Reset clears the
 * mirrored state for a new session.
 */
using UnityEngine;

namespace TrophyTweaks
{
    /// <summary>
    /// Dedicated-server logic: the server owns the settings, clients mirror them, and
    /// "save" on a client means "ask the server to keep this", which only admins may do.
    /// </summary>
    internal static class Net
    {
        /// <summary>
        /// Handlers are registered and invoked by these exact strings, so both sides must use the
        /// same names.
        /// </summary>
        private const string RpcSync = "TrophyTweaks_Sync";
        private const string RpcSet = "TrophyTweaks_Set";

        /// <summary>The server's settings while connected to a server; on the server itself they are active directly.</summary>
        public static TrophySettings ServerSettings;
        /// <summary>
        /// The admin flag from the last sync, used on the client side. The server still checks
        /// admin status itself in OnSet before accepting anything.
        /// </summary>
        public static bool ServerSaysAdmin;

        public static bool IsServer
        {
            // With no ZNet instance this reports true, so the local settings count as the
            // authoritative ones.
            get { return ZNet.instance == null || ZNet.instance.IsServer(); }
        }

        public static void Reset()
        {
            ServerSettings = null;
            ServerSaysAdmin = false;
        }

        // ---------- server side -------------------------------------

        public static void RegisterRpcs(ZNetPeer peer)
        {
            // Registration needs the peer's RPC object, and peers without one are skipped.
            if (peer == null || peer.m_rpc == null) return;
            peer.m_rpc.Register<ZPackage>(RpcSync, OnSync);
            peer.m_rpc.Register<ZPackage>(RpcSet, OnSet);
        }

        public static void SendTo(ZRpc rpc)
        {
            if (rpc == null || ZNet.instance == null || !ZNet.instance.IsServer()) return;
            try
            {
                ZPackage pkg = new ZPackage();
                // The leading int is the wire format. OnSync and OnSet drop any value other than
                // 1, so changing it here requires changing both readers.
                pkg.Write(1);
                // Write order is format, settings, admin flag. OnSync reads these fields in
                // exactly this order.
                TrophyTweaksPlugin.Local.Write(pkg);
                // The admin flag is computed for the receiving peer, so each client gets its own
                // value in the same broadcast.
                pkg.Write(ModHub.HubNet.IsAdmin(ModHub.HubNet.FindPeer(rpc)));
                rpc.Invoke(RpcSync, pkg);
            }
            catch (System.Exception ex)
            {
                TrophyTweaksPlugin.LogError("Sync send failed: " + ex.Message);
            }
        }

        public static void Broadcast()
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            // Each peer gets a freshly built package through SendTo, carrying its own admin flag.
            foreach (ZNetPeer peer in ZNet.instance.GetPeers())
                if (peer != null && peer.m_rpc != null) SendTo(peer.m_rpc);
        }

        // ---------- client side -------------------------------------

        public static bool SendToServer(TrophySettings s)
        {
            ZRpc rpc = ModHub.HubNet.ServerRpc();
            // Returns false when no server connection is found, and nothing is sent. A true result
            // only means the call went out. Acceptance shows up later as a Broadcast, and
            // rejection as a re-sync.
            if (rpc == null) return false;
            ZPackage pkg = new ZPackage();
            pkg.Write(1);
            s.Write(pkg);
            rpc.Invoke(RpcSet, pkg);
            return true;
        }

        // ---------- RPC handlers ------------------------------------

        private static void OnSync(ZRpc rpc, ZPackage pkg) // client side
        {
            // The server keeps using its local settings and ignores syncs, including any aimed at
            // itself.
            if (ZNet.instance == null || ZNet.instance.IsServer()) return;
            try
            {
                int format = pkg.ReadInt();
                if (format != 1)
                {
                    TrophyTweaksPlugin.LogError("Server uses another TrophyTweaks version (sync format " + format +
                        "). Update the mod on both sides.");
                    return;
                }
                // TrophySettings.Read must consume exactly what Write produced, or the admin flag
                // that follows is read from the wrong bytes.
                ServerSettings = TrophySettings.Read(pkg);
                ServerSaysAdmin = pkg.ReadBool();
                TrophyTweaksPlugin.Log("Got settings from the server" + (ServerSaysAdmin ? " (you are admin)" : ""));
                TrophyMenu.OnActiveSettingsChanged();
            }
            catch (System.Exception ex)
            {
                TrophyTweaksPlugin.LogError("Sync receive failed: " + ex.Message);
            }
        }

        private static void OnSet(ZRpc rpc, ZPackage pkg) // server side
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            try
            {
                ZNetPeer peer = ModHub.HubNet.FindPeer(rpc);
                // Admin status is checked before the package is read, so a rejected request never
                // touches the stored settings.
                if (!ModHub.HubNet.IsAdmin(peer))
                {
                    TrophyTweaksPlugin.LogWarning("Rejected settings change from a non-admin player" +
                        (peer != null ? " (" + peer.m_playerName + ")" : ""));
                    SendTo(rpc); // puts the asker's UI back in sync
                    return;
                }
                int format = pkg.ReadInt();
                // A package in another format is dropped without a reply.
                if (format != 1) return;
                TrophySettings s = TrophySettings.Read(pkg);
                TrophyTweaksPlugin.SaveLocal(s);
                TrophyTweaksPlugin.Log("Settings changed by admin " + (peer != null ? peer.m_playerName : "?"));
                // The broadcast also reaches the admin who sent the change, so that client's
                // ServerSettings becomes the saved version.
                Broadcast();
                TrophyMenu.OnActiveSettingsChanged();
            }
            catch (System.Exception ex)
            {
                TrophyTweaksPlugin.LogError("Settings change failed: " + ex.Message);
            }
        }
    }
}
