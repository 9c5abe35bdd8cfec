// Stand-in for Subnautica's tech types, world entity components and the prefab database that holds
// the vanilla prefabs the plug-ins clone (a beacon, the boomerang and its foods, a precursor data
// terminal, the Seamoth and the Cyclops), each built with the parts the plug-ins reach into.
using System;
using System.Collections.Generic;
using Story;
using UnityEngine;

public enum TechType
{
    None = 0,
    Boomerang = 1,
    CookedBoomerang = 2,
    CuredBoomerang = 3,
    Beacon = 4,
    Salt = 5,
    Seamoth = 6,
    Cyclops = 7,
    CyclopsDecoy = 8,
    Seaglide = 9,
}

public class PrefabIdentifier : MonoBehaviour
{
    public string ClassId;
}

public class TechTag : MonoBehaviour
{
    public TechType type;
}

public class LargeWorldEntity : MonoBehaviour
{
    public enum CellLevel { Near, Medium, Far, VeryFar, Batch, Global }

    public CellLevel cellLevel = CellLevel.Medium;
}

public class SceneCleanerPreserve : MonoBehaviour
{
}

public class Pickupable : MonoBehaviour
{
}

public class Eatable : MonoBehaviour
{
    public float foodValue;
    public float waterValue;
    public bool decomposes;
    public float kDecayRate;
}

public class FreezeRigidbodyWhenFar : MonoBehaviour
{
}

public enum PingType { None, Beacon, Signal, Seamoth, Cyclops }

public class PingInstance : MonoBehaviour
{
    public PingType pingType = PingType.Beacon;
    public string label;

    public void SetType(PingType type) => pingType = type;

    public void SetLabel(string text) => label = text;
}

public class BeaconLabel : MonoBehaviour
{
    public PingInstance pingInstance;
    public string labelName = "Beacon";

    public void SetLabel(string label)
    {
        labelName = label;
        pingInstance?.SetLabel(label);
    }
}

public class Beacon : MonoBehaviour
{
    public BeaconLabel beaconLabel;
}

public static class CraftData
{
    private static readonly Dictionary<TechType, string> s_classIds = new()
    {
        [TechType.Boomerang] = "fa4cfe65-4eaf-4d51-ba0d-e8cc9632fd47",
        [TechType.CookedBoomerang] = "bfa7e7b1-7e30-4e4b-8b1a-54f8a1a1de27",
        [TechType.CuredBoomerang] = "c5d4e0e4-0e3b-4b2b-a1c6-0f6c9e8e2f15",
        [TechType.Beacon] = "6b2d8a0e-4c1f-4a34-9f3a-0c3e2d4b5a61",
        [TechType.Seamoth] = "ba3e4e3b-8c3a-4d7e-9a6f-2b1c0d9e8f70",
        [TechType.Cyclops] = "8f2b4e6c-1d3a-4f5b-9c7e-0a2d4f6b8c91",
    };

    public static string GetClassIdForTechType(TechType techType) => s_classIds.TryGetValue(techType, out var id) ? id : null;

    internal static IEnumerable<KeyValuePair<TechType, string>> All => s_classIds;
}

namespace UWE
{
    public static class PrefabDatabase
    {
        private static readonly Dictionary<string, Func<GameObject>> s_builders = new();
        private static readonly Dictionary<string, GameObject> s_built = new();

        static PrefabDatabase()
        {
            foreach (var pair in CraftData.All)
            {
                var techType = pair.Key;
                s_builders[pair.Value] = () => VanillaPrefabs.Build(techType);
            }
            s_builders[VanillaPrefabs.DataTerminalClassId] = VanillaPrefabs.DataTerminal;
        }

        /// <summary>The game's prefab for the class ID, built once; false for one the game does not hold.</summary>
        public static bool TryGetPrefab(string classId, out GameObject prefab)
        {
            if (s_built.TryGetValue(classId, out prefab) && prefab) return true;
            if (!s_builders.TryGetValue(classId, out var build)) return false;
            prefab = build();
            prefab.MarkAsPrefab();
            s_built[classId] = prefab;
            return true;
        }
    }

    public static class Utils
    {
        public static void SetIsKinematicAndUpdateInterpolation(Rigidbody rigidbody, bool isKinematic)
        {
            if (rigidbody == null) return;
            rigidbody.isKinematic = isKinematic;
            rigidbody.interpolation = isKinematic ? RigidbodyInterpolation.None : RigidbodyInterpolation.Interpolate;
        }
    }
}

internal static class VanillaPrefabs
{
    public const string DataTerminalClassId = "d200d747-b802-43f4-80b1-5c3d2155fbcd";

    private static GameObject Entity(string name, TechType techType, string classId)
    {
        var go = new GameObject(name);
        go.MarkAsPrefab();
        go.AddComponent<PrefabIdentifier>().ClassId = classId;
        go.AddComponent<TechTag>().type = techType;
        go.AddComponent<LargeWorldEntity>();
        return go;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    public static GameObject Build(TechType techType)
    {
        // Only Beacon, the three boomerangs, Seamoth and Cyclops have class IDs in the table, so
        // these are the only tech types the database builds; Beacon, the boomerangs, Seamoth and
        // Cyclops each get their own parts below, and any other type would get just the
        // identifier, tag and world entity.
        var go = Entity(techType.ToString(), techType, CraftData.GetClassIdForTechType(techType));
        switch (techType)
        {
            case TechType.Beacon:
            {
                Child(go, "model").AddComponent<MeshRenderer>();
                var label = Child(go, "label");
                var beaconLabel = label.AddComponent<BeaconLabel>();
                beaconLabel.pingInstance = go.AddComponent<PingInstance>();
                go.AddComponent<Beacon>().beaconLabel = beaconLabel;
                go.AddComponent<Pickupable>();
                go.AddComponent<Rigidbody>();
                break;
            }
            case TechType.Boomerang:
                Child(go, "model").AddComponent<MeshRenderer>();
                Child(go, "model_FP").AddComponent<MeshRenderer>();
                go.AddComponent<Rigidbody>();
                go.AddComponent<LiveMixin>();
                go.AddComponent<Pickupable>();
                go.AddComponent<Eatable>().foodValue = 4f;
                break;
            case TechType.CookedBoomerang:
            case TechType.CuredBoomerang:
            {
                Child(go, "model").AddComponent<MeshRenderer>();
                go.AddComponent<Pickupable>();
                var eatable = go.AddComponent<Eatable>();
                eatable.foodValue = techType == TechType.CookedBoomerang ? 20f : 16f;
                eatable.waterValue = techType == TechType.CookedBoomerang ? 3f : -2f;
                eatable.decomposes = techType == TechType.CookedBoomerang;
                break;
            }
            case TechType.Seamoth:
                go.AddComponent<Rigidbody>();
                go.AddComponent<BoxCollider>();
                go.AddComponent<LiveMixin>().maxHealth = 300f;
                go.GetComponent<LiveMixin>().health = 300f;
                go.AddComponent<SeaMoth>().energy = 100f;
                break;
            case TechType.Cyclops:
                Cyclops(go);
                break;
        }
        return go;
    }

    private static void Cyclops(GameObject go)
    {
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        go.AddComponent<FreezeRigidbodyWhenFar>();
        var health = go.AddComponent<LiveMixin>();
        health.maxHealth = health.health = 1500f;
        go.AddComponent<SubRoot>().isCyclops = true;
        go.AddComponent<CyclopsNoiseManager>();
        var leaks = Child(Child(go, "FX"), "CyclopsLeaks");
        Child(leaks, "Helm").SetActive(false);
        var seamothRoom = Child(leaks, "SeamothRoom");
        seamothRoom.SetActive(false);
        // These leak objects are empty children with no components; they only carry the names.
        foreach (var name in new[] { "x_WaterLeakSpray_01 (5)", "x_CyclopsFlood_RainPlane_SeamothRoom_02", "x_CyclopsFlood_WallDecal_SeamothRoom_01",
                     "x_CyclopsFlood_WallDecal_SeamothRoom_02", "x_CyclopsFlood_WallDecal_SeamothRoom_02 (1)", "x_WaterLeakSpray_01 (2)" })
            Child(seamothRoom, name);
        var engineRoom = Child(leaks, "EngineRoom");
        engineRoom.SetActive(false);
        Child(engineRoom, "x_WaterLeakSpray_01 (4)");
        Child(leaks, "BuildRoom").SetActive(false);
    }

    public static GameObject DataTerminal()
    {
        var go = Entity("PrecursorDataTerminal", TechType.None, DataTerminalClassId);
        go.AddComponent<StoryHandTarget>().goal = new StoryGoal("PrecursorTerminal", GoalType.Story, 0f);
        go.AddComponent<PrecursorComputerTerminal>();
        Child(go, "terminal_base");
        Child(go, "terminal_screen");
        var symbols = Child(go, "symbols");
        for (int i = 0; i < 6; i++) Child(symbols, "symbol_" + i);
        return go;
    }
}

public static class SpriteManager
{
    private static readonly Dictionary<TechType, Sprite> s_sprites = new();

    /// <summary>The icon of the tech type, or null when it has none.</summary>
    public static Sprite Get(TechType techType) => s_sprites.TryGetValue(techType, out var s) ? s : null;

    public static void Set(TechType techType, Sprite sprite) => s_sprites[techType] = sprite;
}
