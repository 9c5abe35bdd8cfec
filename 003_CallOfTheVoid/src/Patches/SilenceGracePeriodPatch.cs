/*
 * Each time the player's current sub is set to a Cyclops, records an end time 15 seconds ahead,
 * and LungeAtRememberedNoise scores zero until then. Leaving a sub passes null, which leaves the
 * time unchanged.
 */
using HarmonyLib;
using UnityEngine;

namespace CallOfTheVoid.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.SetCurrentSub))]
    public static class SilenceGracePeriodPatch
    {
        #region[Declarations]

        public static float TimeGracePeriodEnd { get; private set; }
        const float GracePeriod = 15f;

        #endregion

        #region[Methods]

        public static void Postfix(SubRoot sub)
        {
            if (sub != null && sub.isCyclops) TimeGracePeriodEnd = Time.time + GracePeriod;
        }

        #endregion
    }
}
