/*
 * Harmony patches that apply the trophy settings and hook the game's networking. The drop patch
 * rewrites trophy chances on a creature's drop entries just for the duration of
 * CharacterDrop.GenerateDropList. Its prefix records every changed entry with its old chance, and
 * its finalizer restores them. The ZNet patches reset mirrored server state on Awake, register the
 * mod's RPCs on each new connection, and make the server send its settings once a peer has sent
 * its info. Patches whose target is found by reflection have a Prepare that skips them when the
 * method is absent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace TrophyTweaks
{
    // ============================================================
    //  THE DROP ITSELF: CharacterDrop.GenerateDropList
    // ============================================================
    // The trophy chances are changed for the duration of the call; the finalizer
    // puts the original values back, also when the game throws.
    [HarmonyPatch]
    internal static class GenerateDropListPatch
    {
        private static FieldInfo _trophiesField;
        private static bool _trophiesSearched;

        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(CharacterDrop), "GenerateDropList");
        }

        private static bool Prepare()
        {
            // Returning false tells Harmony to skip this patch, so a renamed method produces one
            // logged error instead of a patching failure.
            bool ok = TargetMethod() != null;
            if (!ok)
                TrophyTweaksPlugin.LogError(
                    "CharacterDrop.GenerateDropList not found: trophy chances will not change on this game version.");
            return ok;
        }

        private static void Prefix(CharacterDrop __instance,
            out List<KeyValuePair<CharacterDrop.Drop, float>> __state)
        {
            // A null state means nothing was changed, and the finalizer then has nothing to
            // restore.
            __state = null;
            try
            {
                TrophySettings s = TrophyTweaksPlugin.Active;
                if (s == null || !s.Enabled || __instance == null || __instance.m_drops == null) return;

                Character c = __instance.GetComponent<Character>();
                // Level is at least 1, which is also the default when the object has no Character
                // component.
                int level = c != null ? Mathf.Max(1, c.GetLevel()) : 1;
                bool boss = c != null && c.IsBoss();

                foreach (CharacterDrop.Drop d in __instance.m_drops)
                {
                    if (d == null || !TrophyCatalog.IsTrophy(d.m_prefab)) continue;
                    string name = d.m_prefab.name;
                    float was = d.m_chance;
                    // The drop's current m_chance is passed as the base that the settings work
                    // from.
                    float chance = s.Compute(name, d.m_chance, level, boss, false);
                    // The first-trophy guarantee overrides the computed chance with 1 whenever the
                    // local player lacks this trophy. For bosses it applies only when AffectBosses
                    // is on.
                    if (s.FirstGuaranteed && (!boss || s.AffectBosses) && !LocalPlayerHasTrophy(name))
                        chance = 1.0f;
                    // Chances that stay within 0.00001 of the old value are neither written nor
                    // recorded.
                    if (Mathf.Abs(chance - was) < 0.00001f) continue;
                    if (__state == null) __state = new List<KeyValuePair<CharacterDrop.Drop, float>>();
                    // The original is saved before the overwrite, so the finalizer can put it
                    // back.
                    __state.Add(new KeyValuePair<CharacterDrop.Drop, float>(d, was));
                    d.m_chance = chance;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the game's own drop logic still runs.
                // Entries changed before the throw are already in __state and still get restored.
                TrophyTweaksPlugin.LogError("Drop patch failed: " + ex);
            }
        }

        private static Exception Finalizer(Exception __exception,
            List<KeyValuePair<CharacterDrop.Drop, float>> __state)
        {
            if (__state != null)
                foreach (KeyValuePair<CharacterDrop.Drop, float> kv in __state) kv.Key.m_chance = kv.Value;
            // Handing back the game's exception unchanged lets Harmony rethrow it. A null
            // exception means the call succeeded.
            return __exception;
        }

        private static bool LocalPlayerHasTrophy(string trophy)
        {
            Player p = Player.m_localPlayer;
            // With no local player the trophy counts as owned, so the guarantee never applies.
            if (p == null) return true;
            // The reflection lookup runs once. A missing field is remembered as null and warned
            // about only once.
            if (!_trophiesSearched)
            {
                _trophiesSearched = true;
                _trophiesField = AccessTools.Field(typeof(Player), "m_trophies");
                if (_trophiesField == null)
                    TrophyTweaksPlugin.LogWarning("Player.m_trophies not found: \"first trophy\" option is disabled.");
            }
            if (_trophiesField == null) return true;
            ICollection<string> trophies = _trophiesField.GetValue(p) as ICollection<string>;
            // A collection that is missing or of another type also counts as owned, which switches
            // the guarantee off.
            return trophies == null || trophies.Contains(trophy);
        }
    }

    // ============================================================
    //  DEDICATED SERVER ADMINS
    // ============================================================
    [HarmonyPatch(typeof(ZNet), "Awake")]
    internal static class ZNetAwakePatch
    {
        /// <summary>
        /// Runs after each ZNet.Awake, so every new session starts from empty mirrored settings.
        /// </summary>
        private static void Postfix()
        {
            // A new session starts without the settings of the previous one.
            Net.Reset();
        }
    }

    // Registers the RPC handlers on every new peer.
    [HarmonyPatch]
    internal static class ZNetNewConnectionPatch
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(ZNet), "OnNewConnection");
        }

        private static bool Prepare()
        {
            return TargetMethod() != null;
        }

        private static void Postfix(object[] __args)
        {
            // The first argument is treated as the new peer. Anything that is not a ZNetPeer
            // becomes null, and RegisterRpcs then returns without doing anything.
            if (__args != null && __args.Length > 0) Net.RegisterRpcs(__args[0] as ZNetPeer);
        }
    }

    // The server sends its settings to a peer once that peer has sent its info.
    [HarmonyPatch]
    internal static class ZNetPeerInfoPatch
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(ZNet), "RPC_PeerInfo");
        }

        private static bool Prepare()
        {
            return TargetMethod() != null;
        }

        private static void Postfix(ZNet __instance, object[] __args)
        {
            // Only the server answers peer info with a settings sync.
            if (__instance == null || !__instance.IsServer()) return;
            if (__args == null || __args.Length == 0) return;
            // The first argument is used as the peer's ZRpc. A value of another type becomes null,
            // and SendTo ignores it.
            Net.SendTo(__args[0] as ZRpc);
        }
    }
}
