/*
 * Keeps a static registry of active emitters and lets a listener find the loudest one at a given
 * point. An emitter's volume is its source volume times a linear falloff that reaches zero at
 * maxDistance. In MotionActivated mode the source volume depends on movement sampled in Update.
 * Subclasses override GetVolume to multiply in their own factors. OnEnable and OnDisable add and
 * remove emitters from the registry, and PlayOneShot spawns a temporary emitter that destroys
 * itself after a set time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{

    /// <summary>
    /// Mono for the silences noise addition.
    /// </summary>
    public class NoiseEmitter : MonoBehaviour
    {
       #region[Declarations]

        public enum Mode
        {
            /// <summary>
            /// Emitter that constantly is active.
            /// </summary>
            StaticEmitter,
            /// <summary>
            /// Emitter that is only active when in motion.
            /// </summary>
            MotionActivated
        }
        
        public Mode mode;
        public float maxVolume = 1f;
        public float maxDistance = 350f;
        /// <summary>
        /// The distance moved between two checks must exceed this to count as moving. It is
        /// compared squared, which avoids a square root.
        /// </summary>
        public float minMovementDistancePerCheck = 0.2f;
        /// <summary>
        /// Seconds between movement samples, so the moving flag changes at this rate rather than
        /// every frame.
        /// </summary>
        public float checkInterval = 0.1f;
        /// <summary>
        /// Awake overwrites this with the Rigidbody on the same GameObject, or null if there is
        /// none.
        /// </summary>
        public Rigidbody rigidbody;


        /// <summary>
        /// A single static list shared by every emitter, subclasses included.
        /// </summary>
        private static readonly List<NoiseEmitter> _noiseEmitters = new List<NoiseEmitter>();
        private Vector3 _myLastPosition;
        private float _timeCheckMotionAgain;
        private bool _wasMoving;

       #endregion

        #region[Methods]

        /// <summary>
        /// Raw volume at the source with no math applied
        /// </summary>
        protected float GetVolumeAtSource()
        {
            switch (mode)
            {
                case Mode.StaticEmitter:
                    return maxVolume;
                case Mode.MotionActivated:
                    // Uses the flag from the last Update sample, so the volume can lag real motion
                    // by up to checkInterval.
                    return _wasMoving ? maxVolume : 0;
                default:
                    break;
            }
            
            // The two defined modes both return inside the switch; any other enum value falls back
            // to full volume.
            return maxVolume;
        }

        protected float GetVolumeScaleByDistance(Vector3 relativeToPosition)
        {
            // InverseLerp clamps to [0,1], so the scale is 1 at the source and 0 from maxDistance
            // onward. Example: with maxDistance 350, a distance of 175 gives 0.5.
            return 1f - Mathf.InverseLerp(0, this.maxDistance, Vector3.Distance(transform.position, relativeToPosition));
        }

        /// <summary>
        /// Get the volume of this emitter at point atPosition.
        /// </summary>
        public virtual float GetVolume(Vector3 atPosition)
        {
            return GetVolumeAtSource() * GetVolumeScaleByDistance(atPosition);
        }

        #endregion

        #region[UnityMessages]

        private void Awake()
        {
            _myLastPosition = transform.position;

            rigidbody = GetComponent<Rigidbody>();
        }

        private void Update()
        {

            if (mode == Mode.MotionActivated)
            {
                if (Time.time > _timeCheckMotionAgain)
                {
                    // Example: with the defaults of 0.2 and 0.1 s, moving faster than about 2
                    // units per second counts as moving.
                    _wasMoving = Vector3.SqrMagnitude(_myLastPosition - transform.position) >
                                          minMovementDistancePerCheck * minMovementDistancePerCheck;
                    _myLastPosition = transform.position;

                    _timeCheckMotionAgain = Time.time + checkInterval;
                }
            }
        }
        private void OnEnable()
        {
            // Registration follows the enabled state, so a disabled emitter is never returned by
            // GetLoudestNoiseEmitter.
            _noiseEmitters.Add(this);
        }


        private void OnDisable()
        {
            _noiseEmitters.Remove(this);
        }


        #endregion

        #region[StaticAPI]
        
        /// <summary>
        /// Get the loudest noise emitter at this position in the world.
        /// </summary>
        public static NoiseEmitter GetLoudestNoiseEmitter(Vector3 atPosition)
        {
            NoiseEmitter emitter = null;
            // Starting from MinValue means the first registered emitter wins even at volume 0.
            // Null comes back only when the registry is empty.
            float highestVolume = float.MinValue;
            foreach (var t in _noiseEmitters)
            {
                var nVolume = t.GetVolume(atPosition);
                if (nVolume > highestVolume)
                {
                    emitter = t;
                    highestVolume = nVolume;
                }
            }

            return emitter;
        }

        /// <summary>
        /// Plays a single transient sound cue at a location.
        /// </summary>
        /// <returns>The created NoiseEmitter component.</returns>
        public static NoiseEmitter PlayOneShot(Vector3 position, float volume, float maxDistance, float duration)
        {
            // The mode defaults to StaticEmitter, the first enum value, so the cue sounds at full
            // volume for its whole lifetime.
            var noiseEmitter = new GameObject("NoiseEmitter");

            noiseEmitter.transform.position = position;
            var newEmitter = noiseEmitter.AddComponent<NoiseEmitter>();
            newEmitter.maxVolume = volume;
            newEmitter.maxDistance = maxDistance;

            // Destroying the GameObject after duration seconds disables the component, which
            // removes it from the registry.
            Object.Destroy(noiseEmitter, duration);
            return newEmitter;
        }

        #endregion
    }
}
