/*
 * After a docking bay starts inside a base, turns on the repair upgrade and reschedules
 * RepairVehicle to run at once and then every five seconds.
 */
using HarmonyLib;
using Nautilus.Handlers;
using UnityEngine;

namespace MoonpoolVehicleRepair.Patchers;

[HarmonyPatch(typeof(VehicleDockingBay))]
[HarmonyPatch("Start")]
public class VehicleDockingBay_Start_Patch
{
    private static void Postfix(VehicleDockingBay __instance)
    {
        if (__instance.subRoot is BaseRoot)
        {
            __instance.subRoot.vehicleRepairUpgrade = true;

            // Cancel the original repair, reset, and go faster
            __instance.CancelInvoke("RepairVehicle");
            __instance.InvokeRepeating("RepairVehicle", 0f, 5f);
        }
    }
}
