/*
 * After Utils.CreatePrefab returns an object, calls OnSpawnWithCommand on its SilenceBehavior if
 * it has one. Null results and other prefabs are ignored.
 */
using CallOfTheVoid.Mono.Creatures.Silence;
using HarmonyLib;

namespace CallOfTheVoid.Patches
{
    
    [HarmonyPatch(typeof(Utils), nameof(Utils.CreatePrefab))]
    public static class SilenceSpawnCommandPatch
    {
        #region[Methods]
        public static void Postfix(UnityEngine.GameObject __result)
        {
            if (__result == null) return;

            var silence = __result.GetComponent<SilenceBehavior>();
            if (silence != null) silence.OnSpawnWithCommand();
        }

        #endregion
    }
}
