/*
 * After each CyclopsNoiseManager starts, ensures it has a CyclopsSilenceNoiseEmitter. The emitter
 * is motion-activated with half the default movement threshold, and its base volume of 4 is
 * further scaled by the noise percent.
 */
using CallOfTheVoid.Mono.Creatures.Silence;
using HarmonyLib;
using UnityEngine;

namespace CallOfTheVoid.Patches
{
    [HarmonyPatch(typeof(CyclopsNoiseManager), "Start")]
    public static class CyclopsNoiseEmitterPatch
    {
        #region[Methods]

        public static void Postfix(CyclopsNoiseManager __instance)
        {
            var emitter = __instance.gameObject.EnsureComponent<CyclopsSilenceNoiseEmitter>();
            emitter.maxVolume = 4;
            emitter.maxDistance = 350;
            emitter.mode = NoiseEmitter.Mode.MotionActivated;
            emitter.minMovementDistancePerCheck = 0.1f;
        }

        #endregion
    }
}
