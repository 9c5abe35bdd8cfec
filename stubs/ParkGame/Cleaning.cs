// Stand-in for the park game's messes and pools: the cleaning system with its trash, puddle and dirt
// lists, the pooled spawner that puts a mess in the world, and pool water that gets dirty.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public enum EMessType { Trash, Poop, Puddle, Dirt, BirdPoop }

public class CleanableMess : NetworkBehaviour
{
    public EMessType Type;

    private List<CleanableMess> List()
    {
        var cleaning = GameManager.dhp()?.CleaningSystem;
        if (!cleaning) return null;
        return Type switch
        {
            EMessType.Puddle => cleaning.Puddles,
            EMessType.Dirt or EMessType.BirdPoop => cleaning.Dirt,
            _ => cleaning.Trash,
        };
    }

    private void OnEnable()
    {
        var list = List();
        if (list != null && !list.Contains(this)) list.Add(this);
    }

    private void OnDestroy() => List()?.Remove(this);

    /// <summary>Cleans the mess away.</summary>
    public void djg()
    {
        List()?.Remove(this);
        Destroy(gameObject);
    }
}

public class CleaningSystem : NetworkBehaviour
{
    private NetworkObject TrashPrefab;
    private NetworkObject PuddlePrefab;
    private NetworkObject DirtPrefab;
    private NetworkObject PoopPrefab;
    private NetworkObject BirdPoopPrefab;

    public List<CleanableMess> Trash = new();
    public List<CleanableMess> Puddles = new();
    public List<CleanableMess> Dirt = new();

    private void Awake()
    {
        TrashPrefab = Template("trashLarge01", EMessType.Trash);
        PuddlePrefab = Template("puddleVomit01", EMessType.Puddle);
        DirtPrefab = Template("dirtPatch01", EMessType.Dirt);
        PoopPrefab = Template("poopPile01", EMessType.Poop);
        BirdPoopPrefab = Template("birdPoop01", EMessType.BirdPoop);
    }

    private static NetworkObject Template(string name, EMessType type)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<CleanableMess>().Type = type;
        return go.AddComponent<NetworkObject>();
    }

    /// <summary>Finds the walkable ground below a point; false when there is none.</summary>
    public bool dsm(Vector3 origin, ref Vector3 position)
    {
        position = new Vector3(origin.x, 0f, origin.z);
        return true;
    }
}

public class PooledSpawnSystem : MonoBehaviour
{
    /// <summary>Spawns a copy of the prefab at the position and rotation.</summary>
    public GameObject euw(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        var spawned = Instantiate(prefab, position, rotation);
        spawned.SetActive(true);
        return spawned;
    }
}

public class WaterSurface : MonoBehaviour
{
    private const float DirtyThreshold = 50f;

    private float bctf;
    private float bcte;
    private float bctd = 100f;
    /// <summary>How clear the water looks, from 1 (clean) to 0.</summary>
    public float Clarity = 1f;

    public float Dirtiness => bctf;

    /// <summary>True when the pool is dirty.</summary>
    public bool rbo() => bctf >= DirtyThreshold;

    /// <summary>Adds dirtiness, within the maximum.</summary>
    public void szn(float amount)
    {
        bctf = Mathf.Clamp(bctf + amount, 0f, bctd);
        bcte = bctf;
        tgx();
    }

    public void SetMaxDirtiness(float max) => bctd = max;

    /// <summary>Updates the water's look from its dirtiness.</summary>
    private void tgx() => Clarity = 1f - Mathf.Clamp01(bcte / bctd);
}

public static class ParkWorld
{
    /// <summary>Builds a new park as the game starts one: the network running as host, the park in its setup stage, the player, the managers and the spawn points.</summary>
    public static void Create()
    {
        new GameObject("NetworkManager").AddComponent<Unity.Netcode.NetworkManager>().StartHost();

        var manager = new GameObject("GameManager");
        manager.AddComponent<FinanceSystem>();
        manager.AddComponent<AttractionManager>();
        var ai = manager.AddComponent<AINetManager>();
        manager.AddComponent<StaffManager>();
        manager.AddComponent<CleaningSystem>();
        manager.AddComponent<PooledSpawnSystem>();
        manager.AddComponent<GameManager>();
        foreach (var position in new[] { new Vector3(20f, 0f, 40f), new Vector3(-20f, 0f, 40f), new Vector3(0f, 0f, 60f) })
        {
            var point = new GameObject("VisitorSpawnPosition").transform;
            point.position = position;
            point.SetParent(manager.transform);
            ai.AddVisitorSpawnPosition(point);
        }
        ai.StuckVisitorsRespawnPosition = new GameObject("StuckVisitorsRespawnPosition").transform;
        ai.StuckVisitorsRespawnPosition.position = new Vector3(0f, 0f, -30f);

        var spawn = new GameObject("PlayerSpawnPoint").transform;
        spawn.position = new Vector3(0f, 0f, 5f);
        new GameObject("PlayerManager").AddComponent<PlayerManager>().SpawnPoint = spawn;

        var player = new GameObject("Player");
        player.transform.position = spawn.position;
        player.AddComponent<PlayerUISystem>();
        player.AddComponent<PlayerRagdollSystem>();
        player.AddComponent<PlayerMovementController>();
        player.AddComponent<PlayerInventorySystem>();
        player.AddComponent<PlayerCharacter>();
    }
}
