/*
 * Builds one park test environment. The GameSession field is created before the constructor body
 * runs, so the engine reset and the fresh game folder come first. The constructor then creates the
 * app and chat servers with port 0, builds the park world, writes the plug-in's config with the
 * ports the servers report, loads the plug-in and waits up to five seconds for it to connect.
 * Request and Await turn an effect code into its response by running frames, and Dispose tears
 * everything down in reverse order.
 */
using System;
using System.IO;
using System.Linq;
using ConnectorLib.JSON;
using CrowdControl;
using CrowdControlAppStandIn;
using TwitchChatStandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>A new park with the Crowd Control plug-in loaded and connected to the app stand-in.</summary>
    public sealed class ParkSession : IDisposable
    {
        private readonly GameSession m_game = new("Park");

        public ParkSession()
        {
            App = new CrowdControlApp(0) { Print = null };
            Chat = new ChatServer(0) { Print = null };
            ParkWorld.Create();
            var config = Path.Combine(m_game.GameFolder, "BepInEx", "config");
            Directory.CreateDirectory(config);
            // The file is written before Load so the plug-in starts with the ports the servers
            // actually got.
            File.WriteAllText(Path.Combine(config, CrowdControlMod.PluginGuid + ".cfg"), $"[Connection]\nPort = {App.Port}\n[TwitchChat]\nHost = 127.0.0.1\nPort = {Chat.Port}\n");
            Mod = m_game.Load<CrowdControlMod>();
            if (!App.WaitForGame(TimeSpan.FromSeconds(5))) throw new InvalidOperationException("The plug-in did not connect.");
        }

        public CrowdControlApp App { get; private set; }
        public ChatServer Chat { get; }
        public CrowdControlMod Mod { get; }
        public GameManager Park => GameManager.dhp();
        public PlayerCharacter Player => PlayerCharacter.dxm();
        public string Log => m_game.Log;

        /// <summary>Sends a request from the viewer and runs frames until its first response.</summary>
        public EffectResponse Request(string code, string viewer = "Alice", string channel = null) => Await(App.Send(code, viewer, channel));

        public EffectResponse Await(string id)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (DateTime.UtcNow < end)
            {
                Engine.Frame();
                // Each frame waits up to 10 ms for a response; responses to other request ids are
                // taken and dropped.
                if (App.Responses.TryTake(out var response, 10))
                {
                    if (response.id == id) return response;
                }
            }
            throw new TimeoutException($"No response to request {id}.");
        }

        /// <summary>Runs frames until the condition holds, for at most five seconds.</summary>
        public bool RunUntil(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < end)
            {
                Engine.Frame();
                // Each pass also sleeps 5 ms, so the five-second wait spans wall time and not only
                // frames.
                System.Threading.Thread.Sleep(5);
            }
            // The condition is checked once more after the deadline, so a condition that turns
            // true on the last frame still counts.
            return condition();
        }

        public static void Succeeds(EffectResponse response) => Assert.Equal(EffectStatus.Success, response.status);

        public static void Fails(EffectResponse response, string message = null)
        {
            Assert.Equal(EffectStatus.Failure, response.status);
            // The message is compared only when one is given.
            if (message != null) Assert.Equal(message, response.message);
        }

        public string[] Notifications => UnityEngine.Object.FindObjectsOfType<NotificationUI>().Select(n => n.Message).ToArray();

        /// <summary>Closes the app, as a streamer closing it would, and opens it again on the same port.</summary>
        public void RestartApp(Action whileClosed)
        {
            // The port is kept so the new app listens where the plug-in's config points.
            var port = App.Port;
            App.Dispose();
            whileClosed();
            App = new CrowdControlApp(port) { Print = null };
        }

        public void Dispose()
        {
            // The plug-in's object goes first, then the servers it talks to, and last the
            // GameSession, which resets the engine and deletes the folder.
            UnityEngine.Object.DestroyImmediate(Mod.gameObject);
            App.Dispose();
            Chat.Dispose();
            m_game.Dispose();
        }
    }
}
