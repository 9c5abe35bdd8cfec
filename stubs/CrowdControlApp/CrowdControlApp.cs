// Stand-in for the Crowd Control app: it listens for the game's connection, sends effect requests
// from viewers as JSON ended by a zero byte, and prints each response as it arrives.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ConnectorLib.JSON;
using Newtonsoft.Json;

namespace CrowdControlAppStandIn
{
    public sealed class CrowdControlApp : IDisposable
    {
        private readonly TcpListener m_listener;
        private readonly object m_lock = new();
        private TcpClient m_client;
        private int m_nextId;
        private volatile bool m_stopped;

        public CrowdControlApp(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>The port it listens on (the one asked for, or a free one for 0).</summary>
        public int Port { get; }

        /// <summary>Responses in the order they arrived.</summary>
        public BlockingCollection<EffectResponse> Responses { get; } = new();

        /// <summary>Where each printed line goes; the console by default.</summary>
        public Action<string> Print { get; set; } = Console.WriteLine;

        public bool Connected
        {
            get { lock (m_lock) return m_client != null && m_client.Connected; }
        }

        public bool WaitForGame(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!Connected && DateTime.UtcNow < end) Thread.Sleep(20);
            return Connected;
        }

        /// <summary>Sends one request for the effect code from the viewer and returns its id.</summary>
        public string Send(string code, string viewer, string targetChannel = null, long durationMs = 0)
        {
            var request = new EffectRequest
            {
                ID = Interlocked.Increment(ref m_nextId).ToString(),
                code = code,
                viewers = new[] { new Target { name = viewer } },
                targets = targetChannel == null ? Array.Empty<Target>() : new[] { new Target { name = targetChannel, service = "twitch" } },
                duration = durationMs,
            };
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request) + "\0");
            lock (m_lock)
            {
                if (m_client == null) throw new InvalidOperationException("The game is not connected.");
                m_client.GetStream().Write(bytes, 0, bytes.Length);
            }
            Print?.Invoke($"sent {request.ID} {code} from {viewer}");
            return request.ID;
        }

        /// <summary>Drops the game's connection, as when the app is closed.</summary>
        public void Disconnect()
        {
            lock (m_lock)
            {
                m_client?.Close();
                m_client = null;
            }
        }

        private void AcceptLoop()
        {
            while (!m_stopped)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                lock (m_lock)
                {
                    m_client?.Close();
                    m_client = client;
                }
                Print?.Invoke("game connected");
                new Thread(() => ReadLoop(client)) { IsBackground = true }.Start();
            }
        }

        private void ReadLoop(TcpClient client)
        {
            var buffer = new MemoryStream();
            try
            {
                var stream = client.GetStream();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b != 0)
                    {
                        buffer.WriteByte((byte)b);
                        continue;
                    }
                    var json = Encoding.UTF8.GetString(buffer.ToArray());
                    buffer.SetLength(0);
                    var response = JsonConvert.DeserializeObject<EffectResponse>(json);
                    Print?.Invoke($"response {response.id} {response.status}{(response.message == null ? "" : ": " + response.message)}");
                    Responses.Add(response);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            m_stopped = true;
            m_listener.Stop();
            Disconnect();
        }
    }
}
