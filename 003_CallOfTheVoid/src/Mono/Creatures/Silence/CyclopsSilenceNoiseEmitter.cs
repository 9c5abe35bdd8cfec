/*
 * Multiplies the base distance-scaled volume by the noise percent of the CyclopsNoiseManager on
 * the same object. The volume is muted when that manager is missing or when the percent is 0.3 or
 * less.
 */
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    /// <summary>
    /// Noise emitter factoring in cyclops noise to noise output
    /// </summary>
    public class CyclopsSilenceNoiseEmitter : NoiseEmitter
    {
        CyclopsNoiseManager _noiseManager;

        void Awake()
        {
            _noiseManager = GetComponent<CyclopsNoiseManager>();
        }

        public override float GetVolume(Vector3 atPosition)
        {
            return base.GetVolume(atPosition) * GetNoiseScale();
        }

        private float GetNoiseScale()
        {
            if (_noiseManager == null) return 0;
            var noiseFromRpm = _noiseManager.GetNoisePercent();
            // Below the cutoff there is no ramp. Example: a percent of 0.3 gives 0, while 0.31
            // gives a factor of 0.31 straight away.
            if (noiseFromRpm <= 0.3f) return 0;
            return noiseFromRpm;
           
        }
    }
}
