/*
 * Holds the three float settings used by the patches and builds the in-game options panel for
 * them. SetupConfig must run before the panel is built or before any patched method reads an
 * entry, since the entries stay null until then. RepairAmount feeds the docking-bay heal.
 * ChargeAmount feeds both energy helpers, and Multiplier only the engine-consumption one.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Nautilus.Handlers;
using Nautilus.Options;
using UnityEngine;

namespace MoonpoolVehicleRepair.option;

public class MoonpoolRepairConfig
{
    public static ConfigEntry<float> RepairAmount;
    public static ConfigEntry<float> ChargeAmount;
    public static ConfigEntry<float> Multiplier;

    public static void SetupConfig(ConfigFile config)
    {
        // Each entry lives in the "General" section and is limited to 0 to 100. The defaults are 5
        // for RepairAmount, 5 for ChargeAmount and 1 for Multiplier.
        RepairAmount = config.Bind(
            "General",
            "RepairAmount",
            5f,
            new ConfigDescription(
                "Change this to change the amount it repairs.",
                new AcceptableValueRange<float>(0f, 100f)
            ));

        ChargeAmount = config.Bind(
            "General",
            "ChargeAmount",
            5f,
            new ConfigDescription(
                "Change this amount to up the charge amount.",
                new AcceptableValueRange<float>(0f, 100f)
            ));

        // With the default of 1, engine consumption is scaled by ChargeAmount alone.
        Multiplier = config.Bind(
            "General",
            "Multiplier",
            1f,
            new ConfigDescription(
                "Amount multiplied to the energy charge amount to pull more power for faster speed.",
                new AcceptableValueRange<float>(0f, 100f)
            ));
    }

    /// <summary>
    /// Adds one slider per bound entry, running from 1 to 100 in steps of 1 and shown with two
    /// decimals. An entry that is still null is skipped and only logged.
    /// </summary>
    public class MoonPoolRepairOptions : ModOptions
    {
        public MoonPoolRepairOptions() : base("Moonpool Repair Options")
        {
            // Manually add each config option to the UI panel
            if (MoonpoolRepairConfig.RepairAmount != null)
                AddItem(MoonpoolRepairConfig.RepairAmount.ToModSliderOption(1f, 100f, 1f, "{0:F2}"));
            else Debug.LogError("RepairAmount config entry is null");

            if (MoonpoolRepairConfig.ChargeAmount != null)
                AddItem(MoonpoolRepairConfig.ChargeAmount.ToModSliderOption(1f, 100f, 1f, "{0:F2}"));
            else Debug.LogError("ChargeAmount config entry is null");

            if (MoonpoolRepairConfig.Multiplier != null)
                AddItem(MoonpoolRepairConfig.Multiplier.ToModSliderOption(1f, 100f, 1f, "{0:F2}"));
            else Debug.LogError("Multiplier config entry is null");
        }
    }
}
