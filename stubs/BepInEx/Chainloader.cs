// Stand-in for BepInEx's Chainloader: loads plug-in assemblies, skips plug-ins whose BepInProcess
// filters leave out the running process, and gives every other plug-in its own GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new("BepInEx");

        /// <summary>The running game's process name, without ".exe".</summary>
        public static string ProcessName { get; set; } = "Subnautica";

        /// <summary>The plug-ins loaded so far, by GUID.</summary>
        public static Dictionary<string, BaseUnityPlugin> PluginInfos { get; } = new();

        public static List<BaseUnityPlugin> LoadPlugins(IEnumerable<string> assemblyPaths) =>
            assemblyPaths.SelectMany(p => LoadPlugins(Assembly.LoadFrom(Path.GetFullPath(p)))).ToList();

        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var loaded = new List<BaseUnityPlugin>();
            // BepInDependency attributes are ignored here and plug-ins load in the assembly's type
            // order, whereas BepInEx sorts plug-ins by dependency and skips one whose hard
            // dependency is missing.
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null) continue;
                var processes = type.GetCustomAttributes<BepInProcess>().Select(p => Path.GetFileNameWithoutExtension(p.ProcessName)).ToList();
                if (processes.Count > 0 && !processes.Any(p => string.Equals(p, ProcessName, StringComparison.OrdinalIgnoreCase)))
                {
                    Log.LogWarning($"Skipping [{info.Name} {info.Version}] because of process filters ({string.Join(", ", processes)})");
                    continue;
                }
                Log.LogInfo($"Loading [{info.Name} {info.Version}]");
                // Each plug-in gets its own GameObject named by its GUID; BepInEx adds all
                // plug-ins to one shared manager object.
                var go = new GameObject(info.GUID);
                var plugin = (BaseUnityPlugin)go.AddComponent(type);
                PluginInfos[info.GUID] = plugin;
                loaded.Add(plugin);
            }
            return loaded;
        }
    }
}
