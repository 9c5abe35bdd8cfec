/*
 * Places the story objects at one site: a signal waypoint, a data terminal, a holographic platform
 * and a wireframe submarine preview, all within about six units of (-50, -680, 3220). The helpers
 * are static fields created when the type initialises, and PatchAll registers each one.
 * Plugin.Awake calls it after the asset bundle is loaded, because both holograms are loaded from
 * that bundle.
 */
using BepInEx;
using CallOfTheVoid.Prefabs.Narrative;
using CallOfTheVoid.Prefabs.Precursors;
using Nautilus.Assets;
using Nautilus.Handlers;
using Nautilus.Utility;
using Story;
using UnityEngine;

namespace CallOfTheVoid;

internal static class PrefabPatcher
{
    //precursor data terminal
    public static StoryWaypoint silenceSignal = new StoryWaypoint("SilenceSignal", new Vector3(-50.5f, -680.7f, 3221.5f), "Unidentified Signal");
    /// <summary>
    /// Its constructor adds the encyclopedia entry keyed PrecursorDataTerminal at once, and the
    /// story goal key passed here is that same string.
    /// </summary>
    public static DataTerminal dataTerminal = new DataTerminal("PrecursorDataTerminal", new Vector3(-50.3f, -680.1f, 3220.55f), false, GoalType.Encyclopedia, "PrecursorDataTerminal", "Precursor submersible data", null);

    public static CustomPrefab precursorPlatform = new CustomPrefab(PrefabInfo.WithTechType("PrecursorPlatform"));

    public static CustomPrefab wireframeSubPreview = new CustomPrefab(PrefabInfo.WithTechType("SubWireframe"));

    // spawn location of platform
    private static SpawnLocation platformSpawnLocation = new SpawnLocation(new Vector3(-55.5f, -680.2f, 3219f), new Vector3(0, 180, 0));

    /// <summary>
    /// Must stay below wireframeSubPreview, because static initialisers run in textual order and
    /// this one reads its Info.ClassID.
    /// </summary>
    private static SpawnInfo wireframeSubSpawnLocation = new SpawnInfo(wireframeSubPreview.Info.ClassID, new Vector3(-50.84f, -677.50f, 3220.9f), new Vector3(0, 270, 0), Vector3.one * .7f);

    public static void PatchAll()
    {
        silenceSignal.Register();
        dataTerminal.Register();

        #region precursor platform prefab

        // Precursor platform
        var platformHolo = Plugin.AssetBundle.LoadAsset<GameObject>("Precursor_Platform");

        // This ClassID literal is the same one given to precursorPlatform's PrefabInfo.
        PrefabUtils.AddBasicComponents(platformHolo, "PrecursorPlatform", TechType.None, LargeWorldEntity.CellLevel.Global);
        MaterialUtils.ApplySNShaders(platformHolo);

        precursorPlatform.SetGameObject(platformHolo);
        precursorPlatform.SetSpawns(platformSpawnLocation);
        precursorPlatform.Register();

        #endregion

        #region submarineWireframe

        var submarinePreview = Plugin.AssetBundle.LoadAsset<GameObject>("Sub_Wireframe");
        PrefabUtils.AddBasicComponents(submarinePreview, "SubWireframe", TechType.None, LargeWorldEntity.CellLevel.Global);

        wireframeSubPreview.SetGameObject(submarinePreview);

        // Unlike the platform's SpawnLocation, this SpawnInfo also carries the 0.7 scale.
        CoordinatedSpawnsHandler.RegisterCoordinatedSpawn(wireframeSubSpawnLocation);
        wireframeSubPreview.Register();
        #endregion
    }
}
