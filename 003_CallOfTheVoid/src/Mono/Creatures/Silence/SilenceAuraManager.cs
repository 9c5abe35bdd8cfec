/*
 * Scales a fixed set of FMOD buses down as the main camera nears a registered aura generator. The
 * manager is a singleton, created the first time anything reads Instance. Generators add and
 * remove themselves through the static register calls. Each frame Update measures the aura
 * strength at the camera from the nearest generator only, eases a current value toward it, and
 * pushes that value to every bus as a blend between full volume and the bus's own floor. The first
 * time the target strength reaches 0.2, a story goal fires and strength is capped at 0.7 for 7
 * seconds. Other components read ClosestAuraGeneratorCached, which every GetAuraMagnitude call
 * refreshes.
 */
using System.Collections.Generic;
using Story;
using FMODUnity;
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    public class SilenceAuraManager : MonoBehaviour
    {
        /// <summary>
        /// Pairs an FMOD bus path with the volume that bus falls to at full aura strength; the bus
        /// handle is looked up once, when the entry is built, and an invalid path is logged but the
        /// entry is still kept in the list.
        /// </summary>
        private class SilencedBus
        {
            public string Path { get; }
            public float MinVolume { get; }
            public FMOD.Studio.Bus BusInstance { get; }
        
            public SilencedBus(string path, float minVolume = 0)
            {
                Path = path;
                MinVolume = minVolume;
                BusInstance = RuntimeManager.GetBus(path);
                if (!BusInstance.isValid())
                {
                    Plugin.Logger.LogError($"Attempting to load invalid bus with path '{path}'!");
                }
            }
        }

        /// <summary>
        /// Entries left at the default MinVolume of 0 go fully silent at full strength, the voice
        /// buses keep 0.2 and the music bus keeps 0.05.
        /// </summary>
        private static readonly SilencedBus[] BusData = {
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/all_voice_no_pda_pause/aurora_warnings", VoiceMuffleVolume),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/all_voice_no_pda_pause/VOs", VoiceMuffleVolume),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/pickups_no_pda_pause/reverbsend/tech"),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/misc_no_pda_pause"),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/pickups_no_pda_pause"),
            new SilencedBus("bus:/master/SFX_for_pause/nofilter/music", 0.05f),
            new SilencedBus("bus:/master/SFX_for_pause/nofilter/music/mutable music"),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/all_voice_no_pda_pause/aI_voice", VoiceMuffleVolume),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/pickups_no_pda_pause/reverbsend"),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/all_voice_no_pda_pause", VoiceMuffleVolume),
            new SilencedBus("bus:/master/SFX_for_pause/all_no_pda_pause/VO_send", VoiceMuffleVolume),
            new SilencedBus("bus:/master/SFX_for_pause/PDA_pause/all", 0),
        };
        
        private static SilenceAuraManager _instance;
        /// <summary>
        /// Unity's null check also treats a destroyed manager as missing, so a fresh one is created
        /// after the old one is gone.
        /// </summary>
        public static SilenceAuraManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("SilenceAuraManager").AddComponent<SilenceAuraManager>();
                }
                return _instance;
            }
        }

        private const float VoiceMuffleVolume = 0.2f;
        private const float VehicleMuffleVolume = 0.2f;

        /// <summary>
        /// Refreshed on every GetAuraMagnitude call, including calls made with positions other than
        /// the camera's.
        /// </summary>
        public SilenceAuraGenerator ClosestAuraGeneratorCached { get; private set; }
        
        private readonly List<SilenceAuraGenerator> _auraGenerators = new List<SilenceAuraGenerator>();
        private float _targetAuraMagnitude;
        private float _currentAuraMagnitude = 0f;
        private float _auraTransitionSpeed = 0.5f;
        /// <summary>
        /// Starts at -1, outside the range MoveTowards can produce from 0, so the first Update
        /// always writes volumes to the buses.
        /// </summary>
        private float _lastRenderedAuraMagnitude = -1f;
        private bool _silenceStoryGoalAlreadyAdded;

        private float _timeEndPdaLineVolumeBoost;
        
        public static void RegisterSilence(SilenceAuraGenerator silence) => Instance._auraGenerators.Add(silence);
        /// <summary>
        /// Goes through _instance rather than Instance so that unregistering during teardown never
        /// creates a new manager.
        /// </summary>
        public static void UnregisterSilence(SilenceAuraGenerator silence) { if (_instance) _instance._auraGenerators.Remove(silence); }

        public void SetVolumeByAuraStrength(float auraStrength)
        {
            foreach (SilencedBus silencedBus in BusData)
            {
                // Linear blend from full volume to the bus floor: strength 0 gives 1 and strength
                // 1 gives MinVolume; with strength 0.5 and MinVolume 0.2, 1 - 0.5 + 0.1 = 0.6.
                float volume = 1 - auraStrength + auraStrength * silencedBus.MinVolume;
                silencedBus.BusInstance.setVolume(volume);
            }
        }

        private void Awake()
        {
            // Reading the completed goal here stops the trigger and its 7-second cap from running
            // again once the goal is already done.
            _silenceStoryGoalAlreadyAdded = StoryGoalManager.main.IsGoalComplete("EnteringSilenceTerritory");
        }

        private void OnDestroy()
        {
            // Unmuffles the buses when the scene goes while the player is inside the aura.
            SetVolumeByAuraStrength(0f);
        }

        private void Update()
        {
            _targetAuraMagnitude = GetAuraMagnitude(MainCameraControl.main.transform.position);
            
            // While the cap lasts a 0.2-floor bus stays at 1 - 0.7 + 0.14 = 0.44 instead of
            // dropping to 0.2.
            if (Time.time < _timeEndPdaLineVolumeBoost) _targetAuraMagnitude = Mathf.Min(_targetAuraMagnitude, 0.7f);
            
            // Eases at 0.5 per second, so going from 0 to full strength takes two seconds;
            // MoveTowards lands exactly on the target, which lets the equality test below stop bus
            // writes once the value has settled.
            _currentAuraMagnitude = Mathf.MoveTowards(_currentAuraMagnitude, _targetAuraMagnitude, Time.deltaTime * _auraTransitionSpeed);

            if (_currentAuraMagnitude == _lastRenderedAuraMagnitude) return;
            
            _lastRenderedAuraMagnitude = _currentAuraMagnitude;
            SetVolumeByAuraStrength(_lastRenderedAuraMagnitude);

            // Reached only on frames where the magnitude changed.
            if (!_silenceStoryGoalAlreadyAdded)
            {
                UpdateStoryGoal();
            }
        }

        private void UpdateStoryGoal()
        {
            // Tests the target rather than the eased value, so the goal fires as soon as the
            // camera's position reaches 0.2 strength.
            if (_targetAuraMagnitude < 0.2f)
                return;

            _silenceStoryGoalAlreadyAdded = true;
            CreatureUtil.SilenceUtil.EnteringSilenceTerritoryStoryGoal.Trigger();
            _timeEndPdaLineVolumeBoost = Time.time + 7.0f;
        }

        public float GetAuraMagnitude(Vector3 position)
        {
            SilenceAuraGenerator generator = GetClosestAuraGenerator(position);
            ClosestAuraGeneratorCached = generator;

            // With no registered generators, or with a disabled nearest generator, there is no
            // aura; a disabled nearest generator is not passed over in favour of the next one.
            if (generator == null) return 0;
            if (generator.AuraDisabled) return 0;
            
            float distance = Vector3.Distance(generator.AuraCenterPosition, position);
            // Full strength inside minDistance, zero beyond maxDistance, linear between: with min
            // 10, max 50 and distance 30, InverseLerp gives 0.5, so the ratio is 0.5 before
            // scaling by GetScale.
            float distanceRatio = 1f - Mathf.InverseLerp(generator.minDistance, generator.maxDistance, distance);
            
            return distanceRatio * generator.GetScale();
        }

        public SilenceAuraGenerator GetClosestAuraGenerator(Vector3 fromPosition)
        {
            float minDistance = float.MaxValue;
            SilenceAuraGenerator closestGenerator = null;

            foreach (SilenceAuraGenerator generator in _auraGenerators)
            {
                float sqDistance = (generator.AuraCenterPosition - fromPosition).sqrMagnitude;
                // Squared distances keep the same order without a square root; on a tie the
                // earlier registered generator wins, and an empty list returns null.
                if (sqDistance >= minDistance) continue;
                
                minDistance = sqDistance;
                closestGenerator = generator;
            }

            return closestGenerator;
        }
    }
}
