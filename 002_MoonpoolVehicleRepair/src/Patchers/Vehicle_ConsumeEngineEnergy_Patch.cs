/*
 * Rewrites ConsumeEngineEnergy's IL so the first call right after a multiply goes to
 * ConsumeEngineEnergy below. That helper scales the product by both ChargeAmount and Multiplier,
 * so a raised Multiplier makes the engine draw more energy.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using MoonpoolVehicleRepair.option;

namespace MoonpoolVehicleRepair.Patchers;

[HarmonyPatch(typeof(Vehicle))]
[HarmonyPatch("ConsumeEngineEnergy")]
internal class Vehicle_ConsumeEngineEnergy_Patch
{
    /// <summary>
    /// Example: a product of 2 with ChargeAmount 5 and Multiplier 1 gives 10; with Multiplier 2 it
    /// gives 20.
    /// </summary>
    public static float ConsumeEngineEnergy(float a)
    {
        return a * MoonpoolRepairConfig.ChargeAmount.Value * MoonpoolRepairConfig.Multiplier.Value;
    }

    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> il = new List<CodeInstruction>(instructions);

        // Only the first call that follows a mul is replaced, and the IL is unchanged when none
        // matches.
        for (int i = 1; i < instructions.Count(); i++)
        {
            CodeInstruction prevInstruction = il[i - 1];
            CodeInstruction currentInstruction = il[i];

            if (currentInstruction.opcode == OpCodes.Call && prevInstruction.opcode == OpCodes.Mul)
            {
                il[i] = new CodeInstruction(OpCodes.Call, typeof(Vehicle_ConsumeEngineEnergy_Patch).GetMethod("ConsumeEngineEnergy"));
                break;
            }
        }

        return il.AsEnumerable();
    }
}
