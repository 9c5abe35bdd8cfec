/*
 * Holds the identifier, display name and version that Plugin.cs passes to its BepInEx plugin
 * attribute.
 */
namespace Selvario.Subnautica.ConfigHandler
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "Selvario.Subnautica.ConfigHandler";
        public const string PLUGIN_NAME = "Subnautica Config Handler";
        public const string PLUGIN_VERSION = "2.0.0";
    }
}
