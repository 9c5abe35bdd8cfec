/*
 * Reads the connection settings, sets up the Twitch chat reader and the Crowd Control client in
 * Awake, and then drives both from Unity's frame loop. Update lets each of them do its main-thread
 * work once per frame, and OnDestroy stops both. Awake's order matters: the static Instance and
 * the chat singleton must exist before anything uses them.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace CrowdControl
{
    /// <summary>
    /// The plug-in: it connects to the Crowd Control app and runs each request's effect on the main
    /// thread, in Update.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class CrowdControlMod : BaseUnityPlugin
    {
        public const string PluginGuid = "crowdcontrol.park";
        public const string PluginName = "Crowd Control";
        public const string PluginVersion = "1.0.0";

        public static CrowdControlMod Instance { get; private set; }

        /// <summary>
        /// Makes the base class's protected logger public, so NetworkClient and
        /// TwitchChatIntegration can log through the plug-in.
        /// </summary>
        public new ManualLogSource Logger => base.Logger;

        public NetworkClient Client { get; private set; }

        private void Awake()
        {
            // Set first because TwitchChatIntegration's listener thread logs through
            // CrowdControlMod.Instance.
            Instance = this;
            var host = Config.Bind("Connection", "Host", "127.0.0.1", "Address of the Crowd Control app.");
            var port = Config.Bind("Connection", "Port", 51337, "Port of the Crowd Control app.");
            var chatHost = Config.Bind("TwitchChat", "Host", "irc.chat.twitch.tv", "Address of the Twitch chat server.");
            var chatPort = Config.Bind("TwitchChat", "Port", 6667, "Port of the Twitch chat server.");
            // Must run before the first Update, which reads TwitchChatIntegration.Instance without
            // a null check.
            TwitchChatIntegration.Create(chatHost.Value, chatPort.Value);
            Client = new NetworkClient(this, host.Value, port.Value);
            Client.Start();
            Logger.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }

        private void Update()
        {
            Client.Update();
            TwitchChatIntegration.Instance.Update();
        }

        private void OnDestroy()
        {
            Client.Stop();
            TwitchChatIntegration.Instance.Stop();
        }
    }
}
