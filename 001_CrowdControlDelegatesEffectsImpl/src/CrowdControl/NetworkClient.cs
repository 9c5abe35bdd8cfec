/*
 * Carries Crowd Control effect requests between a background connection thread and Unity's main
 * thread. The constructor finds every Effect class by its attribute. Start launches ConnectLoop,
 * which connects and passes the stream to ReadRequests; that method cuts the bytes at each zero
 * and queues the decoded requests. Update drains the queue on the main thread: Run starts each
 * effect, remembers timed ones in m_running and sends a response. Later Update calls stop those
 * effects and send Finished. m_sendLock is held both where ConnectLoop sets or clears m_client and
 * where Send writes to it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ConnectorLib.JSON;
using CrowdControl.Delegates.Effects;
using Newtonsoft.Json;
using UnityEngine;

namespace CrowdControl
{
    /// <summary>
    /// The link to the Crowd Control app over TCP. Requests and responses are JSON, each ended by a
    /// zero byte. A background thread connects, reads requests and tries again a few seconds after
    /// the app is missing or goes away; Update runs the effects on the main thread.
    /// </summary>
    public class NetworkClient
    {
        /// <summary>
        /// Pause between connection attempts: 3000 ms, so a missing app is retried every 3 seconds.
        /// </summary>
        private const int RetryDelayMs = 3000;

        private readonly CrowdControlMod m_mod;
        private readonly string m_host;
        private readonly int m_port;
        /// <summary>
        /// One shared instance per effect class, keyed by each of its codes; if two classes list
        /// the same code, the one scanned later replaces the earlier.
        /// </summary>
        private readonly Dictionary<string, (Effect effect, EffectAttribute info)> m_effects = new();
        /// <summary>
        /// Filled by the reader thread and emptied by Update on the main thread, so it has to be a
        /// concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<EffectRequest> m_requests = new();
        /// <summary>
        /// Used only on the main thread; stopAt is a Time.time value in seconds.
        /// </summary>
        private readonly List<(EffectRequest request, Effect effect, float stopAt)> m_running = new();
        private readonly object m_sendLock = new();
        private TcpClient m_client;
        private Thread m_thread;
        private volatile bool m_stopped;

        public NetworkClient(CrowdControlMod mod, string host, int port)
        {
            m_mod = mod;
            m_host = host;
            m_port = port;
            // Every class carrying EffectAttribute that derives from Effect is created once
            // through a (CrowdControlMod, NetworkClient) constructor; Activator throws if a class
            // has no such constructor.
            foreach (var type in typeof(NetworkClient).Assembly.GetTypes())
            {
                var info = type.GetCustomAttribute<EffectAttribute>();
                if (info == null || !typeof(Effect).IsAssignableFrom(type)) continue;
                var effect = (Effect)Activator.CreateInstance(type, mod, this);
                foreach (var code in info.Codes) m_effects[code] = (effect, info);
            }
        }

        /// <summary>
        /// False before the first connection and after a connection is dropped, because ConnectLoop
        /// sets m_client back to null.
        /// </summary>
        public bool Connected => m_client?.Connected ?? false;

        public void Start()
        {
            m_thread = new Thread(ConnectLoop) { IsBackground = true, Name = "Crowd Control" };
            m_thread.Start();
        }

        public void Stop()
        {
            // The flag is set before the socket is closed, so once the blocked read fails
            // ConnectLoop neither logs nor retries.
            m_stopped = true;
            m_client?.Close();
        }

        /// <summary>Runs the requests that have arrived, and stops timed effects whose time is up.</summary>
        public void Update()
        {
            while (m_requests.TryDequeue(out var request)) Run(request);
            // ToList takes a copy, so the loop can remove entries from m_running; a successful
            // Stop is reported as Finished, while a failed Stop's response is sent as it is.
            foreach (var running in m_running.Where(r => r.stopAt <= Time.time).ToList())
            {
                m_running.Remove(running);
                var stopped = running.effect.Stop(running.request);
                Send(stopped.status == EffectStatus.Success ? EffectResponse.Finished(running.request.ID) : stopped);
            }
        }

        private void Run(EffectRequest request)
        {
            // A missing code and a code with no registered effect both get a Failure response.
            if (request.code == null || !m_effects.TryGetValue(request.code, out var entry))
            {
                m_mod.Logger.LogWarning($"Unknown effect code: {request.code}");
                Send(EffectResponse.Failure(request.ID, $"Unknown effect: {request.code}"));
                return;
            }
            EffectResponse response;
            try
            {
                response = entry.effect.Start(request);
            }
            catch (Exception e)
            {
                // An effect that throws is logged and reported as a plain failure; the request is
                // not retried.
                m_mod.Logger.LogError($"Crowd Control Error: {e}");
                response = EffectResponse.Failure(request.ID);
            }
            // The request's own duration, in ms, takes precedence: 15000 gives 15 s. A duration of
            // 0 falls back to the attribute's DurationSeconds, and if both are 0 the effect is not
            // timed.
            float seconds = request.duration > 0 ? request.duration / 1000f : entry.info.DurationSeconds;
            if (response.status == EffectStatus.Success && seconds > 0f)
            {
                // The same duration is sent back in ms, e.g. 15 s gives 15000, and the stop time
                // is saved in Time.time seconds.
                response.timeRemaining = (long)(seconds * 1000f);
                m_running.Add((request, entry.effect, Time.time + seconds));
            }
            Send(response);
        }

        private void Send(EffectResponse response)
        {
            // The trailing zero byte ends the message, matching the framing that ReadRequests
            // expects.
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response) + "\0");
            lock (m_sendLock)
            {
                try
                {
                    // With no connection, m_client is null and the response is dropped.
                    m_client?.GetStream().Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    m_mod.Logger.LogWarning($"Could not send the response to Crowd Control: {e.Message}");
                }
            }
        }

        private void ConnectLoop()
        {
            while (!m_stopped)
            {
                try
                {
                    var client = new TcpClient();
                    client.Connect(m_host, m_port);
                    // Assigned under the lock so Send never sees a client halfway through being
                    // swapped.
                    lock (m_sendLock) m_client = client;
                    m_mod.Logger.LogInfo($"Connected to Crowd Control at {m_host}:{m_port}.");
                    // Returns when the app closes the stream or when Stop is requested.
                    ReadRequests(client.GetStream());
                    m_mod.Logger.LogWarning("Crowd Control closed the connection.");
                }
                catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException)
                {
                    if (!m_stopped) m_mod.Logger.LogWarning($"Crowd Control is not reachable at {m_host}:{m_port} ({e.Message}).");
                }
                // Runs after a normal close and after a caught exception alike, so the next
                // attempt begins with no client.
                lock (m_sendLock)
                {
                    m_client?.Close();
                    m_client = null;
                }
                // When stopping, the wait is skipped and the loop ends at its while check.
                if (!m_stopped) Thread.Sleep(RetryDelayMs);
            }
        }

        private void ReadRequests(NetworkStream stream)
        {
            var buffer = new MemoryStream();
            int b;
            // Reads one byte at a time; ReadByte returns -1 at the end of the stream.
            while (!m_stopped && (b = stream.ReadByte()) >= 0)
            {
                if (b != 0)
                {
                    buffer.WriteByte((byte)b);
                    continue;
                }
                // The bytes gathered before the zero make one message; the buffer is then emptied
                // for the next one.
                var json = Encoding.UTF8.GetString(buffer.ToArray());
                buffer.SetLength(0);
                try
                {
                    m_requests.Enqueue(JsonConvert.DeserializeObject<EffectRequest>(json));
                }
                catch (JsonException e)
                {
                    // Bad JSON is logged and skipped, and the connection stays open.
                    m_mod.Logger.LogWarning($"Could not read a Crowd Control request: {e.Message}");
                }
            }
        }
    }
}
