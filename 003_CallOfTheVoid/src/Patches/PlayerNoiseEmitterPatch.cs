/*
 * Adds a motion-activated PlayerNoiseEmitter to the player at start, with a base volume of 1 that
 * reaches 300 units, so the player becomes a noise source while moving.
 */
using CallOfTheVoid.Mono.Creatures.Silence;
using HarmonyLib;

namespace CallOfTheVoid.Patches
{


    [HarmonyPatch(typeof(Player))]
    [HarmonyPatch("Start")]
    public static class PlayerNoiseEmitterPatch
    {
        #region[Methods]
        public static void Postfix(Player __instance)
        {
            var emitter = __instance.gameObject.AddComponent<PlayerNoiseEmitter>();
            emitter.maxVolume = 1;
            emitter.mode = NoiseEmitter.Mode.MotionActivated;
            emitter.maxDistance = 300;
        }

        #endregion
    }
}
