// Stand-in for UnityEngine.Networking.NetworkIdentity (Unity is not here): the object's network id, its
// server / client / local-player / authority state, and the calls that start its NetworkBehaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] bool m_LocalPlayerAuthority;
        [SerializeField] internal string m_AssetId;
        [NonSerialized] internal NetworkInstanceId m_NetId;
        [NonSerialized] bool m_IsServer, m_IsClient, m_IsLocalPlayer, m_HasAuthority;
        [NonSerialized] short m_PlayerId = -1;
        [NonSerialized] NetworkConnection m_ConnectionToServer, m_ConnectionToClient;
        [NonSerialized] internal NetworkConnection m_ClientAuthorityOwner;

        public NetworkInstanceId netId => m_NetId;
        public bool isServer => m_IsServer && NetworkServer.active;
        public bool isClient => m_IsClient;
        public bool isLocalPlayer => m_IsLocalPlayer;
        public bool hasAuthority => m_HasAuthority;
        public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
        public short playerControllerId => m_PlayerId;
        public NetworkConnection connectionToServer => m_ConnectionToServer;
        public NetworkConnection connectionToClient => m_ConnectionToClient;

        // The object's NetworkBehaviours in component order (the same order on every peer).
        internal List<NetworkBehaviour> Behaviours
        {
            get
            {
                var list = new List<NetworkBehaviour>();
                // Builds a fresh list on every access, while Unity's NetworkIdentity caches its
                // behaviours.
                foreach (var c in gameObject.m_components) if (c is NetworkBehaviour b && b) list.Add(b);
                return list;
            }
        }
        // The prefab's name unless registered under another id (Unity's asset id).
        internal string AssetId => string.IsNullOrEmpty(m_AssetId) ? gameObject.name.Replace("(Clone)", "").Trim() : m_AssetId;

        static void Each(List<NetworkBehaviour> list, Action<NetworkBehaviour> call, string what)
        {
            foreach (var b in list)
            {
                try { call(b); }
                catch (Exception e) { Debug.LogError("Exception in " + what + ":" + e.Message + " " + e.StackTrace); }
            }
        }

        internal void OnStartServer()
        {
            if (m_IsServer) return;
            m_IsServer = true;
            m_HasAuthority = !m_LocalPlayerAuthority;
            if (m_NetId.IsEmpty()) m_NetId = NetworkServer.NextNetId();
            NetworkServer.s_Objects[m_NetId] = this;
            Each(Behaviours, b => b.OnStartServer(), "OnStartServer");
            if (NetworkClient.active && NetworkServer.localClientActive)
            {
                ClientScene.s_Objects[m_NetId] = this;
                OnStartClient();
            }
            if (m_HasAuthority) Each(Behaviours, b => b.OnStartAuthority(), "OnStartAuthority");
        }

        internal void OnStartClient()
        {
            if (m_IsClient) return;
            m_IsClient = true;
            Each(Behaviours, b => { b.PreStartClient(); b.OnStartClient(); }, "OnStartClient");
        }

        internal void SetLocalPlayer(short playerControllerId)
        {
            m_IsLocalPlayer = true;
            m_PlayerId = playerControllerId;
            bool had = m_HasAuthority;
            if (m_LocalPlayerAuthority) m_HasAuthority = true;
            Each(Behaviours, b =>
            {
                b.OnStartLocalPlayer();
                if (m_LocalPlayerAuthority && !had) b.OnStartAuthority();
            }, "OnStartLocalPlayer");
        }

        internal void SetNotLocalPlayer()
        {
            m_IsLocalPlayer = false;
            if (NetworkServer.active && NetworkServer.localClientActive) return;
            m_HasAuthority = false;
        }

        internal void ForceAuthority(bool authority)
        {
            if (m_HasAuthority == authority) return;
            m_HasAuthority = authority;
            // Losing authority calls nothing here, while Unity's ForceAuthority calls
            // OnStopAuthority on each behaviour.
            if (authority) Each(Behaviours, b => b.OnStartAuthority(), "OnStartAuthority");
        }

        internal void SetConnectionToClient(NetworkConnection conn, short playerControllerId) { m_PlayerId = playerControllerId; m_ConnectionToClient = conn; }
        internal void SetConnectionToServer(NetworkConnection conn) { m_ConnectionToServer = conn; }
        internal void OnNetworkDestroy() => Each(Behaviours, b => b.OnNetworkDestroy(), "OnNetworkDestroy");

        internal void SerializeAll(NetworkWriter writer) { foreach (var b in Behaviours) b.OnSerialize(writer, true); }
        internal void OnUpdateVars(NetworkReader reader, bool initialState) { foreach (var b in Behaviours) b.OnDeserialize(reader, initialState); }

        // Server: sends the changed SyncVars of this object to the ready remote clients (UpdateVars).
        internal void SendDirtyVars()
        {
            var list = Behaviours;
            if (!list.Exists(b => b.IsDirty())) return;
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.UpdateVars);
            writer.Write(m_NetId);
            bool wrote = false;
            foreach (var b in list)
                if (b.OnSerialize(writer, false)) { b.ClearAllDirtyBits(); wrote = true; }
            if (!wrote) return;
            writer.FinishMessage();
            // One message carries the changes of all behaviours, while Unity writes a separate
            // UpdateVars message for each channel and sends each one only to the object's ready
            // observers.
            NetworkServer.SendToReady(writer.ToArray(), false);
        }

        // Back to unspawned (server shut down, object destroyed on the network).
        internal void ResetState()
        {
            m_IsServer = m_IsClient = m_IsLocalPlayer = m_HasAuthority = false;
            m_NetId = NetworkInstanceId.Zero;
            m_PlayerId = -1;
            m_ConnectionToServer = m_ConnectionToClient = m_ClientAuthorityOwner = null;
        }
    }
}
