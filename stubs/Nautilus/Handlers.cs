// Stand-in for Nautilus's handlers: new tech types, the prefab registry, coordinated spawns placed
// when the world loads, encyclopedia, scanner and PDA log entries, language lines, sounds, icons
// and recipes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nautilus.Assets;
using Nautilus.Crafting;
using Newtonsoft.Json;
using UnityEngine;

namespace Nautilus.Handlers
{
    public static class EnumHandler
    {
        private static readonly Dictionary<string, TechType> s_techTypes = new();

        /// <summary>The tech type added under the name; the same name gives the same tech type.</summary>
        public static TechType AddTechType(string name)
        {
            lock (s_techTypes)
            {
                if (!s_techTypes.TryGetValue(name, out var techType)) s_techTypes[name] = techType = (TechType)(1000 + s_techTypes.Count);
                return techType;
            }
        }
    }

    public static class PrefabHandler
    {
        private static readonly Dictionary<string, Func<GameObject>> s_factories = new();
        private static readonly Dictionary<string, GameObject> s_prefabs = new();

        public static void Register(string classId, Func<GameObject> factory)
        {
            s_factories[classId] = factory;
            s_prefabs.Remove(classId);
        }

        internal static void Clear()
        {
            s_factories.Clear();
            s_prefabs.Clear();
        }

        /// <summary>The prefab for a class ID: a registered one, else the game's, else a blank placeholder with that ID.</summary>
        public static GameObject GetPrefab(string classId)
        {
            if (s_prefabs.TryGetValue(classId, out var prefab) && prefab) return prefab;
            if (s_factories.TryGetValue(classId, out var factory)) prefab = factory();
            else if (!UWE.PrefabDatabase.TryGetPrefab(classId, out prefab))
            {
                prefab = new GameObject(classId);
                prefab.MarkAsPrefab();
                prefab.AddComponent<PrefabIdentifier>().ClassId = classId;
                prefab.AddComponent<LargeWorldEntity>();
            }
            return s_prefabs[classId] = prefab;
        }
    }

    /// <summary>For a host that starts the game again in the same process, as the tests do.</summary>
    public static class NautilusStandIn
    {
        /// <summary>Forgets every registered prefab and spawn, as a fresh game process has none.</summary>
        public static void Reset()
        {
            PrefabHandler.Clear();
            CoordinatedSpawnsHandler.Clear();
            OptionsPanelHandler.Panels.Clear();
        }
    }

    public static class CoordinatedSpawnsHandler
    {
        private static readonly List<SpawnInfo> s_spawns = new();

        static CoordinatedSpawnsHandler() => SubnauticaWorld.Loaded += SpawnAll;

        public static IReadOnlyList<SpawnInfo> Spawns => s_spawns;

        public static void RegisterCoordinatedSpawn(SpawnInfo spawnInfo) => s_spawns.Add(spawnInfo);

        internal static void Clear() => s_spawns.Clear();

        public static void RegisterCoordinatedSpawns(List<SpawnInfo> spawnInfos) => s_spawns.AddRange(spawnInfos);

        /// <summary>Places every registered spawn by building its prefab.</summary>
        private static void SpawnAll()
        {
            foreach (var spawn in s_spawns.ToList())
            {
                var go = UnityEngine.Object.Instantiate(PrefabHandler.GetPrefab(spawn.ClassId));
                go.transform.SetPositionAndRotation(spawn.SpawnPosition, Quaternion.Euler(spawn.Rotation));
                go.transform.localScale = spawn.Scale;
                go.SetActive(true);
            }
        }
    }

    public static class PDAHandler
    {
        public static void AddEncyclopediaEntry(string key, string path, string title, string desc, Texture2D image = null, Sprite popupImage = null)
        {
            PDAEncyclopedia.mapping[key] = new PDAEncyclopedia.EntryData { key = key, path = path, image = image, popup = popupImage };
            if (title != null) LanguageHandler.SetLanguageLine("Ency_" + key, title);
            if (desc != null) LanguageHandler.SetLanguageLine("EncyDesc_" + key, desc);
        }

        public static void AddCustomScannerEntry(TechType key, float scanTime, bool isFragment = false, string encyclopediaKey = null) =>
            PDAScanner.mapping[key] = new PDAScanner.EntryData { key = key, scanTime = scanTime, isFragment = isFragment, encyclopedia = encyclopediaKey };

        public static void AddLogEntry(string key, string languageKey, FMODAsset sound = null) =>
            PDALog.mapping[key] = new PDALog.EntryData { key = key, languageKey = languageKey, sound = sound };
    }

    public static class LanguageHandler
    {
        public static void SetLanguageLine(string key, string text) => Language.main.SetCurrentLanguageString(key, text);

        /// <summary>Reads the English lines of the calling plug-in's Localization folder, beside its DLL.</summary>
        public static void RegisterLocalizationFolder(string folder = "Localization")
        {
            // Only English.json in the folder is read in this stub, while Nautilus loads each
            // language file it finds there.
            var dir = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), folder);
            var file = Path.Combine(dir, "English.json");
            if (!File.Exists(file)) return;
            foreach (var line in JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)))
                SetLanguageLine(line.Key, line.Value);
        }
    }

    public static class CustomSoundHandler
    {
        /// <summary>The sounds registered under their IDs, with the bus each plays on.</summary>
        public static readonly Dictionary<string, (AudioClip clip, string bus)> Sounds = new();

        public static void RegisterCustomSound(string id, AudioClip clip, string busPath) => Sounds[id] = (clip, busPath);
    }

    public static class SpriteHandler
    {
        public static void RegisterSprite(TechType techType, Sprite sprite) => SpriteManager.Set(techType, sprite);
    }

    public static class CraftDataHandler
    {
        private static readonly Dictionary<TechType, RecipeData> s_recipes = new();

        public static void SetRecipeData(TechType techType, RecipeData recipe) => s_recipes[techType] = recipe;

        /// <summary>
        /// A tech type that was never given a recipe here yields null in this stub, while Nautilus
        /// falls back to the game's own recipe for it.
        /// </summary>
        public static RecipeData GetRecipeData(TechType techType) => s_recipes.TryGetValue(techType, out var r) ? r : null;
    }
}

namespace Nautilus.Crafting
{
    public class Ingredient
    {
        public Ingredient(TechType techType, int amount)
        {
            this.techType = techType;
            this.amount = amount;
        }

        public TechType techType { get; }
        public int amount { get; }
    }

    public class RecipeData
    {
        public RecipeData(params Ingredient[] ingredients) => Ingredients = ingredients.ToList();

        public int craftAmount { get; set; } = 1;
        public List<Ingredient> Ingredients { get; }
    }
}
