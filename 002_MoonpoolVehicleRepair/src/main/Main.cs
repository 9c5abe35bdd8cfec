/*
 * Plugin entry point. Awake keeps a single instance, binds the config entries and registers the
 * options panel. Start then applies every Harmony patch in this assembly.
 */
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Nautilus.Handlers;
using MoonpoolVehicleRepair.option;

namespace MoonpoolVehicleRepair.main;

[BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
public class Main : BaseUnityPlugin

{
    public const string PLUGIN_GUID = "SN.MoonpoolVehicleRepair";
    public const string PLUGIN_NAME = "SNMoonpoolVehicleRepair";
    public const string PLUGIN_VERSION = "1.1.7";

    public static Main Instance { get; private set; }
    
    public void Awake()
    {
        // A second instance destroys its own game object and stops before binding config or
        // registering options again.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }
        
        // Bind config values
        MoonpoolRepairConfig.SetupConfig(Config);
        // This must follow SetupConfig, because the panel's constructor reads the bound entries
        // and logs an error for any that are still null.
        OptionsPanelHandler.RegisterModOptions(new MoonpoolRepairConfig.MoonPoolRepairOptions());
    }

    public void Start()
    {
        // PatchAll
        var harmony = new Harmony("com.modmaker.moonpoolvehiclerepair");
        // This picks up each HarmonyPatch-attributed class in this assembly.
        harmony.PatchAll(Assembly.GetExecutingAssembly());
        Debug.Log("[MoonpoolVehicleRepair] Successfully patched.");
    }
}
