/*
 * Wraps a beacon clone that carries a StoryWaypointSetter with a label and spawns at a fixed
 * position. The constructor only stores the PrefabInfo, position and label. The CustomPrefab and
 * its spawn are created in Register, so prefab stays null until Register is called.
 */
using Nautilus.Assets;
using Nautilus.Assets.PrefabTemplates;
using Nautilus.Handlers;
using UnityEngine;
using CallOfTheVoid.Mono.Narrative; 

namespace CallOfTheVoid.Prefabs.Narrative;
public class StoryWaypoint
{
    public CustomPrefab prefab;
    public PrefabInfo prefabInfo;

    public Vector3 spawnPos { get; private set; }

    public string waypointLabel;
    public StoryWaypoint(string classID, Vector3 spawnPos, string waypointLabel)
    {
        prefabInfo = PrefabInfo.WithTechType(classID);

        this.spawnPos = spawnPos;
        this.waypointLabel = waypointLabel;
    }

    /// <summary>
    /// Register the waypoint.
    /// </summary>
    public void Register()
    {
        prefab = new(prefabInfo);
        // Clones the Beacon prefab. ModifyPrefab gives the clone a StoryWaypointSetter holding
        // waypointLabel and raises its LargeWorldEntity to the Global cell level.
        prefab.SetGameObject(new CloneTemplate(prefabInfo, TechType.Beacon)
        {
            ModifyPrefab = delegate (GameObject beaconPrefab)
            {
                var setter = Radical.EnsureComponent<StoryWaypointSetter>(beaconPrefab);
                setter.beaconLabel = waypointLabel;

                var entity = beaconPrefab.GetComponent<LargeWorldEntity>();
                entity.cellLevel = LargeWorldEntity.CellLevel.Global;
            }
        });

        var spawnLoc = new SpawnLocation(spawnPos);
        prefab.SetSpawns(spawnLoc);
        prefab.Register();
    }
}
