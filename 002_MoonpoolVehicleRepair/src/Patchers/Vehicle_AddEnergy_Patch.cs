/*
 * Rewrites AddEnergy's IL so the first call that directly follows a multiply goes to AddEnergy
 * below, which scales that product by ChargeAmount. Only that one call is swapped; the rest of the
 * method is left as it was.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using MoonpoolVehicleRepair.option;

namespace MoonpoolVehicleRepair.Patchers;

[HarmonyPatch(typeof(Vehicle))]
[HarmonyPatch("AddEnergy")]
internal class Vehicle_AddEnergy_Patch
{
    /// <summary>
    /// Its float-in, float-out signature must fit the call it replaces, or the IL breaks. Example:
    /// a product of 2 with ChargeAmount 5 returns 10.
    /// </summary>
    public static float AddEnergy(float a)
    {
        return a * MoonpoolRepairConfig.ChargeAmount.Value;
    }

    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> il = new List<CodeInstruction>(instructions);

        // Starting at 1 keeps i - 1 in range. If no call follows a mul, the list comes back
        // unchanged.
        for (int i = 1; i < instructions.Count(); i++)
        {
            CodeInstruction prevInstruction = il[i - 1];
            CodeInstruction currentInstruction = il[i];

            if (currentInstruction.opcode == OpCodes.Call && prevInstruction.opcode == OpCodes.Mul)
            {
                il[i] = new CodeInstruction(OpCodes.Call, typeof(Vehicle_AddEnergy_Patch).GetMethod("AddEnergy"));
                break;
            }
        }

        return il.AsEnumerable();
    }
}
