/*
 * Forces Player.CanEject to return false while the mounted vehicle carries a VehicleLock
 * component, so the player cannot leave that vehicle. Otherwise the original result is left
 * unchanged.
 */
using CallOfTheVoid.Mono.Creatures.Silence;
using HarmonyLib;

namespace CallOfTheVoid.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.CanEject))]
    public static class LockPlayerInVehiclePatch
    {
        #region[Methods]

        public static void Postfix(ref bool __result)
        {
            if (Player.main.currentMountedVehicle != null &&
                Player.main.currentMountedVehicle.gameObject.GetComponent<VehicleLock>() != null)
            {
                __result = false;
            }
        }

        #endregion
    }
}
