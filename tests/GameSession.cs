/*
 * Gives each test a clean start: the constructor resets the engine, the options-panel registry,
 * every Harmony patch and the captured log, then points BepInEx at a new empty folder under the
 * temp directory. Load runs the Chainloader over one plug-in assembly and then a frame, while
 * ConfigText, ConfigExists and Log read back what the plug-in wrote. Dispose resets the engine and
 * deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh game folder and an empty scene, with the plug-ins loaded as the Chainloader loads them.</summary>
    public sealed class GameSession : IDisposable
    {
        public GameSession(string processName = "Subnautica")
        {
            Engine.Reset();
            Nautilus.Handlers.NautilusStandIn.Reset();
            // UnpatchAll with no owner argument removes every Harmony patch, including those of
            // plug-ins loaded by earlier tests.
            new HarmonyLib.Harmony("tests").UnpatchAll();
            lock (Debug.Lines) Debug.Lines.Clear();
            Debug.Output = null;
            // A new GUID per session keeps the config files of earlier sessions out of this one.
            GameFolder = Path.Combine(Path.GetTempPath(), "mods-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(GameFolder);
            Paths.GameRootPath = GameFolder;
            Chainloader.ProcessName = processName;
        }

        public string GameFolder { get; }

        public string ConfigText(string guid) => File.ReadAllText(Path.Combine(GameFolder, "BepInEx", "config", guid + ".cfg"));

        public bool ConfigExists(string guid) => File.Exists(Path.Combine(GameFolder, "BepInEx", "config", guid + ".cfg"));

        public T Load<T>() where T : BaseUnityPlugin
        {
            var loaded = Chainloader.LoadPlugins(typeof(T).Assembly);
            Engine.Frame();
            // Returns the first loaded plug-in, or null when the Chainloader loaded none.
            return loaded.Count == 0 ? null : (T)loaded[0];
        }

        public string Log
        {
            get { lock (Debug.Lines) return string.Join("\n", Debug.Lines); }
        }

        public void Dispose()
        {
            Engine.Reset();
            // An IOException while deleting is ignored, so cleanup never fails the test.
            try { Directory.Delete(GameFolder, true); } catch (IOException) { }
        }
    }
}
