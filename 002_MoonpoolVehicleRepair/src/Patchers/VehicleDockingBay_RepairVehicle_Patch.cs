/*
 * Replaces the docking bay's repair step with a prefix that heals a docked, damaged vehicle by the
 * configured repair amount when the base has the repair upgrade.
 */
using HarmonyLib;
using MoonpoolVehicleRepair.option;
using UnityEngine;

namespace MoonpoolVehicleRepair.Patchers;

[HarmonyPatch(typeof(VehicleDockingBay))]
[HarmonyPatch("RepairVehicle")]
public class VehicleDockingBay_RepairVehicle_Patch
{
    private static bool Prefix(VehicleDockingBay __instance)
    {
        if (__instance.GetDockedVehicle() == null || 
            __instance.GetDockedVehicle().liveMixin.IsFullHealth() || 
            !__instance.subRoot.vehicleRepairUpgrade)
        {
            // No vehicle, full health or no upgrade means nothing to heal, and the game's method
            // is still skipped.
            return false;
        }

        // Add configurable repair amount
        __instance.GetDockedVehicle().liveMixin.AddHealth(MoonpoolRepairConfig.RepairAmount.Value);
        
        return false;  // Skip original method
    }
}
