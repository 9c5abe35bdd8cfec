/*
 * Skips the ghost leviathan spawner's UpdateSpawn while the player is within 200 units of
 * SilenceUtil.SilentWatersCenter. A Harmony prefix that returns false skips the original method.
 */
using CallOfTheVoid.CreatureUtil;
using HarmonyLib;
using UnityEngine;

namespace CallOfTheVoid.Patches
{
    [HarmonyPatch(typeof(VoidGhostLeviathansSpawner), nameof(VoidGhostLeviathansSpawner.UpdateSpawn))]
    public static class VoidGhostLeviathanDisablerPatch
    {
        #region[Methods]

        public static bool Prefix()
        {
            const float leashRadius = 200;
            return Vector3.Distance(Player.main.transform.position, SilenceUtil.SilentWatersCenter) > leashRadius;
        }

        #endregion
    }
}
