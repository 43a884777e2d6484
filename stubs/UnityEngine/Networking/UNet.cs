// Stand-in for Unity's removed UNet high-level API (NetworkManager, NetworkDiscovery, connections and messages) used for LAN pairing.
// Real networking over the loopback address only (127.0.0.1): discovery "broadcasts" are UDP datagrams sent to
// 127.0.0.1:broadcastPort, the server listens on 127.0.0.1:networkPort (TCP) and a client connects only to a loopback
// address (any other fails as unreachable, nothing is sent). Received broadcasts, connects, disconnects and messages are
// delivered from the component's Update on the main thread, as Unity polls its transport there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8); }
        public void Write(string value) { w.Write(value != null); if (value != null) w.Write(value); }
        public void Write(int value) { w.Write(value); }
        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader() : this(new byte[0]) { }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }
        public string ReadString() { return r.ReadBoolean() ? r.ReadString() : null; }
        public int ReadInt32() { return r.ReadInt32(); }
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { var m = new TMsg(); m.Deserialize(this); return m; }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { return reader.ReadMessage<TMsg>(); }
    }

    // One TCP connection; a message goes as [short msgType][int length][payload].
    public class NetworkConnection
    {
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal TcpClient tcp;
        public int connectionId = -1;
        public string address;
        public bool isConnected { get; internal set; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        public virtual bool Send(short msgType, MessageBase msg) {
            if (!isConnected || tcp == null) return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            var payload = writer.ToArray();
            var frame = new byte[6 + payload.Length];
            BitConverter.GetBytes(msgType).CopyTo(frame, 0);
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 2);
            payload.CopyTo(frame, 6);
            try {
                lock (this) tcp.GetStream().Write(frame, 0, frame.Length);
                return true;
            } catch (Exception) { return false; }
        }

        internal void handle(short msgType, byte[] payload) {
            if (handlers.TryGetValue(msgType, out var h))
                h(new NetworkMessage { msgType = msgType, conn = this, reader = new NetworkReader(payload) });
            else Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
        }

        internal void close() {
            isConnected = false;
            try { tcp?.Close(); } catch (Exception) { }
        }

        // Reads frames until the connection ends; each message and the end are queued for the main thread.
        internal void startReading(ConcurrentQueue<Action> events, Action onEnd) {
            new Thread(() => {
                try {
                    var s = tcp.GetStream();
                    var head = new byte[6];
                    while (readFully(s, head)) {
                        var payload = new byte[BitConverter.ToInt32(head, 2)];
                        if (!readFully(s, payload)) break;
                        short type = BitConverter.ToInt16(head, 0);
                        events.Enqueue(() => handle(type, payload));
                    }
                } catch (Exception) { }
                events.Enqueue(onEnd);
            }) { IsBackground = true, Name = "UNet connection " + connectionId }.Start();
        }

        static bool readFully(Stream s, byte[] buffer) {
            int n = 0;
            while (n < buffer.Length) {
                int r = s.Read(buffer, n, buffer.Length - n);
                if (r <= 0) return false;
                n += r;
            }
            return true;
        }
    }

    public class NetworkClient
    {
        public NetworkConnection connection { get; internal set; }
        public bool isConnected { get { return connection != null && connection.isConnected; } }
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { connection?.RegisterHandler(msgType, handler); }
        public bool Send(short msgType, MessageBase msg) { return connection != null && connection.Send(msgType, msg); }
        public void Shutdown() { connection?.close(); connection = null; }
    }

    public class NetworkManager : MonoBehaviour
    {
        TcpListener listener;
        readonly List<NetworkConnection> serverConnections = new List<NetworkConnection>();
        readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();
        int nextConnectionId = 1;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public NetworkClient client;
        public bool isNetworkActive { get; private set; }

        public bool StartServer() {
            try {
                listener = new TcpListener(IPAddress.Loopback, networkPort);
                listener.Start();
            } catch (SocketException e) {
                Debug.LogError("StartServer listen failed on port " + networkPort + ": " + e.Message);
                listener = null;
                return false;
            }
            isNetworkActive = true;
            var l = listener;
            new Thread(() => {
                try {
                    while (true) {
                        var tcp = l.AcceptTcpClient();
                        tcp.NoDelay = true;
                        events.Enqueue(() => serverAccepted(tcp));
                    }
                } catch (Exception) { }
            }) { IsBackground = true, Name = "UNet server " + networkPort }.Start();
            return true;
        }

        void serverAccepted(TcpClient tcp) {
            if (listener == null) { tcp.Close(); return; }
            var conn = new NetworkConnection { tcp = tcp, connectionId = nextConnectionId++, address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString(), isConnected = true };
            serverConnections.Add(conn);
            OnServerConnect(conn);
            conn.startReading(events, () => {
                if (!serverConnections.Remove(conn)) return;
                conn.close();
                OnServerDisconnect(conn);
            });
        }

        public NetworkClient StartClient() {
            var c = client = new NetworkClient();
            var conn = c.connection = new NetworkConnection { address = networkAddress, connectionId = 0 };
            isNetworkActive = true;
            string address = networkAddress;
            int port = networkPort;
            new Thread(() => {
                try {
                    var ip = address == "localhost" ? IPAddress.Loopback : IPAddress.Parse(address);
                    if (!IPAddress.IsLoopback(ip)) throw new SocketException((int)SocketError.HostUnreachable);
                    var tcp = new TcpClient();
                    tcp.Connect(ip, port);
                    tcp.NoDelay = true;
                    conn.tcp = tcp;
                    events.Enqueue(() => {
                        if (client != c) { tcp.Close(); return; }
                        conn.isConnected = true;
                        OnClientConnect(conn);
                        conn.startReading(events, () => clientEnded(c, conn));
                    });
                } catch (Exception e) {
                    Debug.LogError("Client connect to " + address + ":" + port + " failed: " + e.Message);
                    events.Enqueue(() => clientEnded(c, conn));
                }
            }) { IsBackground = true, Name = "UNet client" }.Start();
            return c;
        }

        void clientEnded(NetworkClient c, NetworkConnection conn) {
            if (client != c) return;
            conn.close();
            OnClientDisconnect(conn);
        }

        void Update() {
            for (int n = events.Count; n > 0 && events.TryDequeue(out var e); n--) {
                try { e(); } catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        void OnDestroy() { StopHost(); }

        public void StopServer() {
            if (listener != null) { try { listener.Stop(); } catch (Exception) { } listener = null; }
            foreach (var conn in serverConnections.ToArray()) conn.close();
            serverConnections.Clear();
            isNetworkActive = client != null;
        }

        public void StopClient() {
            client?.Shutdown();
            client = null;
            isNetworkActive = listener != null;
        }

        public void StopHost() { StopServer(); StopClient(); }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        // The outgoing broadcast payload, the broadcast data as UTF-16 bytes (callers may replace it by reflection).
        byte[] m_MsgOutBuffer;
        UdpClient socket;
        Timer sender;
        readonly ConcurrentQueue<KeyValuePair<string, string>> received = new ConcurrentQueue<KeyValuePair<string, string>>();

        public int broadcastPort = 47777;
        public int broadcastKey = 2222;
        public int broadcastVersion = 1;
        public int broadcastSubVersion = 1;
        public int broadcastInterval = 1000;
        public string broadcastData = "HELLO";
        public bool showGUI = true;
        public bool useNetworkManager;
        public bool running { get; private set; }
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }

        public bool Initialize() {
            var chars = (broadcastData ?? "").ToCharArray();
            m_MsgOutBuffer = new byte[chars.Length * 2];
            System.Buffer.BlockCopy(chars, 0, m_MsgOutBuffer, 0, m_MsgOutBuffer.Length);
            return true;
        }

        // Sends [key][version][subversion][payload] to 127.0.0.1:broadcastPort every broadcastInterval ms.
        public bool StartAsServer() {
            if (running) return false;
            try { socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)); } catch (SocketException e) { Debug.LogError(e.Message); return false; }
            running = isServer = true; isClient = false;
            var s = socket;
            var target = new IPEndPoint(IPAddress.Loopback, broadcastPort);
            sender = new Timer(_ => {
                var payload = m_MsgOutBuffer ?? new byte[0];
                var packet = new byte[12 + payload.Length];
                BitConverter.GetBytes(broadcastKey).CopyTo(packet, 0);
                BitConverter.GetBytes(broadcastVersion).CopyTo(packet, 4);
                BitConverter.GetBytes(broadcastSubVersion).CopyTo(packet, 8);
                payload.CopyTo(packet, 12);
                try { s.Send(packet, packet.Length, target); } catch (Exception) { }
            }, null, 0, Math.Max(10, broadcastInterval));
            return true;
        }

        // Listens on 127.0.0.1:broadcastPort for broadcasts with this key, version and subversion.
        public bool StartAsClient() {
            if (running) return false;
            try {
                socket = new UdpClient();
                socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Client.Bind(new IPEndPoint(IPAddress.Loopback, broadcastPort));
            } catch (SocketException e) { Debug.LogError("StartAsClient: " + e.Message); socket = null; return false; }
            running = isClient = true; isServer = false;
            var s = socket;
            int key = broadcastKey, version = broadcastVersion, sub = broadcastSubVersion;
            new Thread(() => {
                try {
                    while (true) {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var packet = s.Receive(ref from);
                        if (packet.Length < 12 || BitConverter.ToInt32(packet, 0) != key || BitConverter.ToInt32(packet, 4) != version
                            || BitConverter.ToInt32(packet, 8) != sub) continue;
                        var chars = new char[(packet.Length - 12) / 2];
                        System.Buffer.BlockCopy(packet, 12, chars, 0, chars.Length * 2);
                        received.Enqueue(new KeyValuePair<string, string>("::ffff:" + from.Address, new string(chars)));
                    }
                } catch (Exception) { }
            }) { IsBackground = true, Name = "UNet discovery " + broadcastPort }.Start();
            return true;
        }

        public void StopBroadcast() {
            sender?.Dispose(); sender = null;
            try { socket?.Close(); } catch (Exception) { }
            socket = null;
            running = isServer = isClient = false;
        }

        void Update() {
            while (isClient && received.TryDequeue(out var b)) {
                try { OnReceivedBroadcast(b.Key, b.Value); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        void OnDestroy() { StopBroadcast(); }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;
        public StringMessage() { }
        public StringMessage(string v) { value = v; }
        public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
    }

    public class IntegerMessage : MessageBase
    {
        public int value;
        public IntegerMessage() { }
        public IntegerMessage(int v) { value = v; }
        public override void Deserialize(NetworkReader reader) { value = reader.ReadInt32(); }
        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
    }
}
