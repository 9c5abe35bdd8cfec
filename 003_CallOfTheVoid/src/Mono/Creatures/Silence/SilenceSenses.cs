using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    /// <summary>
    /// The Silence's hearing: it listens for the loudest noise at its position. Suspicion rises with
    /// the volume heard and falls away in silence; the place a heard noise came from is remembered,
    /// with how fast its source was moving, so where the source is now can be estimated.
    /// </summary>
    public class SilenceSenses : MonoBehaviour
    {
        public float suspicionGainPerVolume = 0.5f;
        public float suspicionLossPerSecond = 0.05f;
        public float minAudibleVolume = 0.02f;
        /// <summary>How long a heard source is followed on its course before the estimate stops there.</summary>
        public float maxEstimateSeconds = 3f;

        private Vector3 _sourceVelocity;
        private float _timeLastHeard;

        /// <summary>How sure the Silence is that something is near, 0 to 1.</summary>
        public float SuspicionStat { get; private set; }

        public Vector3 LastKnownPosition { get; private set; }

        public bool HasSavedPosition { get; private set; }

        private void Update()
        {
            var loudest = NoiseEmitter.GetLoudestNoiseEmitter(transform.position);
            float volume = loudest != null ? loudest.GetVolume(transform.position) : 0f;
            if (volume < minAudibleVolume)
            {
                SuspicionStat = Mathf.Clamp01(SuspicionStat - suspicionLossPerSecond * Time.deltaTime);
                return;
            }

            SuspicionStat = Mathf.Clamp01(SuspicionStat + volume * suspicionGainPerVolume * Time.deltaTime);
            var heardAt = loudest.transform.position;
            float sinceLast = Time.time - _timeLastHeard;
            _sourceVelocity = HasSavedPosition && sinceLast > 0f && sinceLast < 1f ? (heardAt - LastKnownPosition) / sinceLast : Vector3.zero;
            LastKnownPosition = heardAt;
            HasSavedPosition = true;
            _timeLastHeard = Time.time;
        }

        /// <summary>Where the last heard noise's source is now, had it kept its course (for a few seconds at most).</summary>
        public Vector3 EstimateCurrentObjectPosition() => LastKnownPosition + _sourceVelocity * Mathf.Min(Time.time - _timeLastHeard, maxEstimateSeconds);
    }
}
