/*
 * Builds the Silence creature for ECCLibrary. CreateTemplate loads the model from the asset bundle
 * as a leviathan template with SilenceBehavior as its creature component. ModifyPrefab then adds
 * the senses and aura, the two noise-driven attack actions, the vehicle grabs and a melee attack
 * wired to the AttackTrigger child. It also adds a player cinematic that the melee attack uses.
 * ApplyMaterials applies the game shaders together with a custom material modifier.
 */
using System;
using System.Collections;
using System.Linq;
using CallOfTheVoid.CreatureUtil;
using CallOfTheVoid.MaterialModifiers;
using CallOfTheVoid.Mono.Creatures.Silence;
using ECCLibrary;
using ECCLibrary.Data;
using Nautilus.Assets;
using Nautilus.Utility;
using Nautilus.Utility.MaterialModifiers;
using UnityEngine;
using AttackDetectedNoise = CallOfTheVoid.Mono.Creatures.Silence.AttackDetectedNoise;

namespace CallOfTheVoid.Prefabs.Creatures
{
    internal class Silence : CreatureAsset
    {
        #region[Declarations]

        public Silence(PrefabInfo prefabInfo) : base(prefabInfo)
        {
        }

        #endregion

        #region[Methods]

        protected override CreatureTemplate CreateTemplate()
        {
            // The leash radius comes from SilenceUtil, the same class that supplies the center the
            // ghost leviathan patch measures from.
            var combatTemplate = new CreatureTemplate(Plugin.AssetBundle.LoadAsset<GameObject>("Silence_Prefab"), BehaviourType.Leviathan, EcoTargetType.Leviathan, 100000f)
            {
                BehaviourLODData = new BehaviourLODData(200, 1000, 5000),
                SwimRandomData = new SwimRandomData(0.1f, 20, new Vector3(50, 20, 50), 5.6f, 1.1f, true),
                AcidImmune = true,
                CellLevel = LargeWorldEntity.CellLevel.Global,
                CanBeInfected = false,
                RespawnData = new RespawnData(false, false, 300f),
                AvoidTerrainData = new AvoidTerrainData(0.5f, 20, 30, 35f, 0.5f, 10),
                LocomotionData = new LocomotionData(14f, 0.5f, 3f, 0.5f),
                StayAtLeashData = new StayAtLeashData(0.3f, 20, SilenceUtil.SilenceLeashRadius, 1f, 3f),
            };
            combatTemplate.SetCreatureComponentType<SilenceBehavior>();
            return combatTemplate;
        }

        protected override IEnumerator ModifyPrefab(GameObject prefab, CreatureComponents components)
        {
            // Apply must run after Trails is replaced on the next line. The replacement keeps only
            // descendants of the root segment's first child whose names start with Tail and do not
            // end with end.
            var tailTrailManager = new TrailManagerBuilder(components, prefab.SearchChild("Tail").transform, 20, -1);
            tailTrailManager.Trails = tailTrailManager.RootSegment.GetChild(0).GetComponentsInChildren<Transform>().Where(t => t.gameObject.name.StartsWith("Tail") && !t.gameObject.name.EndsWith("end")).ToArray();
            tailTrailManager.Apply();

            prefab.AddComponent<SilenceAuraGenerator>();

            prefab.AddComponent<SilenceMaterialManager>();
            prefab.AddComponent<SilenceSenses>();
            // Only this action gets an explicit evaluatePriority here; LungeAtRememberedNoise
            // keeps its default.
            prefab.AddComponent<AttackDetectedNoise>().evaluatePriority = 0.8f;

            prefab.AddComponent<SilenceSmallVehicleGrab>();
            prefab.AddComponent<SilenceCyclopsGrab>();
            
            prefab.AddComponent<LungeAtRememberedNoise>();

            var meleeAttack = prefab.AddComponent<SilenceMeleeAttack>();
            // The trigger targets SilenceMeleeAttack.OnTouch by string names, so renaming either
            // the component or the method breaks the link without a compile error.
            var ontouch = CreaturePrefabUtils.AddOnTouchTrigger(prefab.SearchChild("AttackTrigger"), prefab, "SilenceMeleeAttack", "OnTouch");
            meleeAttack.mouth = ontouch.gameObject;

            var devourCinematic = prefab.AddComponent<PlayerCinematicController>();
            devourCinematic.animatedTransform = prefab.SearchChild("AttachBone_player").transform;
            devourCinematic.animator = components.Animator;
            // An empty array means no extra objects receive the animation parameter.
            devourCinematic.animParamReceivers = Array.Empty<GameObject>();
            devourCinematic.animParam = "player_attack";
            devourCinematic.playerViewAnimationName = "seadragon_attack";

            meleeAttack.eatPlayerCinematic = devourCinematic;
            
            // Nothing is awaited; yield break only satisfies the IEnumerator return type.
            yield break;
        }

        protected override void ApplyMaterials(GameObject prefab)
        {
            MaterialUtils.ApplySNShaders(prefab, 8f, 2f, 1f, new MaterialModifier[] { new SilenceMaterialModifier() });
        }

        #endregion
    }
}
