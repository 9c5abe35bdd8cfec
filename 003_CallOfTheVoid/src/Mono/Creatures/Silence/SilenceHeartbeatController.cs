/*
 * Starts or fades out the looping heartbeat emitter each frame, depending on whether the nearest
 * generator last found by the aura manager reports its heartbeat as audible.
 */
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    public class SilenceHeartbeatController : MonoBehaviour
    {
        public FMOD_CustomLoopingEmitter emitter;

        private void Update()
        {
            if (ShouldPlayHeartbeat())
            {
                emitter.Play();
            }
            else
            {
                emitter.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        private bool ShouldPlayHeartbeat()
        {
            // Reading Instance creates the manager if none exists yet.
            SilenceAuraGenerator closestAuraGenerator = SilenceAuraManager.Instance.ClosestAuraGeneratorCached;
            return closestAuraGenerator != null && closestAuraGenerator.HeartbeatAudible;
        }
    }
}
