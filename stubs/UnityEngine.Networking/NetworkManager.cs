// Stand-in for UnityEngine.Networking.NetworkManager, NetworkStartPosition and PlayerSpawnMethod (Unity is not
// here): starts and stops server, client and host, routes the connection / ready / add-player messages to the
// virtual callbacks (base versions do what UNet's do), keeps the start positions and the matchmaker component
// (matchHost / matchPort: the matchmaker service's address).
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public enum PlayerSpawnMethod { Random, RoundRobin }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public bool autoCreatePlayer = true;
        public PlayerSpawnMethod playerSpawnMethod = PlayerSpawnMethod.Random;
        public string matchHost = NetworkMatch.DefaultHost;
        public int matchPort = NetworkMatch.DefaultPort;
        [NonSerialized] public NetworkClient client;
        [NonSerialized] public NetworkMatch matchMaker;
        [NonSerialized] public MatchInfo matchInfo;

        public static NetworkManager singleton;
        static readonly List<Transform> s_StartPositions = new List<Transform>();
        static int s_StartPositionIndex;

        public int numPlayers
        {
            get
            {
                int count = 0;
                foreach (var conn in NetworkServer.connections)
                    foreach (var player in conn.playerControllers) if (player.IsValid) count++;
                return count;
            }
        }

        /// <summary>
        /// Only sets the singleton, while Unity's Awake also handles dontDestroyOnLoad and destroys
        /// a second manager when one already persists.
        /// </summary>
        void Awake() { singleton = this; }

        public void StartMatchMaker()
        {
            if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>();
            matchMaker.baseUri = new Uri("http://" + matchHost + ":" + matchPort);
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null && matchInfo != null && matchInfo.networkId != NetworkID.Invalid && matchInfo.nodeId != NodeID.Invalid) matchMaker.DropConnection(matchInfo);
            if (matchMaker != null) { Destroy(matchMaker); matchMaker = null; }
            matchInfo = null;
        }

        public bool StartServer() => StartServer(null);
        bool StartServer(MatchInfo info)
        {
            singleton = this;
            if (info != null) matchInfo = info;
            OnStartServer();
            bool listening = matchInfo != null ? NetworkServer.Listen(matchInfo, networkPort) : NetworkServer.Listen(networkPort);
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
            // No RemovePlayer or Error handler is registered, so this manager never calls
            // OnServerRemovePlayer from a client's message, while Unity's server also routes those
            // two messages.
            NetworkServer.RegisterHandler(MsgType.AddPlayer, m => OnServerAddPlayer(m.conn, m.reader.ReadInt16()));
            return listening;
        }

        public NetworkClient StartHost() => StartHost(matchInfo);
        public NetworkClient StartHost(MatchInfo info)
        {
            OnStartHost();
            if (!StartServer(info)) return null;
            networkAddress = "localhost";
            client = new NetworkClient();
            client.ConnectLocalServer();
            RegisterClientMessages(client);
            OnStartClient(client);
            return client;
        }

        public NetworkClient StartClient() => StartClient(null);
        public NetworkClient StartClient(MatchInfo info)
        {
            singleton = this;
            matchInfo = info;
            client = new NetworkClient();
            RegisterClientMessages(client);
            if (info != null) client.Connect(info); else client.Connect(networkAddress, networkPort);
            OnStartClient(client);
            return client;
        }

        void RegisterClientMessages(NetworkClient c)
        {
            // Only connect and disconnect are routed, while Unity also registers handlers for
            // not-ready, error and scene messages.
            c.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
            c.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
            if (playerPrefab != null) ClientScene.RegisterPrefab(playerPrefab);
            foreach (var prefab in spawnPrefabs) if (prefab != null) ClientScene.RegisterPrefab(prefab);
        }

        public void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
            StopMatchMaker();
        }

        public void StopClient()
        {
            OnStopClient();
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            StopMatchMaker();
            ClientScene.DestroyAllClientObjects();
        }

        public static void Shutdown()
        {
            if (singleton == null) return;
            s_StartPositions.Clear();
            s_StartPositionIndex = 0;
            singleton.StopHost();
            singleton = null;
        }

        internal static void RegisterStartPosition(Transform start) => s_StartPositions.Add(start);
        internal static void UnRegisterStartPosition(Transform start) => s_StartPositions.Remove(start);

        public Transform GetStartPosition()
        {
            s_StartPositions.RemoveAll(t => t == null);
            if (s_StartPositions.Count == 0) return null;
            if (playerSpawnMethod == PlayerSpawnMethod.Random) return s_StartPositions[Random.Range(0, s_StartPositions.Count)];
            if (s_StartPositionIndex >= s_StartPositions.Count) s_StartPositionIndex = 0;
            return s_StartPositions[s_StartPositionIndex++];
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { NetworkServer.DestroyPlayersForConnection(conn); }
        public virtual void OnServerReady(NetworkConnection conn) { NetworkServer.SetClientReady(conn); }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            if (playerPrefab.GetComponent<NetworkIdentity>() == null) { Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab."); return; }
            if (conn.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null) { Debug.LogError("There is already a player at that playerControllerId for this connections."); return; }
            var start = GetStartPosition();
            var player = start != null ? Instantiate(playerPrefab, start.position, start.rotation) : Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
        {
            if (player.gameObject != null) NetworkServer.Destroy(player.gameObject);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            // Readies at once because this stub has no online scene, while Unity does so only when
            // onlineScene is empty or equals offlineScene and otherwise waits for the scene
            // change.
            ClientScene.Ready(conn);
            if (autoCreatePlayer) ClientScene.AddPlayer(0);
        }
        public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }
        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (autoCreatePlayer && !ClientScene.HasLocalPlayer) ClientScene.AddPlayer(0);
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
    }

    public class NetworkStartPosition : MonoBehaviour
    {
        void Awake() { NetworkManager.RegisterStartPosition(transform); }
        void OnDestroy() { NetworkManager.UnRegisterStartPosition(transform); }
    }
}
