/*
 * Describes each config setting once, with its section, key, default and description, as a
 * Definition<T>. Definitions holds five such settings as static fields. The Bind extension passes
 * one definition to ConfigFile.Bind, so each setting's place and default are written in one place
 * only.
 */
using BepInEx.Configuration;

namespace Selvario.Subnautica.ConfigHandler.Configuration
{
    /// <summary>
    /// One setting of the config file: where it lives, its default and the text written above it.
    /// </summary>
    public sealed class Definition<T>
    {
        public Definition(string section, string key, T defaultValue, string description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public T DefaultValue { get; }
        public string Description { get; }
    }

    public enum EntryPointOverrideMode
    {
        /// <summary>The game's own entry point is kept.</summary>
        None,
        Override,
    }

    public enum HideManagerGameObjectOverrideMode
    {
        /// <summary>The game's own choice is kept.</summary>
        None,
        Hide,
        Show,
    }

    public static class Definitions
    {
        public static readonly Definition<bool> Enabled = new("General", "Enabled", true,
            "Whether the config handler applies its settings.");

        public static readonly Definition<bool> IgnoreUnsupportedGameWarning = new("General", "IgnoreUnsupportedGameWarning", false,
            "Skip the warning shown when the running game edition is not supported.");

        public static readonly Definition<bool> IgnoreQModManager = new("General", "IgnoreQModManager", false,
            "Carry on even when QModManager is installed alongside.");

        /// <summary>
        /// Written as Configuration.EntryPointOverrideMode.None because the field has the same name
        /// as the enum, and a bare name would refer to the field here.
        /// </summary>
        public static readonly Definition<EntryPointOverrideMode> EntryPointOverrideMode = new("Overrides", "EntryPointOverrideMode", Configuration.EntryPointOverrideMode.None,
            "How the BepInEx entry point is chosen; None leaves the game's own.");

        public static readonly Definition<HideManagerGameObjectOverrideMode> HideManagerGameObjectOverrideMode = new("Overrides", "HideManagerGameObjectOverrideMode", Configuration.HideManagerGameObjectOverrideMode.None,
            "Whether the BepInEx manager GameObject is hidden; None leaves the game's own choice.");
    }

    public static class ConfigFileExtensions
    {
        /// <summary>Binds one definition under its section and key, with its default and description.</summary>
        public static ConfigEntry<T> Bind<T>(this ConfigFile config, Definition<T> definition) =>
            config.Bind(definition.Section, definition.Key, definition.DefaultValue, definition.Description);
    }
}
