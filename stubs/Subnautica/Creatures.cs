// Stand-in for Subnautica's creature AI and the game objects that make noise: a creature picks the
// action with the highest priority each update, swims toward targets, bites and plays cinematics.
// Methods that plug-ins patch with Harmony are kept from inlining and called where the game calls them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SwimBehaviour : MonoBehaviour
{
    public Vector3 target;
    public float velocity;
    public bool swimming;

    /// <summary>Swims toward the target at the velocity, moving each frame.</summary>
    public void SwimTo(Vector3 targetPosition, float swimVelocity)
    {
        target = targetPosition;
        velocity = swimVelocity;
        swimming = true;
    }

    private void Update()
    {
        if (!swimming) return;
        transform.position = Vector3.MoveTowards(transform.position, target, velocity * Time.deltaTime);
        if (transform.position == target) swimming = false;
    }
}

public abstract class CreatureAction : MonoBehaviour
{
    public float evaluatePriority = 0.5f;
    protected Creature creature;
    protected SwimBehaviour swimBehaviour;

    public virtual void Awake()
    {
        creature = GetComponent<Creature>();
        swimBehaviour = GetComponent<SwimBehaviour>();
    }

    public float GetEvaluatePriority() => evaluatePriority;

    public virtual float Evaluate(Creature creature, float time) => 0f;

    public virtual void StartPerform(Creature creature, float time) { }

    public virtual void StopPerform(Creature creature, float time) { }
}

public class Creature : MonoBehaviour
{
    public Vector3 leashPosition;
    public LiveMixin liveMixin;
    private CreatureAction m_current;

    public CreatureAction CurrentAction => m_current;

    public virtual void Start()
    {
        leashPosition = transform.position;
        liveMixin = GetComponent<LiveMixin>();
    }

    /// <summary>Each update the action with the highest priority above zero is performed.</summary>
    public void FixedUpdate()
    {
        CreatureAction best = null;
        float bestPriority = 0f;
        foreach (var action in GetComponents<CreatureAction>().Where(a => a.enabled))
        {
            float priority = action.Evaluate(this, Time.time);
            if (priority > bestPriority)
            {
                best = action;
                bestPriority = priority;
            }
        }
        if (best == m_current) return;
        m_current?.StopPerform(this, Time.time);
        m_current = best;
        m_current?.StartPerform(this, Time.time);
    }
}

public class SwimRandom : CreatureAction
{
    public Vector3 swimRadius = new(20f, 5f, 20f);
    public float swimVelocity = 5f;
    public float swimInterval = 5f;

    public override float Evaluate(Creature creature, float time) => GetEvaluatePriority();
}

public class StayAtLeashPosition : CreatureAction
{
    public float leashDistance = 20f;
    public float swimVelocity = 3f;

    public override float Evaluate(Creature creature, float time) =>
        Vector3.Distance(transform.position, creature.leashPosition) > leashDistance ? GetEvaluatePriority() : 0f;

    public override void StartPerform(Creature creature, float time) => swimBehaviour?.SwimTo(creature.leashPosition, swimVelocity);
}

public class PlayerCinematicController : MonoBehaviour
{
    public Transform animatedTransform;
    public Animator animator;
    public GameObject[] animParamReceivers;
    public string animParam;
    public string playerViewAnimationName;
    public bool cinematicModeActive;

    /// <summary>Takes the player into the cinematic: the player is held at the animated transform.</summary>
    public void StartCinematicMode(Player player)
    {
        cinematicModeActive = true;
        player.cinematic = this;
        player.transform.SetParent(animatedTransform, false);
        player.transform.localPosition = Vector3.zero;
        animator?.SetBool(animParam, true);
    }
}

public class MeleeAttack : MonoBehaviour
{
    public GameObject mouth;
    public float biteDamage = 30f;
    public float biteInterval = 1f;
    public GameObject lastTarget;
    protected float timeLastBite = -100f;

    /// <summary>Something touched the mouth's trigger.</summary>
    public virtual void OnTouch(Collider collider)
    {
        var target = collider.GetComponentInParent<LiveMixin>();
        if (target == null || Time.time < timeLastBite + biteInterval) return;
        timeLastBite = Time.time;
        lastTarget = target.gameObject;
        target.TakeDamage(biteDamage, transform.position, DamageType.Normal, gameObject);
    }
}

public class CyclopsDecoy : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class CyclopsNoiseManager : MonoBehaviour
{
    /// <summary>The engine's noise, 0 to 1.</summary>
    public float noisePercent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    public float GetNoisePercent() => noisePercent;
}

public class VoidGhostLeviathansSpawner : MonoBehaviour
{
    public int maxSpawns = 3;
    public readonly List<GameObject> spawned = new();

    private void Start() => InvokeRepeating(nameof(UpdateSpawn), 0f, 5f);

    /// <summary>Spawns a ghost leviathan near the player in the void while there are fewer than the most.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSpawn()
    {
        spawned.RemoveAll(g => !g);
        if (spawned.Count >= maxSpawns || Player.main == null) return;
        var ghost = new GameObject("GhostLeviathan");
        // The ghost is an empty object with no creature parts, placed a fixed 150 units along
        // world forward from the player, wherever the player is.
        ghost.transform.position = Player.main.transform.position + Vector3.forward * 150f;
        spawned.Add(ghost);
    }
}

public static class Utils
{
    /// <summary>The console's spawn command: puts a copy of the prefab in front of the camera.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameObject CreatePrefab(GameObject prefab, float maxDist = 8f, bool randomizeRotation = false)
    {
        var camera = MainCamera.camera != null ? MainCamera.camera.transform : Player.main.transform;
        // randomizeRotation is ignored in this stub: the copy is always placed exactly maxDist
        // along the camera's forward, facing the world axes.
        var go = Object.Instantiate(prefab, camera.position + camera.forward * maxDist, Quaternion.identity);
        go.SetActive(true);
        return go;
    }
}

public static class Radical
{
    public static T EnsureComponent<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();
}

public static class GameObjectExtensions
{
    public static T EnsureComponent<T>(this GameObject go) where T : Component => Radical.EnsureComponent<T>(go);
}

public static class ShaderPropertyID
{
    public static readonly int _SpecColor = Shader.PropertyToID("_SpecColor");
    public static readonly int _EmissionLM = Shader.PropertyToID("_EmissionLM");
    public static readonly int _ZWrite = Shader.PropertyToID("_ZWrite");
}

public enum BehaviourType { Unknown, Shark, SmallFish, MediumFish, Leviathan, Crab }

public enum EcoTargetType { None, Shark, SmallFish, MediumFish, Leviathan, Peeper }

public class EcoTarget : MonoBehaviour
{
    public EcoTargetType type;
}

public class BehaviourLOD : MonoBehaviour
{
    public float veryCloseThreshold;
    public float closeThreshold;
    public float farThreshold;
}

public class Locomotion : MonoBehaviour
{
    public float maxAcceleration;
    public float forwardRotationSpeed;
    public float upRotationSpeed;
    public float driftFactor;
}

public class AvoidTerrain : CreatureAction
{
    public float swimVelocity;
    public float lookAheadDistance;
}

/// <summary>Makes a chain of bones trail behind the first one.</summary>
public class TrailManager : MonoBehaviour
{
    public Transform rootTransform;
    public Transform rootSegment;
    public Transform[] trails;
    public float segmentSnapSpeed;
    public float maxSegmentOffset;
}

