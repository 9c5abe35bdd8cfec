/*
 * Shows Twitch chat lines on the nameplates of registered visitors. ConnectToChannel either starts
 * a Listen thread or, if a connection is already open, switches channels with PART and JOIN.
 * Listen connects, logs in, joins m_channel, answers PINGs and queues the sender and text of each
 * PRIVMSG. Update, on the main thread, looks up each queued sender among the registered visitors
 * and writes the text under the visitor's name. m_lock covers m_client, m_writer, m_channel and
 * every Write.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using CayplayAI;

namespace CrowdControl
{
    /// <summary>
    /// Reads a channel's Twitch chat over an anonymous, read-only IRC connection and shows each chat
    /// line from a registered viewer on the nameplate of that viewer's visitor, under the name.
    /// </summary>
    public class TwitchChatIntegration
    {
        private readonly string m_host;
        private readonly int m_port;
        /// <summary>
        /// Keys are compared without regard to case, so chat names match whatever casing was
        /// registered; the stored name keeps the registered spelling for display.
        /// </summary>
        private readonly Dictionary<string, (string name, AIBrain brain)> m_visitors = new(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentQueue<(string user, string message)> m_lines = new();
        private readonly object m_lock = new();
        private TcpClient m_client;
        private StreamWriter m_writer;
        private string m_channel;

        private TwitchChatIntegration(string host, int port)
        {
            m_host = host;
            m_port = port;
        }

        public static TwitchChatIntegration Instance { get; private set; }

        /// <summary>
        /// Replaces any earlier instance without stopping it.
        /// </summary>
        internal static void Create(string host, int port) => Instance = new TwitchChatIntegration(host, port);

        /// <summary>Joins the channel's chat; the same channel again keeps the one connection.</summary>
        public void ConnectToChannel(string channel)
        {
            // Lowercased, so "MyChannel" and "mychannel" count as the same channel.
            channel = channel.ToLowerInvariant();
            TcpClient client;
            lock (m_lock)
            {
                // If a connection exists but login hasn't finished (m_writer is null), only
                // m_channel is changed, and Listen then joins the new channel when it logs in.
                if (m_client != null)
                {
                    if (channel == m_channel) return;
                    if (m_writer != null)
                    {
                        Write($"PART #{m_channel}");
                        Write($"JOIN #{channel}");
                    }
                    m_channel = channel;
                    return;
                }
                m_channel = channel;
                // Set under the lock before the thread starts, so a second call made before the
                // connection opens takes the branch above.
                m_client = client = new TcpClient();
            }
            new Thread(() => Listen(client)) { IsBackground = true, Name = "Twitch chat" }.Start();
        }

        public void RegisterVisitor(string name, AIBrain brain)
        {
            // Registering the same name again, in any casing, replaces the earlier visitor.
            m_visitors[name] = (name, brain);
        }

        /// <summary>Shows the chat lines that have arrived on their viewers' visitors; called on the main thread.</summary>
        public void Update()
        {
            while (m_lines.TryDequeue(out var line))
            {
                // Lines from viewers with no registered visitor are dropped.
                if (!m_visitors.TryGetValue(line.user, out var visitor)) continue;
                // Unity's destroyed-object check: once a visitor's brain is gone, its entry is
                // removed.
                if (!visitor.brain)
                {
                    m_visitors.Remove(line.user);
                    continue;
                }
                // For example, name "viewer1" and message "hi" give the nameplate text
                // "viewer1\nhi".
                visitor.brain.Nameplate.text = $"{visitor.name}\n{line.message}";
            }
        }

        /// <summary>
        /// Closing the client makes Listen's blocked read fail, and Listen then runs its cleanup.
        /// </summary>
        public void Stop()
        {
            lock (m_lock)
            {
                m_client?.Close();
                m_client = null;
            }
        }

        /// <summary>
        /// Callers must hold m_lock, and m_writer must already be set.
        /// </summary>
        private void Write(string line)
        {
            m_writer.Write(line + "\r\n");
            m_writer.Flush();
        }

        private void Listen(TcpClient client)
        {
            try
            {
                client.Connect(m_host, m_port);
                var reader = new StreamReader(client.GetStream());
                // The writer is created and login is sent under the lock, so ConnectToChannel
                // can't switch channels in between.
                lock (m_lock)
                {
                    m_writer = new StreamWriter(client.GetStream());
                    // Anonymous, read-only login: no password and a justinfan nick.
                    Write($"NICK justinfan{new Random().Next(10000, 99999)}");
                    Write($"JOIN #{m_channel}");
                }
                CrowdControlMod.Instance.Logger.LogInfo($"Joined Twitch chat #{m_channel}.");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("PING"))
                    {
                        // Echoes whatever follows "PING": "PING :tmi.twitch.tv" is answered with
                        // "PONG :tmi.twitch.tv".
                        lock (m_lock) Write("PONG" + line.Substring(4));
                        continue;
                    }
                    // :user!user@user.tmi.twitch.tv PRIVMSG #channel :message
                    var parts = line.Split(' ', 4);
                    // Splitting into at most four parts keeps the spaces inside the message; the
                    // fourth part still starts with ':'.
                    if (parts.Length == 4 && parts[1] == "PRIVMSG" && parts[0].StartsWith(":"))
                    {
                        // ":viewer1!viewer1@host" becomes "viewer1".
                        var user = parts[0].Substring(1).Split('!')[0];
                        m_lines.Enqueue((user, parts[3].TrimStart(':')));
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException)
            {
                CrowdControlMod.Instance.Logger.LogWarning($"Twitch chat connection lost: {e.Message}");
            }
            // Fields are cleared only if this is still the current client, so a client created
            // after Stop isn't wiped out by the old thread.
            lock (m_lock)
            {
                client.Close();
                if (m_client == client)
                {
                    m_client = null;
                    m_writer = null;
                }
            }
        }
    }
}
