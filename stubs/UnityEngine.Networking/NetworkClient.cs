// Stand-in for UnityEngine.Networking.NetworkClient and ClientScene (Unity is not here): the client's connection
// (TCP to a server, or in-process to the local server in host mode) and handlers, readiness, players, and the
// client's objects (spawned from registered prefabs from a remote server; the server's own ones in host mode).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        static bool s_IsActive;
        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection m_Connection;

        public static bool active => s_IsActive;
        public NetworkConnection connection => m_Connection;
        public bool isConnected => m_Connection != null && m_Connection.isConnected;

        public NetworkClient()
        {
            s_Clients.Add(this);
            s_IsActive = true;
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => m_Handlers[msgType] = handler;

        public bool Send(short msgType, MessageBase msg)
        {
            if (m_Connection == null) { Debug.LogError("NetworkClient Send with no connection"); return false; }
            if (!m_Connection.isConnected) { Debug.LogError("NetworkClient Send when not connected to a server"); return false; }
            return m_Connection.Send(msgType, msg);
        }

        // Connects over TCP; the Connect handler runs once connected, the Disconnect handler when that fails.
        public void Connect(string serverIp, int serverPort)
        {
            ClientScene.RegisterSystemHandlers(this, false);
            m_Connection = new TcpConnection(serverIp, serverPort) { connectionId = 1, address = serverIp, m_Handlers = m_Handlers };
            NetworkLoop.Ensure();
        }
        /// <summary>
        /// Goes straight to the match's address and port, ignoring its network and node ids,
        /// whereas Unity connects through the relay server for a match.
        /// </summary>
        public void Connect(MatchInfo matchInfo) => Connect(matchInfo.address, matchInfo.port);

        // Host mode: the client half of the in-process pair with the local server.
        internal void ConnectLocalServer()
        {
            ClientScene.RegisterSystemHandlers(this, true);
            m_Connection = new NetworkConnection { connectionId = 0, address = "localhost", m_Handlers = m_Handlers, m_IsLocal = true, m_Connected = true };
            var serverEnd = new NetworkConnection();
            NetworkConnection.Link(m_Connection, serverEnd);
            NetworkServer.AddLocalClient(serverEnd);
        }

        public void Disconnect()
        {
            if (m_Connection == null) return;
            ClientScene.HandleClientDisconnect(m_Connection);
            m_Connection.Disconnect();
            m_Connection.m_Handlers = null;
            m_Connection = null;
        }

        public void Shutdown()
        {
            Disconnect();
            s_Clients.Remove(this);
            if (s_Clients.Count > 0) return;
            s_IsActive = false;
            ClientScene.Shutdown();
        }

        internal static void ShutdownAll() { foreach (var client in s_Clients.ToArray()) client.Shutdown(); }

        internal static void UpdateClients()
        {
            foreach (var client in s_Clients.ToArray())
            {
                var conn = client.m_Connection;
                if (conn == null || !conn.Pump()) continue;
                ClientScene.HandleClientDisconnect(conn);
                conn.InvokeHandlerNoData(MsgType.Disconnect);
            }
        }

        internal void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler) => m_Handlers[msgType] = handler;
    }

    public class ClientScene
    {
        static bool s_IsReady, s_IsSpawnFinished = true;
        static NetworkConnection s_ReadyConnection;
        static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();
        static readonly List<(NetworkInstanceId netId, short id, NetworkConnection conn)> s_PendingOwners = new List<(NetworkInstanceId, short, NetworkConnection)>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        public static bool ready => s_IsReady;
        public static NetworkConnection readyConnection => s_ReadyConnection;
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects => s_Objects;
        internal static bool HasLocalPlayer => s_LocalPlayers.Exists(p => p.gameObject != null);

        public static bool Ready(NetworkConnection conn)
        {
            if (s_IsReady) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
            if (conn == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            conn.Send(MsgType.Ready, new NetworkSystem.EmptyMessage());
            s_IsReady = true;
            s_ReadyConnection = conn;
            conn.isReady = true;
            return true;
        }

        public static bool AddPlayer(short playerControllerId) => AddPlayer(null, playerControllerId);
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
        {
            if (playerControllerId < 0 || playerControllerId > 32) { Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is out of range"); return false; }
            if (readyConn == null)
            {
                if (!s_IsReady) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
            }
            else { s_IsReady = true; s_ReadyConnection = readyConn; }
            if (s_ReadyConnection.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                return false;
            }
            var w = new NetworkWriter();
            w.StartMessage(MsgType.AddPlayer);
            w.Write(playerControllerId);
            w.FinishMessage();
            return s_ReadyConnection.SendWriter(w, 0);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
            => s_Objects.TryGetValue(netId, out var uv) && uv != null ? uv.gameObject : null;

        // Remote clients make the server's spawned objects from these (Unity's registered spawnable prefabs).
        public static void RegisterPrefab(GameObject prefab)
        {
            var uv = prefab.GetComponent<NetworkIdentity>();
            if (uv == null) { Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component"); return; }
            if (string.IsNullOrEmpty(uv.m_AssetId)) uv.m_AssetId = prefab.name;
            s_Prefabs[uv.m_AssetId] = prefab;
        }

        internal static void AddLocalPlayer(NetworkIdentity uv, short playerControllerId, NetworkConnection conn)
        {
            while (playerControllerId >= s_LocalPlayers.Count) s_LocalPlayers.Add(new PlayerController());
            var player = new PlayerController(uv.gameObject, playerControllerId);
            s_LocalPlayers[playerControllerId] = player;
            conn.SetPlayerController(player);
            uv.SetConnectionToServer(conn);
        }

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (s_ReadyConnection == conn && s_IsReady) { s_IsReady = false; s_ReadyConnection = null; }
        }

        internal static void Shutdown()
        {
            s_IsReady = false;
            s_IsSpawnFinished = true;
            s_ReadyConnection = null;
            s_LocalPlayers.Clear();
            s_PendingOwners.Clear();
        }

        /// <summary>
        /// Every object is destroyed here, whereas Unity's version destroys only spawned objects
        /// and deactivates scene objects so they can be reset.
        /// </summary>
        internal static void DestroyAllClientObjects()
        {
            foreach (var uv in s_Objects.Values.ToArray())
                if (uv != null) Object.Destroy(uv.gameObject);
            s_Objects.Clear();
        }

        /// <summary>
        /// Fewer handlers are registered than in Unity, which also handles scene objects, hiding,
        /// SyncEvent and SyncList messages and registers local-client variants in host mode, where
        /// this registers only Rpc.
        /// </summary>
        internal static void RegisterSystemHandlers(NetworkClient client, bool localClient)
        {
            if (!localClient)
            {
                client.RegisterHandlerSafe(MsgType.ObjectSpawn, OnObjectSpawn);
                client.RegisterHandlerSafe(MsgType.SpawnFinished, OnSpawnFinished);
                client.RegisterHandlerSafe(MsgType.ObjectDestroy, OnObjectDestroy);
                client.RegisterHandlerSafe(MsgType.UpdateVars, OnUpdateVars);
                client.RegisterHandlerSafe(MsgType.Owner, OnOwner);
            }
            client.RegisterHandlerSafe(MsgType.Rpc, OnRpc);
        }

        static void OnObjectSpawn(NetworkMessage msg)
        {
            var r = msg.reader;
            var netId = r.ReadNetworkId();
            string assetId = r.ReadString();
            var position = r.ReadVector3();
            var rotation = r.ReadQuaternion();
            var payload = r.ReadBytesAndSize();
            if (!s_Objects.TryGetValue(netId, out var uv) || uv == null)
            {
                if (!s_Prefabs.TryGetValue(assetId, out var prefab) || prefab == null)
                {
                    Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                    return;
                }
                uv = Object.Instantiate(prefab, position, rotation).GetComponent<NetworkIdentity>();
                uv.m_NetId = netId;
                s_Objects[netId] = uv;
            }
            uv.OnUpdateVars(new NetworkReader(payload), true);
            if (s_IsSpawnFinished) StartClientObject(uv);
        }

        static void OnSpawnFinished(NetworkMessage msg)
        {
            if (msg.reader.ReadPackedUInt32() == 0) { s_IsSpawnFinished = false; return; }
            foreach (var uv in s_Objects.OrderBy(kv => kv.Key.Value).Select(kv => kv.Value).ToArray())
                if (uv != null) StartClientObject(uv);
            s_IsSpawnFinished = true;
        }

        static void StartClientObject(NetworkIdentity uv)
        {
            uv.OnStartClient();
            foreach (var pending in s_PendingOwners.ToArray())
                if (pending.netId == uv.netId) { s_PendingOwners.Remove(pending); SetOwner(uv, pending.id, pending.conn); }
        }

        static void SetOwner(NetworkIdentity uv, short playerControllerId, NetworkConnection conn)
        {
            if (conn.GetPlayerController(playerControllerId, out var old) && old.unetView != null && old.unetView != uv) old.unetView.SetNotLocalPlayer();
            uv.SetLocalPlayer(playerControllerId);
            AddLocalPlayer(uv, playerControllerId, conn);
        }

        static void OnObjectDestroy(NetworkMessage msg)
        {
            var netId = msg.reader.ReadNetworkId();
            if (!s_Objects.TryGetValue(netId, out var uv)) return;
            s_Objects.Remove(netId);
            if (uv == null) return;
            uv.OnNetworkDestroy();
            Object.Destroy(uv.gameObject);
        }

        static void OnUpdateVars(NetworkMessage msg)
        {
            var netId = msg.reader.ReadNetworkId();
            if (s_Objects.TryGetValue(netId, out var uv) && uv != null) uv.OnUpdateVars(msg.reader, false);
            else Debug.LogWarning("Did not find target for sync message for " + netId);
        }

        static void OnOwner(NetworkMessage msg)
        {
            var netId = msg.reader.ReadNetworkId();
            short playerControllerId = msg.reader.ReadInt16();
            if (s_Objects.TryGetValue(netId, out var uv) && uv != null && uv.isClient) SetOwner(uv, playerControllerId, msg.conn);
            else s_PendingOwners.Add((netId, playerControllerId, msg.conn));
        }

        static void OnRpc(NetworkMessage msg)
        {
            int hash = (int)msg.reader.ReadPackedUInt32();
            var netId = msg.reader.ReadNetworkId();
            if (s_Objects.TryGetValue(netId, out var uv) && uv != null) NetworkBehaviour.Invoke(false, hash, uv, msg.reader);
            else Debug.LogWarning("Did not find target for RPC message for " + netId);
        }
    }
}
