// Stand-in for Twitch chat's IRC server: it takes a client's anonymous login and JOINs, and sends
// each line it is given as a chat message from a user of a channel to the clients in that channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TwitchChatStandIn
{
    public sealed class ChatServer : IDisposable
    {
        private sealed class Session
        {
            public TcpClient Client;
            public StreamWriter Writer;
            public string Nick;
            public readonly HashSet<string> Channels = new();
        }

        private readonly TcpListener m_listener;
        private readonly List<Session> m_sessions = new();

        public ChatServer(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>How many clients have connected so far.</summary>
        public int Connections { get; private set; }

        public Action<string> Print { get; set; } = Console.WriteLine;

        /// <summary>True once a client has joined the channel.</summary>
        public bool HasJoined(string channel)
        {
            lock (m_sessions) return m_sessions.Any(s => s.Channels.Contains(channel.ToLowerInvariant()));
        }

        /// <summary>Sends a chat message from the user to every client in the channel.</summary>
        public void Say(string channel, string user, string message)
        {
            channel = channel.ToLowerInvariant();
            lock (m_sessions)
            {
                foreach (var s in m_sessions.Where(s => s.Channels.Contains(channel)))
                    Send(s, $":{user}!{user}@{user}.tmi.twitch.tv PRIVMSG #{channel} :{message}");
            }
        }

        private static void Send(Session s, string line)
        {
            try
            {
                s.Writer.Write(line + "\r\n");
                s.Writer.Flush();
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                var session = new Session { Client = client, Writer = new StreamWriter(client.GetStream()) };
                lock (m_sessions)
                {
                    m_sessions.Add(session);
                    Connections++;
                }
                new Thread(() => ReadLoop(session)) { IsBackground = true }.Start();
            }
        }

        private void ReadLoop(Session s)
        {
            try
            {
                var reader = new StreamReader(s.Client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(' ', 2);
                    var arg = parts.Length > 1 ? parts[1].Trim() : "";
                    lock (m_sessions)
                    {
                        // Commands other than these four, such as PASS, CAP or PRIVMSG, get no
                        // reply here, unlike Twitch, which acknowledges a CAP REQ and answers
                        // unknown commands with 421.
                        switch (parts[0].ToUpperInvariant())
                        {
                            case "NICK":
                                s.Nick = arg;
                                // Only the 001 line follows NICK here, where Twitch also sends 002
                                // to 004 and the message of the day; the nick is not checked.
                                Send(s, $":tmi.twitch.tv 001 {arg} :Welcome, GLHF!");
                                break;
                            case "JOIN":
                                s.Channels.Add(arg.TrimStart('#').ToLowerInvariant());
                                // Twitch follows the JOIN echo with the names list (353 and 366);
                                // this stub sends only the echo.
                                Send(s, $":{s.Nick}!{s.Nick}@{s.Nick}.tmi.twitch.tv JOIN {arg}");
                                Print?.Invoke($"{s.Nick} joined {arg}");
                                break;
                            case "PART":
                                s.Channels.Remove(arg.TrimStart('#').ToLowerInvariant());
                                break;
                            case "PING":
                                Send(s, "PONG " + arg);
                                break;
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (m_sessions) m_sessions.Remove(s);
        }

        public void Dispose()
        {
            m_listener.Stop();
            lock (m_sessions)
            {
                foreach (var s in m_sessions) s.Client.Close();
                m_sessions.Clear();
            }
        }
    }
}
