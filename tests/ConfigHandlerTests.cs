/*
 * Loads the config handler plug-in in throwaway game sessions to check three things. Its config
 * file gets every setting with defaults and comments, an edited value survives a reload, and the
 * plug-in and its file appear only under the process names it accepts.
 */
using System.IO;
using Selvario.Subnautica.ConfigHandler;
using Xunit;

namespace Tests
{
    public class ConfigHandlerTests
    {
        private const string Guid = "Selvario.Subnautica.ConfigHandler";

        [Fact]
        public void LoadingWritesEverySettingAndKeepsAChangedValue()
        {
            using var game = new GameSession("Subnautica");
            Assert.NotNull(game.Load<Plugin>());
            Assert.Contains("Loading [Subnautica Config Handler 2.0.0]", game.Log);
            var text = game.ConfigText(Guid);
            foreach (var line in new[] { "Enabled = true", "IgnoreUnsupportedGameWarning = false", "IgnoreQModManager = false",
                         "EntryPointOverrideMode = None", "HideManagerGameObjectOverrideMode = None", "# Default value: true" })
                Assert.Contains(line, text);

            var path = Path.Combine(game.GameFolder, "BepInEx", "config", Guid + ".cfg");
            // Changing one value in the file, then resetting the engine and loading again, shows
            // that the reload keeps the edit instead of writing the default back, while still
            // writing the description comment.
            File.WriteAllText(path, text.Replace("Enabled = true", "Enabled = false"));
            UnityEngine.Engine.Reset();
            game.Load<Plugin>();
            Assert.Contains("Enabled = false", game.ConfigText(Guid));
            Assert.Contains("## Whether the config handler applies its settings.", game.ConfigText(Guid));
        }

        [Theory]
        [InlineData("SubnauticaZero", true)]
        [InlineData("Subnautica Below Zero", true)]
        [InlineData("SomeOtherGame", false)]
        public void LoadsOnlyUnderTheGamesProcessNames(string process, bool loads)
        {
            using var game = new GameSession(process);
            Assert.Equal(loads, game.Load<Plugin>() != null);
            Assert.Equal(loads, game.ConfigExists(Guid));
        }
    }
}
