// Stand-in for UnityEngine.Networking.NetworkConnection and PlayerController (Unity is not here). A connection
// puts the message frames it gets into its inbox; each frame NetworkServer / NetworkClient drain the inboxes and
// run the registered handlers (a zero-length entry is the connect event, null the disconnect event). This class
// links two in-process ends (host mode's local client); TcpConnection carries the frames over TCP between processes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        internal static readonly byte[] s_ConnectEvent = new byte[0];

        public int connectionId = -1;
        public string address;
        public bool isReady;
        readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
        internal readonly ConcurrentQueue<byte[]> m_Inbox = new ConcurrentQueue<byte[]>();
        internal Dictionary<short, NetworkMessageDelegate> m_Handlers;
        internal NetworkConnection m_Peer;
        internal bool m_Connected, m_Linked, m_IsLocal;

        public List<PlayerController> playerControllers => m_PlayerControllers;
        public bool isConnected => m_Connected;

        // Links two ends in this process; the client end gets its connect event on the next drain.
        internal static void Link(NetworkConnection client, NetworkConnection server)
        {
            client.m_Peer = server; server.m_Peer = client;
            client.m_Linked = server.m_Linked = true;
            client.m_Inbox.Enqueue(s_ConnectEvent);
            NetworkLoop.Ensure();
        }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendWriter(writer, 0);
        }
        internal bool SendWriter(NetworkWriter writer, int channelId) => SendBytes(writer.ToArray(), channelId);

        internal virtual bool SendBytes(byte[] bytes, int channelId)
        {
            if (!m_Linked || m_Peer == null) return false;
            m_Peer.m_Inbox.Enqueue(bytes);
            NetworkLoop.Ensure();
            return true;
        }

        // Both ends get a disconnect event (this one at once stops sending).
        public virtual void Disconnect()
        {
            m_Connected = false;
            if (!m_Linked) return;
            m_Linked = false;
            m_Inbox.Enqueue(null);
            if (m_Peer != null) { m_Peer.m_Linked = false; m_Peer.m_Inbox.Enqueue(null); }
            NetworkLoop.Ensure();
        }

        // Runs the handlers of what has arrived; true when the disconnect event came (the owner then handles it).
        internal bool Pump()
        {
            for (int n = m_Inbox.Count; n > 0 && m_Handlers != null && m_Inbox.TryDequeue(out var bytes); n--)
            {
                if (bytes == null) { m_Connected = false; return true; }
                if (bytes.Length == 0) { m_Connected = true; InvokeHandlerNoData(MsgType.Connect); }
                else if (m_Connected) HandleBytes(bytes);
            }
            return false;
        }

        void HandleBytes(byte[] bytes)
        {
            for (int pos = 0; pos + 4 <= bytes.Length && m_Handlers != null;)
            {
                int size = bytes[pos] | bytes[pos + 1] << 8;
                short msgType = (short)(bytes[pos + 2] | bytes[pos + 3] << 8);
                var payload = new byte[size];
                Buffer.BlockCopy(bytes, pos + 4, payload, 0, size);
                pos += 4 + size;
                if (!InvokeHandler(msgType, new NetworkReader(payload)))
                {
                    if (!m_IsLocal) Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                    return;
                }
            }
        }

        internal bool InvokeHandlerNoData(short msgType) => InvokeHandler(msgType, new NetworkReader(new byte[0]));
        internal bool InvokeHandler(short msgType, NetworkReader reader)
        {
            if (m_Handlers == null || !m_Handlers.TryGetValue(msgType, out var handler)) return false;
            var msg = new NetworkMessage { msgType = msgType, conn = this, reader = reader };
            try { handler(msg); }
            catch (Exception e) { Lifecycle.LogException(e); }
            return true;
        }

        internal void SetPlayerController(PlayerController player)
        {
            while (player.playerControllerId >= m_PlayerControllers.Count) m_PlayerControllers.Add(new PlayerController());
            m_PlayerControllers[player.playerControllerId] = player;
        }
        internal bool GetPlayerController(short playerControllerId, out PlayerController player)
        {
            player = m_PlayerControllers.Find(p => p.IsValid && p.playerControllerId == playerControllerId);
            return player != null;
        }

        public override string ToString() => "hostId: 0 connectionId: " + connectionId + " isReady: " + isReady;
    }

    // A connection over TCP: a reader thread puts each frame ([ushort size][short msgType][payload]) into the inbox.
    sealed class TcpConnection : NetworkConnection
    {
        TcpClient m_Tcp;
        int m_Closed;

        internal TcpConnection(TcpClient accepted) { Open(accepted); }
        // Connects in the background; when nobody listens there the disconnect event comes instead.
        internal TcpConnection(string host, int port)
        {
            Task.Run(() =>
            {
                var tcp = new TcpClient();
                try { tcp.Connect(host == "localhost" ? "127.0.0.1" : host, port); Open(tcp); }
                catch (Exception) { Close(); }
            });
        }

        void Open(TcpClient tcp)
        {
            if (m_Closed != 0) { tcp.Close(); return; }
            tcp.NoDelay = true;
            m_Tcp = tcp;
            m_Linked = true;
            m_Inbox.Enqueue(s_ConnectEvent);
            new Thread(Read) { IsBackground = true }.Start();
        }

        void Read()
        {
            try
            {
                var stream = m_Tcp.GetStream();
                var head = new byte[4];
                while (m_Closed == 0)
                {
                    stream.ReadExactly(head);
                    var frame = new byte[4 + (head[0] | head[1] << 8)];
                    head.CopyTo(frame, 0);
                    stream.ReadExactly(frame, 4, frame.Length - 4);
                    m_Inbox.Enqueue(frame);
                }
            }
            catch (Exception) { }
            Close();
        }

        void Close()
        {
            if (Interlocked.Exchange(ref m_Closed, 1) != 0) return;
            m_Linked = false;
            m_Inbox.Enqueue(null);
            m_Tcp?.Close();
        }

        internal override bool SendBytes(byte[] bytes, int channelId)
        {
            if (!m_Linked) return false;
            NetworkLoop.Ensure();
            try { lock (this) m_Tcp.GetStream().Write(bytes); return true; }
            catch (Exception) { Close(); return false; }
        }

        public override void Disconnect() { m_Connected = false; Close(); }
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController() { }
        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }
        public bool IsValid => playerControllerId != -1;
        public override string ToString() => "ID=" + playerControllerId + " NetworkIdentity NetID=" + (unetView != null ? unetView.netId.ToString() : "null") + " Player=" + (gameObject != null ? gameObject.name : "null");
    }

    // Stand-in only (Unity runs this inside the engine): a scene object named "UNet" whose Update drains the
    // connections and sends SyncVar changes each frame; made again when a scene unload or a reset took it.
    sealed class NetworkLoop : MonoBehaviour
    {
        static NetworkLoop s_Loop;
        internal static void Ensure()
        {
            if (s_Loop == null) s_Loop = new GameObject("UNet").AddComponent<NetworkLoop>();
        }
        // Engine.Reset: servers, clients and their objects go too.
        internal static void ResetAll()
        {
            NetworkServer.Shutdown();
            NetworkClient.ShutdownAll();
            ClientScene.s_Objects.Clear();
            NetworkManager.singleton = null;
        }
        void Update()
        {
            NetworkServer.Update();
            NetworkClient.UpdateClients();
        }
    }
}
