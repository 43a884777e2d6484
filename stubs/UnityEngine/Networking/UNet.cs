// Stand-in for Unity's removed UNet high-level API (NetworkManager, NetworkDiscovery, connections and messages) used for LAN pairing.
// No network: servers and discovery only change state; nothing is ever discovered or connected, so no callback fires.
using System.Collections.Generic;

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
        internal readonly List<object> values = new List<object>();
        public void Write(string value) { values.Add(value); }
        public void Write(int value) { values.Add(value); }
    }

    public class NetworkReader
    {
        readonly Queue<object> values;
        public NetworkReader() { values = new Queue<object>(); }
        public NetworkReader(NetworkWriter writer) { values = new Queue<object>(writer.values); }
        public string ReadString() { return values.Count > 0 ? values.Dequeue() as string : null; }
        public int ReadInt32() { return values.Count > 0 ? (int)values.Dequeue() : 0; }
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { var m = new TMsg(); m.Deserialize(this); return m; }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { return reader.ReadMessage<TMsg>(); }
    }

    public class NetworkConnection
    {
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public int connectionId = -1;
        public string address;
        public bool isConnected { get; internal set; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }
        public virtual bool Send(short msgType, MessageBase msg) { return isConnected; }
    }

    public class NetworkClient
    {
        public NetworkConnection connection { get; internal set; }
        public bool isConnected { get { return connection != null && connection.isConnected; } }
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { connection?.RegisterHandler(msgType, handler); }
        public bool Send(short msgType, MessageBase msg) { return connection != null && connection.Send(msgType, msg); }
        public void Shutdown() { connection = null; }
    }

    public class NetworkManager : MonoBehaviour
    {
        bool serverActive;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public NetworkClient client;
        public bool isNetworkActive { get; private set; }

        public bool StartServer() { serverActive = isNetworkActive = true; return true; }

        public NetworkClient StartClient() {
            client = new NetworkClient { connection = new NetworkConnection { address = networkAddress } };
            isNetworkActive = true;
            return client;
        }

        public void StopServer() { serverActive = false; isNetworkActive = client != null; }

        public void StopClient() {
            client?.Shutdown();
            client = null;
            isNetworkActive = serverActive;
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

        public bool StartAsServer() { running = isServer = true; isClient = false; return true; }
        public bool StartAsClient() { running = isClient = true; isServer = false; return true; }
        public void StopBroadcast() { running = isServer = isClient = false; }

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
