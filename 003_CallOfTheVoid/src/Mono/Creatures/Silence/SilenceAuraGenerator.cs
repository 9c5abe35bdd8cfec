/*
 * Registers the creature with SilenceAuraManager while the component is enabled. It exposes values
 * derived from the creature's visibility and suspicion. GetScale stays at 1 below
 * minPulsateSuspicion; above it, the scale oscillates with a cosine whose depth grows with
 * suspicion.
 */
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    public class SilenceAuraGenerator : MonoBehaviour
    {
        #region[Declarations]
        public float maxDistance = 350f;
        public float minDistance = 200f;
        public float minPulsateSuspicion = 0.8f;
        public float pulsateSpeed = 6f;
        #endregion


        SilenceBehavior _silence;
        SilenceSenses _senses;

        public Vector3 AuraCenterPosition => transform.position;

        #region[UnityMessages]

        private void Awake()
        {
            _silence = GetComponent<SilenceBehavior>();
            _senses = GetComponent<SilenceSenses>();
        }
        
        private void OnEnable()
        {
           SilenceAuraManager.RegisterSilence(this);
        }

        private void OnDisable()
        {
            SilenceAuraManager.UnregisterSilence(this);
        }

        /// <summary>
        /// The aura counts as disabled whenever SilenceBehavior reports the creature as visible.
        /// </summary>
        public bool AuraDisabled => _silence.CurrentlyVisible;
        public bool HeartbeatAudible => _senses.SuspicionStat > 0.7f;
        
        public float GetScale()
        {
            if (_senses.SuspicionStat < minPulsateSuspicion) return 1f;
            // Example: suspicion 0.9 gives a depth of 0.5, so the scale swings between 1 and 0.5.
            // At suspicion 1 it reaches 0 at each cosine peak.
            return 1f - Mathf.InverseLerp(minPulsateSuspicion, 1, _senses.SuspicionStat) * (Mathf.Cos(Time.time * pulsateSpeed) / 2 + 0.5f);
        }
        #endregion
    }
}
