using System;
using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TrophyTweaks
{
    /// <summary>
    /// The start: BepInEx loads this plugin, which reads the kept settings, applies the Harmony
    /// patches and puts a tile for TrophyMenu into the hub.
    /// </summary>
    [BepInPlugin(Guid, "TrophyTweaks", "1.0.0")]
    public class TrophyTweaksPlugin : BaseUnityPlugin
    {
        public const string Guid = "TrophyTweaks";

        private static ManualLogSource _log;

        /// <summary>This machine's settings; a server sends them to its clients.</summary>
        internal static TrophySettings Local = TrophySettings.Vanilla();

        /// <summary>The server's settings while a client holds them, else this machine's.</summary>
        internal static TrophySettings Active
        {
            get { return !Net.IsServer && Net.ServerSettings != null ? Net.ServerSettings : Local; }
        }

        /// <summary>Only a client that holds the server's settings and is no admin may not edit.</summary>
        internal static bool CanEdit
        {
            get { return Net.IsServer || Net.ServerSettings == null || Net.ServerSaysAdmin; }
        }

        internal static bool ServerWithoutMod
        {
            get { return !Net.IsServer && Net.ServerSettings == null; }
        }

        // The kept file holds what Net sends: the format marker 1, then the settings.
        private static string SettingsFile
        {
            get { return Path.Combine(Paths.ConfigPath, Guid + ".dat"); }
        }

        private void Awake()
        {
            _log = Logger;
            Local = LoadLocal();
            new Harmony(Guid).PatchAll(typeof(TrophyTweaksPlugin).Assembly);
            ModHub.ModHubAPI.RegisterTile(Guid, () => Loc.T("tile"), () => Loc.T("tile_desc"), TrophyMenu.Open);
        }

        private void Update()
        {
            if (TrophyMenu.IsOpen &&
                (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(ModHub.ModHubAPI.HubKey)))
                TrophyMenu.Close();
        }

        private void OnGUI()
        {
            TrophyMenu.Draw();
        }

        private static TrophySettings LoadLocal()
        {
            if (!File.Exists(SettingsFile)) return TrophySettings.Vanilla();
            try
            {
                ZPackage pkg = new ZPackage(File.ReadAllBytes(SettingsFile));
                int format = pkg.ReadInt();
                if (format != 1) throw new InvalidDataException("format " + format);
                return TrophySettings.Read(pkg);
            }
            catch (Exception ex)
            {
                LogWarning("Kept settings unreadable, vanilla chances are used: " + ex.Message);
                return TrophySettings.Vanilla();
            }
        }

        internal static void SaveLocal(TrophySettings s)
        {
            Local = s;
            try
            {
                ZPackage pkg = new ZPackage();
                pkg.Write(1);
                s.Write(pkg);
                Directory.CreateDirectory(Paths.ConfigPath);
                File.WriteAllBytes(SettingsFile, pkg.GetArray());
            }
            catch (Exception ex)
            {
                LogError("Settings not kept: " + ex.Message);
            }
        }

        // Before Awake there is no logger yet, and the lines are dropped.
        internal static void Log(string message)
        {
            if (_log != null) _log.LogInfo(message);
        }

        internal static void LogWarning(string message)
        {
            if (_log != null) _log.LogWarning(message);
        }

        internal static void LogError(string message)
        {
            if (_log != null) _log.LogError(message);
        }
    }
}
