// Stand-in for ECCLibrary: a creature asset builds its prefab from its template (a model from a
// bundle, or a copy of a vanilla creature), puts the template's data on the game's components, runs
// the creature's own ModifyPrefab and ApplyMaterials, and registers the prefab with Nautilus.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ECCLibrary.Data;
using Nautilus.Assets;
using UnityEngine;

namespace ECCLibrary
{
    public enum ECCStringComparison { Equals, EqualsIgnoreCase, StartsWith, Contains }

    public class CreatureTemplate
    {
        internal readonly GameObject Model;
        internal readonly TechType CloneOf;

        public CreatureTemplate(GameObject model, BehaviourType behaviourType, EcoTargetType ecoTargetType, float maxHealth)
        {
            Model = model;
            BehaviourType = behaviourType;
            EcoTargetType = ecoTargetType;
            MaxHealth = maxHealth;
        }

        public CreatureTemplate(TechType cloneOf, float maxHealth)
        {
            CloneOf = cloneOf;
            MaxHealth = maxHealth;
        }

        public BehaviourType BehaviourType { get; set; }
        public EcoTargetType EcoTargetType { get; set; }
        public float MaxHealth { get; set; }
        public BehaviourLODData BehaviourLODData { get; set; }
        public SwimRandomData SwimRandomData { get; set; }
        public bool AcidImmune { get; set; }
        public LargeWorldEntity.CellLevel CellLevel { get; set; } = LargeWorldEntity.CellLevel.Medium;
        public bool CanBeInfected { get; set; } = true;
        public RespawnData RespawnData { get; set; }
        public AvoidTerrainData AvoidTerrainData { get; set; }
        public LocomotionData LocomotionData { get; set; }
        public StayAtLeashData StayAtLeashData { get; set; }
        public PickupableFishData PickupableFishData { get; set; }
        public EdibleData EdibleData { get; set; }
        public float MaxVelocityForPickup { get; set; }
        internal Type CreatureComponentType { get; private set; } = typeof(Creature);

        public void SetCreatureComponentType<T>() where T : Creature => CreatureComponentType = typeof(T);
    }

    public class CreatureComponents
    {
        public Creature Creature;
        public LiveMixin LiveMixin;
        public Rigidbody Rigidbody;
        public SwimBehaviour SwimBehaviour;
        public Animator Animator;
        public Locomotion Locomotion;
    }

    public abstract class CreatureAsset
    {
        private GameObject m_prefab;

        protected CreatureAsset(PrefabInfo prefabInfo) => PrefabInfo = prefabInfo;

        public PrefabInfo PrefabInfo { get; }
        public string ClassID => PrefabInfo.ClassID;
        public TechType TechType => PrefabInfo.TechType;
        public CreatureTemplate CreatureTemplate { get; private set; }

        /// <summary>The built prefab (built on first use).</summary>
        public GameObject Prefab => m_prefab ? m_prefab : m_prefab = Build();

        protected abstract CreatureTemplate CreateTemplate();

        protected virtual IEnumerator ModifyPrefab(GameObject prefab, CreatureComponents components)
        {
            yield break;
        }

        protected virtual void ApplyMaterials(GameObject prefab) => Nautilus.Utility.MaterialUtils.ApplySNShaders(prefab);

        /// <summary>Registers the creature's prefab under its class ID.</summary>
        public void Register()
        {
            // Only the prefab is registered here; AcidImmune, CanBeInfected, RespawnData and
            // MaxVelocityForPickup are stored on the template but nothing here reads them, whereas
            // ECCLibrary applies them to the creature.
            CreatureTemplate = CreateTemplate();
            new CustomPrefab(PrefabInfo).SetGameObject(() => Prefab).Register();
        }

        private GameObject Build()
        {
            var template = CreatureTemplate ??= CreateTemplate();
            GameObject prefab;
            if (template.Model != null)
            {
                prefab = UnityEngine.Object.Instantiate(template.Model);
            }
            else
            {
                UWE.PrefabDatabase.TryGetPrefab(CraftData.GetClassIdForTechType(template.CloneOf), out var vanilla);
                prefab = UnityEngine.Object.Instantiate(vanilla);
                foreach (var old in prefab.GetComponents<Creature>()) UnityEngine.Object.DestroyImmediate(old);
            }
            prefab.MarkAsPrefab();
            prefab.name = ClassID;
            Nautilus.Utility.PrefabUtils.AddBasicComponents(prefab, ClassID, TechType, template.CellLevel);
            // Only these six components are prepared and handed to ModifyPrefab; ECCLibrary's
            // builder also adds and passes on others, such as WorldForces and CreatureDeath.
            var components = new CreatureComponents
            {
                Rigidbody = prefab.EnsureComponent<Rigidbody>(),
                LiveMixin = prefab.EnsureComponent<LiveMixin>(),
                SwimBehaviour = prefab.EnsureComponent<SwimBehaviour>(),
                Locomotion = prefab.EnsureComponent<Locomotion>(),
                Animator = prefab.GetComponentInChildren<Animator>(true),
            };
            components.Rigidbody.useGravity = false;
            components.LiveMixin.maxHealth = components.LiveMixin.health = template.MaxHealth;
            components.LiveMixin.data = ScriptableObject.CreateInstance<LiveMixinData>();
            components.LiveMixin.data.maxHealth = template.MaxHealth;
            prefab.EnsureComponent<EcoTarget>().type = template.EcoTargetType;
            if (template.LocomotionData is { } loco)
            {
                components.Locomotion.maxAcceleration = loco.MaxAcceleration;
                components.Locomotion.forwardRotationSpeed = loco.ForwardRotationSpeed;
                components.Locomotion.upRotationSpeed = loco.UpRotationSpeed;
                components.Locomotion.driftFactor = loco.DriftFactor;
            }
            if (template.BehaviourLODData is { } lod)
            {
                var behaviourLod = prefab.EnsureComponent<BehaviourLOD>();
                (behaviourLod.veryCloseThreshold, behaviourLod.closeThreshold, behaviourLod.farThreshold) = (lod.VeryClose, lod.Close, lod.Far);
            }
            components.Creature = (Creature)prefab.AddComponent(template.CreatureComponentType);
            if (template.SwimRandomData is { } swim)
            {
                var swimRandom = prefab.AddComponent<SwimRandom>();
                swimRandom.evaluatePriority = swim.EvaluatePriority;
                swimRandom.swimVelocity = swim.SwimVelocity;
                swimRandom.swimRadius = swim.SwimRadius;
                // SwimForward and OnSphere are not copied, so SwimRandom keeps its own values for
                // them, unlike ECCLibrary, which sets both.
                swimRandom.swimInterval = swim.SwimInterval;
            }
            if (template.StayAtLeashData is { } leash)
            {
                var stay = prefab.AddComponent<StayAtLeashPosition>();
                stay.evaluatePriority = leash.EvaluatePriority;
                stay.swimVelocity = leash.SwimVelocity;
                stay.leashDistance = leash.LeashDistance;
            }
            if (template.AvoidTerrainData is { } avoid)
            {
                var avoidTerrain = prefab.AddComponent<AvoidTerrain>();
                avoidTerrain.evaluatePriority = avoid.EvaluatePriority;
                avoidTerrain.swimVelocity = avoid.SwimVelocity;
                // AvoidanceDistance, AvoidanceDuration and ScanInterval are not copied here,
                // unlike ECCLibrary, which sets them on AvoidTerrain.
                avoidTerrain.lookAheadDistance = avoid.LookAheadDistance;
            }
            if (template.PickupableFishData != null) prefab.EnsureComponent<Pickupable>();
            if (template.EdibleData is { } edible)
            {
                var eatable = prefab.EnsureComponent<Eatable>();
                eatable.foodValue = edible.FoodAmount;
                eatable.waterValue = edible.WaterAmount;
                eatable.decomposes = edible.Decomposes;
                eatable.kDecayRate = edible.DecayRate;
            }
            // ModifyPrefab is run to its end at once by calling MoveNext, so nothing it yields is
            // waited for and a nested IEnumerator it yields never runs, whereas ECCLibrary yields
            // it from its asynchronous prefab build.
            var modify = ModifyPrefab(prefab, components);
            while (modify.MoveNext()) { }
            ApplyMaterials(prefab);
            return prefab;
        }
    }

    public class TrailManagerBuilder
    {
        private readonly CreatureComponents m_components;
        private readonly float m_segmentSnapSpeed;
        private readonly float m_maxSegmentOffset;

        public TrailManagerBuilder(CreatureComponents components, Transform rootSegment, float segmentSnapSpeed, float maxSegmentOffset = -1f)
        {
            m_components = components;
            RootSegment = rootSegment;
            m_segmentSnapSpeed = segmentSnapSpeed;
            m_maxSegmentOffset = maxSegmentOffset;
        }

        public Transform RootSegment { get; }
        public Transform[] Trails { get; set; } = Array.Empty<Transform>();

        /// <summary>Adds the game's TrailManager with these segments to the root segment.</summary>
        public TrailManager Apply()
        {
            var trail = RootSegment.gameObject.AddComponent<TrailManager>();
            trail.rootTransform = m_components.Creature != null ? m_components.Creature.transform : RootSegment.root;
            trail.rootSegment = RootSegment;
            trail.trails = Trails;
            trail.segmentSnapSpeed = m_segmentSnapSpeed;
            trail.maxSegmentOffset = m_maxSegmentOffset;
            return trail;
        }
    }

    /// <summary>
    /// A trigger on a creature: a touch calls the named method on the named component of the
    /// creature's root. There is no physics engine, so a host reports a touch with OnTriggerEnter.
    /// </summary>
    public class OnTouchTrigger : MonoBehaviour
    {
        public GameObject root;
        public string componentName;
        public string methodName;

        public void OnTriggerEnter(Collider other)
        {
            var target = root.GetComponent(componentName);
            target?.GetType().GetMethod(methodName, new[] { typeof(Collider) })?.Invoke(target, new object[] { other });
        }
    }

    public static class CreaturePrefabUtils
    {
        public static OnTouchTrigger AddOnTouchTrigger(GameObject triggerObject, GameObject root, string componentName, string methodName)
        {
            triggerObject.EnsureComponent<SphereCollider>().isTrigger = true;
            var trigger = triggerObject.EnsureComponent<OnTouchTrigger>();
            trigger.root = root;
            trigger.componentName = componentName;
            trigger.methodName = methodName;
            return trigger;
        }
    }

    public static class CreatureTemplateUtils
    {
        public static void SetPreyEssentials(CreatureTemplate template, float maxVelocityForPickup, PickupableFishData pickupableData, EdibleData edibleData)
        {
            template.MaxVelocityForPickup = maxVelocityForPickup;
            template.PickupableFishData = pickupableData;
            template.EdibleData = edibleData;
        }
    }

    public static class GameObjectExtensions
    {
        /// <summary>The first object in the hierarchy (itself included) whose name matches.</summary>
        public static GameObject SearchChild(this GameObject gameObject, string name, ECCStringComparison comparison = ECCStringComparison.Equals)
        {
            foreach (var t in gameObject.GetComponentsInChildren<Transform>(true))
            {
                var n = t.gameObject.name;
                bool match = comparison switch
                {
                    ECCStringComparison.EqualsIgnoreCase => string.Equals(n, name, StringComparison.OrdinalIgnoreCase),
                    ECCStringComparison.StartsWith => n.StartsWith(name, StringComparison.Ordinal),
                    ECCStringComparison.Contains => n.Contains(name),
                    _ => n == name,
                };
                if (match) return t.gameObject;
            }
            return null;
        }
    }
}
