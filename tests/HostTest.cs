using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using TrophyTweaks;
using UnityEngine;
using Xunit;

// The mod and the stand-ins keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrophyTweaks.Tests
{
    /// <summary>Each test is a new game process on the example's host, with its own config folder.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string ConfigDir = Directory.CreateTempSubdirectory("trophytweaks").FullName;
        protected Host Host;

        protected HostTest()
        {
            Paths.ConfigPath = ConfigDir;
            Host = Start();
        }

        /// <summary>
        /// BepInEx loads a plugin once a process; a test that loads it again first takes the earlier
        /// load's patches off, so they never apply twice.
        /// </summary>
        protected Host Start()
        {
            new Harmony("tests").UnpatchAll(TrophyTweaksPlugin.Guid);
            return new Host();
        }

        protected static List<string> Texts
        {
            get { return Engine.Drawn.Select(d => d.Value).ToList(); }
        }

        protected void OpenMenu()
        {
            Host.Key(ModHub.ModHubAPI.HubKey);
            Assert.True(Host.Click("Trophy"));
            Assert.True(TrophyMenu.IsOpen);
            // The frame of the click still drew the hub; from the next one the window stands alone.
            Host.Frame();
        }

        protected static string Logged(Action action)
        {
            TextWriter was = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(was);
            }
            return log.ToString();
        }

        public void Dispose()
        {
            TrophyMenu.Close();
            ModHub.ModHubAPI.CloseHub();
            // A new process would start the window without the last one's search and selection.
            typeof(TrophyMenu).GetField("_search", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "");
            typeof(TrophyMenu).GetField("_selected", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Directory.Delete(ConfigDir, true);
        }
    }
}
