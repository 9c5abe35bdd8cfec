/*
 * Declares a BepInEx plugin limited to the listed game processes, which binds five configuration
 * definitions to its config file when created.
 */
using BepInEx;
using BepInEx.Configuration;
using Selvario.Subnautica.ConfigHandler.Configuration;

namespace Selvario.Subnautica.ConfigHandler
{
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    [BepInProcess("Subnautica")]
    [BepInProcess("SubnauticaZero")]
    [BepInProcess("Subnautica Below Zero")]
    public class Plugin : BaseUnityPlugin
    {
        // Awake is called when your plugin is created. Use this to set up your mod.
        void Awake()
        {
            // Each definition is bound once to this plugin's Config, in this order.
            Config.Bind(Configuration.Definitions.Enabled);
            Config.Bind(Configuration.Definitions.IgnoreUnsupportedGameWarning);
            Config.Bind(Configuration.Definitions.IgnoreQModManager);
            Config.Bind(Configuration.Definitions.EntryPointOverrideMode);
            Config.Bind(Configuration.Definitions.HideManagerGameObjectOverrideMode);
        }
    }
}
