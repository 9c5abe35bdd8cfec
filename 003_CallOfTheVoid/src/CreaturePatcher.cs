/*
 * Registers the mod's creatures and their world spawns when Plugin.Awake calls PatchAll. The two
 * creature objects are built once as static properties, so VoidBoomerangSpawner can later reach
 * the boomerang prefab through CreaturePatcher.Voidboomerang. PatchAll registers both creatures
 * and the edible clones, then queues coordinated spawns for the floaters, for Silence and for a
 * spawner object. Plugin.AssetBundle must already be loaded when PatchAll runs, since most steps
 * pull textures or sprites from it.
 */
using System.Collections.Generic;
using CallOfTheVoid.CreatureUtil;
using BepInEx.Bootstrap;
using UnityEngine;
using Nautilus.Handlers;
using Nautilus.Assets;
using CallOfTheVoid.Prefabs.Creatures;
using Nautilus.Assets.PrefabTemplates;
using Nautilus.Utility;
using CallOfTheVoid.Mono.Creatures;

namespace CallOfTheVoid;

internal static class CreaturePatcher
{
    /// <summary>
    /// Built during type initialisation, before PatchAll runs, so Silence.PrefabInfo.ClassID is
    /// ready when its coordinated spawn is queued.
    /// </summary>
    public static Silence Silence { get; } = new(
        PrefabInfo.WithTechType("Silence"));

    /// <summary>
    /// Public because VoidBoomerangSpawner instantiates its Prefab at run time, long after
    /// registration.
    /// </summary>
    public static Voidboomerang Voidboomerang { get; } = new(
        PrefabInfo.WithTechType("VoidBoomerang", "Void Boomerang", "A strange, purple creature. Reminiscent of it's safe-shallows counterpart."));

    public static void PatchAll()
    {
        // The creatures are registered first, because the edible clones below use
        // Voidboomerang.TechType and the spawns use both creatures' ClassIDs.
        CreatureRegister.RegisterCreature(Silence, "Lifeforms/Fauna/Leviathans", 4f, false, null, Plugin.AssetBundle.LoadAsset<Texture2D>("Silence_Ency"), Plugin.AssetBundle.LoadAsset<Sprite>("Silence_Popup"));
        // Voidboomerang
        CreatureRegister.RegisterCreature(
            Voidboomerang,
            "Lifeforms/Fauna/SmallHerbivores",
            2.6f, true, "VoidBoomerang_Icon",
            Plugin.AssetBundle.LoadAsset<Texture2D>("Void_Boomerang_PDA"));

        // Edible Creature clone registration
        FoodUtil.RegisterEdibleCreatures(
            Voidboomerang.TechType,
            new EdibleClones(
                TechType.CookedBoomerang, 
                TechType.CuredBoomerang
                ),
            "CookedVoidBoomerang",
            "Cooked_VoidBoomerang_Icon",
            "CuredVoidBoomerang",
            "Cured_VoidBoomerang_Icon",
            18f, 
            9f, 
            0.015f, 
            true,
            Plugin.AssetBundle.LoadAsset<Texture2D>("VoidBoomerang_Color"),
            Plugin.AssetBundle.LoadAsset<Texture2D>("VoidBoomerang_spec"),
            Plugin.AssetBundle.LoadAsset<Texture2D>("VoidBoomerang_illum")
            );

        // Floaters
        RegisterFloaterSpawns();

        // Silence
        CoordinatedSpawnsHandler.RegisterCoordinatedSpawn(new SpawnInfo(Silence.PrefabInfo.ClassID, SilenceUtil.SilenceSpawnPoint));

        #region PrecursorSpawnerPrefab
        // Create SpawnerPrefab
        var spawnerPrefab = new CustomPrefab(PrefabInfo.WithTechType("VoidBoomerangSpawner"));
        // The object is deactivated before components are added, so the VoidBoomerangSpawner on
        // this template does not run Start or FixedUpdate itself.
        var spawnerGO = new GameObject("VoidBoomerangSpawner");
        spawnerGO.SetActive(false);
        spawnerGO.AddComponent<SceneCleanerPreserve>();
        spawnerGO.AddComponent<VoidBoomerangSpawner>();
        // Kept across scene loads because spawnerPrefab keeps using this same object as its
        // template.
        GameObject.DontDestroyOnLoad(spawnerGO);
        // Uses the prefab's own ClassID and TechType, at the Global cell level, so spawned copies
        // are identified as this prefab.
        PrefabUtils.AddBasicComponents(spawnerGO, spawnerPrefab.Info.ClassID, spawnerPrefab.Info.TechType, LargeWorldEntity.CellLevel.Global);
        spawnerPrefab.SetGameObject(spawnerGO);
        // Registered only once the game object is set.
        spawnerPrefab.Register();

        // One spawner is placed near the floater group at (-80, -650, 3200), and it creates its
        // boomerang once the player comes within 400 units.
        CoordinatedSpawnsHandler.RegisterCoordinatedSpawn(new SpawnInfo(spawnerPrefab.Info.ClassID, new Vector3(-80f, -650f, 3200f)));
        #endregion
    }

    /// <summary>
    /// Queues twelve spawns of one class ID; each SpawnInfo gives a position, Euler rotation and
    /// uniform scale, e.g. Vector3.one * .4f is 0.4 on every axis.
    /// </summary>
    private static void RegisterFloaterSpawns()
    {
        // Passed unchanged to every entry below.
        string floaterClassID = "37ea521a-6be4-437c-8ed7-6b453d9218a8";
        // Floaters at Precursor structure
        CoordinatedSpawnsHandler.RegisterCoordinatedSpawns(new List<SpawnInfo>
        {
            new SpawnInfo(floaterClassID, new Vector3(-107.000f, -701.000f, 3235.81f), new Vector3(58.571f, 111.429f, 180.000f), Vector3.one * .4f),
            new SpawnInfo(floaterClassID, new Vector3(-50.47f, -699.73f, 3228.35f), new Vector3(51.428f, 262.794f, 180.000f), Vector3.one * .3f),
            new SpawnInfo(floaterClassID, new Vector3(-98.21f, -697.05f, 3184), new Vector3(60.000f, 19.682f, 180.000f), Vector3.one * .2f),

            new SpawnInfo(floaterClassID, new Vector3(-65.67f, -697.92f, 3183.61f), new Vector3(307.143f, 164.003f, 180.000f), Vector3.one * .4f),
            new SpawnInfo(floaterClassID, new Vector3(-160.7f, -691f, 3272.3f), new Vector3(59.62f, 270.794f, 180.000f), Vector3.one * .2f),
            new SpawnInfo(floaterClassID, new Vector3(-190.5f, -690.9f, 3270), new Vector3(307.143f, 235, 180.000f), Vector3.one * .3f),
            new SpawnInfo(floaterClassID, new Vector3(-174.6f, -665, 3236.5f), new Vector3(70.62f, 198, 180.000f), Vector3.one * .2f),
            new SpawnInfo(floaterClassID, new Vector3(-217.3f, -660.7f, 3361.8f), new Vector3(286.143f, 95, 174), Vector3.one * .2f),
            new SpawnInfo(floaterClassID, new Vector3(-262.9f, -667, 3344.3f), new Vector3(300, 100, 220), Vector3.one * .2f),
            new SpawnInfo(floaterClassID, new Vector3(0.600f, -668.9f, 3308.9f), new Vector3(230, 105, 340), Vector3.one * .2f),
            new SpawnInfo(floaterClassID, new Vector3(-289, -666, 3365.4f), new Vector3(235, 105, 350), Vector3.one * .2f),
            new SpawnInfo(floaterClassID, new Vector3(31.1f, -667, 3320.9f), new Vector3(325, 130, 130), Vector3.one * .2f),
        });
    }
}
