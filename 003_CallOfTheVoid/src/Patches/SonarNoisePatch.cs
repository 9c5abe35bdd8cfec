/*
 * Each camera sonar ping spawns a one-shot noise at the camera: volume 5, reaching 350 units,
 * lasting 5 seconds.
 */
using CallOfTheVoid.Mono.Creatures.Silence;
using HarmonyLib;

namespace CallOfTheVoid.Patches
{
    [HarmonyPatch(typeof(SNCameraRoot), nameof(SNCameraRoot.SonarPing))]
    public static class SonarNoisePatch
    {
        #region[Methods]

        public static void Postfix(SNCameraRoot __instance)
        {
            NoiseEmitter.PlayOneShot(__instance.transform.position, 5, 350, 5);
        }

        #endregion
    }
}
