// Stand-in for UnityEngine.Networking.NetworkServer (Unity is not here): connections, message handlers,
// spawned objects, players per connection, SyncVar updates. In host mode the local client shares the objects;
// remote clients connect over TCP on 127.0.0.1 at the port it listens on and get spawn / destroy / UpdateVars /
// Owner / Rpc messages.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        static bool s_Active, s_LocalClientActive;
        static TcpListener s_Listener;
        static readonly ConcurrentQueue<TcpClient> s_Accepted = new ConcurrentQueue<TcpClient>();
        static int s_ListenPort = -1, s_NextConnectionId = 1;
        static uint s_NextNetId = 1;
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        public static bool active => s_Active;
        public static bool localClientActive => s_LocalClientActive;
        public static ReadOnlyCollection<NetworkConnection> connections => s_Connections.AsReadOnly();
        internal static NetworkInstanceId NextNetId() => new NetworkInstanceId(s_NextNetId++);

        public static bool Listen(int serverPort)
        {
            if (s_Listener == null || serverPort != s_ListenPort)
            {
                s_Listener?.Stop();
                s_Listener = null;
                // Binds to the loopback address only, so in this stub only processes on this
                // machine can connect; Unity's Listen(port) accepts connections on every local
                // address.
                try { s_Listener = new TcpListener(IPAddress.Loopback, serverPort); s_Listener.Start(); }
                catch (SocketException e) { Debug.LogError("NetworkServer could not listen on port " + serverPort + ": " + e.Message); s_Listener = null; return false; }
                s_ListenPort = serverPort;
                Accept(s_Listener);
            }
            if (!s_Active)
            {
                s_Active = true;
                s_Handlers[MsgType.Ready] = m => SetClientReady(m.conn);
                s_Handlers[MsgType.Command] = OnCommandMessage;
            }
            NetworkLoop.Ensure();
            return true;
        }
        // As through Unity's relay, clients reach the host at the match's address and port.
        public static bool Listen(MatchInfo matchInfo, int listenPort) => Listen(matchInfo != null && matchInfo.port > 0 ? matchInfo.port : listenPort);

        /// <summary>
        /// Any message type and a null handler are stored as given in this stub, and Listen later
        /// overwrites the Ready and Command entries; Unity's RegisterHandler logs an error and
        /// refuses a null handler or a system message type.
        /// </summary>
        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => s_Handlers[msgType] = handler;

        public static void Shutdown()
        {
            foreach (var conn in s_Connections.ToArray())
            {
                if (!conn.m_IsLocal) conn.Disconnect();
                conn.m_Handlers = null;
            }
            s_Connections.Clear();
            s_Handlers.Clear();
            foreach (var uv in s_Objects.Values.ToArray())
                if (uv != null && !ClientScene.s_Objects.ContainsKey(uv.netId)) uv.ResetState();
            s_Objects.Clear();
            s_Active = s_LocalClientActive = false;
            s_ListenPort = -1;
            s_Listener?.Stop();
            s_Listener = null;
            while (s_Accepted.TryDequeue(out var tcp)) tcp.Close();
        }

        // Accepted sockets wait here until the next Update makes them connections.
        static async void Accept(TcpListener listener)
        {
            try { while (true) s_Accepted.Enqueue(await listener.AcceptTcpClientAsync()); }
            catch (System.Exception) { }
        }

        // Host mode: the local client's server end connects at once; objects spawned so far become client objects too.
        internal static void AddLocalClient(NetworkConnection conn)
        {
            conn.connectionId = 0;
            conn.address = "localhost";
            conn.m_IsLocal = conn.m_Connected = true;
            conn.m_Handlers = s_Handlers;
            s_LocalClientActive = true;
            s_Connections.Insert(0, conn);
            foreach (var uv in s_Objects.Values.ToArray())
                if (uv != null) { ClientScene.s_Objects[uv.netId] = uv; uv.OnStartClient(); }
            conn.InvokeHandlerNoData(MsgType.Connect);
        }

        internal static void Update()
        {
            if (!s_Active) return;
            while (s_Accepted.TryDequeue(out var tcp))
                s_Connections.Add(new TcpConnection(tcp) { connectionId = s_NextConnectionId++, address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString(), m_Handlers = s_Handlers });
            foreach (var conn in s_Connections.ToArray())
                if (conn.Pump())
                {
                    conn.InvokeHandlerNoData(MsgType.Disconnect);
                    conn.m_Handlers = null;
                    s_Connections.Remove(conn);
                    if (conn.m_IsLocal) s_LocalClientActive = false;
                }
            foreach (var uv in s_Objects.Values.ToArray())
                if (uv != null) uv.SendDirtyVars();
        }

        internal static void SendToReady(byte[] bytes, bool includeLocal)
        {
            foreach (var conn in s_Connections.ToArray())
                if (conn.isReady && (includeLocal || !conn.m_IsLocal)) conn.SendBytes(bytes, 0);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
            => s_Objects.TryGetValue(netId, out var uv) && uv != null ? uv.gameObject : null;

        static NetworkIdentity GetIdentity(GameObject go)
        {
            var uv = go == null ? null : go.GetComponent<NetworkIdentity>();
            if (uv == null) Debug.LogError("GameObject " + go + " has no NetworkIdentity");
            return uv;
        }

        internal static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady) return;
            conn.isReady = true;
            if (conn.m_IsLocal) return;
            conn.SendWriter(SpawnFinished(0), 0);
            foreach (var uv in s_Objects.OrderBy(kv => kv.Key.Value).Select(kv => kv.Value).ToArray())
                if (uv != null && uv.gameObject.activeSelf) conn.SendWriter(SpawnMessage(uv), 0);
            conn.SendWriter(SpawnFinished(1), 0);
        }

        static NetworkWriter SpawnFinished(uint state)
        {
            var w = new NetworkWriter();
            w.StartMessage(MsgType.SpawnFinished);
            w.WritePackedUInt32(state);
            w.FinishMessage();
            return w;
        }

        static NetworkWriter SpawnMessage(NetworkIdentity uv)
        {
            var payload = new NetworkWriter();
            uv.SerializeAll(payload);
            var w = new NetworkWriter();
            w.StartMessage(MsgType.ObjectSpawn);
            w.Write(uv.netId);
            w.Write(uv.AssetId);
            w.Write(uv.transform.position);
            w.Write(uv.transform.rotation);
            w.WriteBytesAndSize(payload.ToArray());
            w.FinishMessage();
            return w;
        }

        public static void Spawn(GameObject obj)
        {
            if (!s_Active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var uv = GetIdentity(obj);
            if (uv == null || s_Objects.ContainsKey(uv.netId)) return;
            uv.OnStartServer();
            SendToReady(SpawnMessage(uv).ToArray(), false);
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            var uv = GetIdentity(obj);
            if (uv == null) return;
            var netId = uv.netId;
            if (s_Objects.Remove(netId))
            {
                var w = new NetworkWriter();
                w.StartMessage(MsgType.ObjectDestroy);
                w.Write(netId);
                w.FinishMessage();
                SendToReady(w.ToArray(), false);
                if (NetworkClient.active && s_LocalClientActive) { uv.OnNetworkDestroy(); ClientScene.s_Objects.Remove(netId); }
            }
            Object.Destroy(obj);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var uv = GetIdentity(player);
            if (uv == null) return false;
            if (conn.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null)
            {
                Debug.Log("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            conn.SetPlayerController(new PlayerController(player, playerControllerId));
            uv.SetConnectionToClient(conn, playerControllerId);
            SetClientReady(conn);
            FinishPlayer(conn, uv, playerControllerId);
            return true;
        }

        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var uv = GetIdentity(player);
            if (uv == null) return false;
            if (conn.GetPlayerController(playerControllerId, out var old) && old.unetView != null)
            {
                old.unetView.SetNotLocalPlayer();
                old.unetView.m_ClientAuthorityOwner = null;
            }
            conn.SetPlayerController(new PlayerController(player, playerControllerId));
            uv.SetConnectionToClient(conn, playerControllerId);
            FinishPlayer(conn, uv, playerControllerId);
            return true;
        }

        // Spawns the player if needed and makes it the connection's own: at once for the host's client, by an
        // Owner message for a remote one.
        static void FinishPlayer(NetworkConnection conn, NetworkIdentity uv, short playerControllerId)
        {
            if (conn.m_IsLocal)
            {
                Spawn(uv.gameObject);
                ClientScene.AddLocalPlayer(uv, playerControllerId, conn.m_Peer);
                uv.m_ClientAuthorityOwner = conn;
                uv.ForceAuthority(true);
                uv.SetLocalPlayer(playerControllerId);
                return;
            }
            Spawn(uv.gameObject);
            if (uv.localPlayerAuthority) uv.m_ClientAuthorityOwner = conn;
            var w = new NetworkWriter();
            w.StartMessage(MsgType.Owner);
            w.Write(uv.netId);
            w.Write(playerControllerId);
            w.FinishMessage();
            conn.SendWriter(w, 0);
        }

        internal static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (var player in conn.playerControllers.ToArray())
                if (player.IsValid && player.gameObject != null) Destroy(player.gameObject);
            conn.playerControllers.Clear();
        }

        // Commands run on the server for objects the sending connection owns.
        static void OnCommandMessage(NetworkMessage netMsg)
        {
            int hash = (int)netMsg.reader.ReadPackedUInt32();
            var netId = netMsg.reader.ReadNetworkId();
            if (!s_Objects.TryGetValue(netId, out var uv) || uv == null)
            {
                Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                return;
            }
            bool owner = uv.m_ClientAuthorityOwner == netMsg.conn
                || netMsg.conn.playerControllers.Exists(p => p.IsValid && p.gameObject == uv.gameObject);
            if (!owner) { Debug.LogWarning("Command for object without authority [netId=" + netId + "]"); return; }
            NetworkBehaviour.Invoke(true, hash, uv, netMsg.reader);
        }
    }
}
