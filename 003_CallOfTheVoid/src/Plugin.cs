/*
 * BepInEx entry point: Awake sets up logging, the asset bundle, localisation, terrain and Harmony
 * patches, then runs CreaturePatcher, SilenceUtil and PrefabPatcher in that order. The bundle has
 * to be loaded before the patchers, which read Plugin.AssetBundle.
 */
using BepInEx;
using HarmonyLib;
using BepInEx.Logging;
using UnityEngine;
using System.IO;
using System.Runtime;
using System.Reflection;
using Nautilus.Utility;
using Nautilus.Handlers;
using CallOfTheVoid.Terrain;
using CallOfTheVoid.CreatureUtil;

namespace CallOfTheVoid
{
    /// <summary>
    /// BepInEx will not load this plugin unless all four hard dependencies are present.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.snmodding.nautilus", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.lee23.ecclibrary", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("Esper89.TerrainPatcher", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("TerrainExtender", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        // BepIn stuff
        private const string PluginGuid = "com.norletec.thesilence";
        private const string PluginName = "The Silence";
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// Hides BaseUnityPlugin.Logger with a static copy so static classes such as IconUtil can
        /// log through Plugin.Logger. It is assigned first in Awake, before anything logs.
        /// </summary>
        public static new ManualLogSource Logger { get; private set; }
        private static readonly Harmony HarmonyInstance = new Harmony(PluginGuid);

        // Asset Stuff
        public static AssetBundle AssetBundle { get; private set; }
        /// <summary>
        /// Resolves to an Assets folder next to this assembly's file.
        /// </summary>
        public static string PathToAssetsFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Assets");

        // Init
        private void Awake()
        {
            Logger = base.Logger;

            // Loaded before the patchers below, which take their textures, sprites and prefabs
            // from this bundle.
            AssetBundle = AssetBundleLoadingUtils.LoadFromAssetsFolder(Assembly.GetExecutingAssembly(), "silence_assets");

            LanguageHandler.RegisterLocalizationFolder();

            TerrainHandler.RegisterTerrainFolder();

            // Applies every Harmony patch class in this assembly under the PluginGuid id.
            HarmonyInstance.PatchAll();

            Logger.LogInfo("Patching creatures...");
            CreaturePatcher.PatchAll();
            Logger.LogInfo("Creatures patched.");

            Logger.LogInfo("Initializing silence...");
            SilenceUtil.InitAll();
            Logger.LogInfo("Finished initializing silence stuff.");


            Logger.LogInfo("Patching Prefabs...");
            PrefabPatcher.PatchAll();
            Logger.LogInfo("Prefabs Patched.");

            Logger.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }
    }
}
