// Stand-in for UnityEngine.Networking.NetworkBehaviour (Unity is not here): state read from the object's
// NetworkIdentity, SyncVar dirty bits, and the Command / ClientRpc tables that hand-woven code registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        static readonly Dictionary<int, (Type type, CmdDelegate func)> s_Commands = new Dictionary<int, (Type, CmdDelegate)>();
        static readonly Dictionary<int, (Type type, CmdDelegate func)> s_Rpcs = new Dictionary<int, (Type, CmdDelegate)>();

        [NonSerialized] uint m_SyncVarDirtyBits;
        [NonSerialized] float m_LastSendTime;
        [NonSerialized] bool m_SyncVarGuard;
        [NonSerialized] NetworkIdentity m_MyView;

        NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null) m_MyView = GetComponent<NetworkIdentity>();
                if (m_MyView == null) Debug.LogError("There is no NetworkIdentity on this object. Please add one.");
                return m_MyView;
            }
        }

        public bool localPlayerAuthority => myView.localPlayerAuthority;
        public bool isServer => myView.isServer;
        public bool isClient => myView.isClient;
        public bool isLocalPlayer => myView.isLocalPlayer;
        public bool hasAuthority => myView.hasAuthority;
        public NetworkInstanceId netId => myView.netId;
        public NetworkConnection connectionToServer => myView.connectionToServer;
        public NetworkConnection connectionToClient => myView.connectionToClient;
        public short playerControllerId => myView.playerControllerId;
        protected uint syncVarDirtyBits => m_SyncVarDirtyBits;
        protected bool syncVarHookGuard { get => m_SyncVarGuard; set => m_SyncVarGuard = value; }

        /// <summary>
        /// Besides setting the bits, this calls NetworkLoop.Ensure while NetworkServer is active,
        /// whereas Unity's SetDirtyBit only sets the bits.
        /// </summary>
        public void SetDirtyBit(uint dirtyBit)
        {
            m_SyncVarDirtyBits |= dirtyBit;
            if (NetworkServer.active) NetworkLoop.Ensure();
        }
        public void ClearAllDirtyBits()
        {
            m_LastSendTime = Time.time;
            m_SyncVarDirtyBits = 0;
        }
        internal bool IsDirty() => m_SyncVarDirtyBits != 0 && Time.time - m_LastSendTime >= GetNetworkSendInterval();

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            bool changed = value == null ? fieldValue != null : !value.Equals(fieldValue);
            if (!changed) return;
            SetDirtyBit(dirtyBit);
            fieldValue = value;
        }

        protected void SetSyncVarGameObject(GameObject newGameObject, ref GameObject gameObjectField, uint dirtyBit, ref NetworkInstanceId netIdField)
        {
            if (m_SyncVarGuard) return;
            var newId = new NetworkInstanceId();
            if (newGameObject != null)
            {
                var uv = newGameObject.GetComponent<NetworkIdentity>();
                if (uv != null)
                {
                    newId = uv.netId;
                    if (newId.IsEmpty()) Debug.LogWarning("SetSyncVarGameObject GameObject " + newGameObject + " has a zero netId. Maybe it is not spawned yet?");
                }
            }
            var oldId = new NetworkInstanceId();
            if (gameObjectField != null && gameObjectField.GetComponent<NetworkIdentity>() is NetworkIdentity old) oldId = old.netId;
            if (newId == oldId) return;
            SetDirtyBit(dirtyBit);
            gameObjectField = newGameObject;
            netIdField = newId;
        }

        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority) { Debug.LogWarning("Trying to send command for object without authority."); return; }
            if (ClientScene.readyConnection == null) { Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "]."); return; }
            writer.FinishMessage();
            ClientScene.readyConnection.SendWriter(writer, channelId);
        }

        /// <summary>
        /// channelId is ignored, and the bytes go to NetworkServer.SendToReady with no object
        /// named, whereas Unity passes the object so that only its observers get the ClientRpc, on
        /// the given channel.
        /// </summary>
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer) { Debug.LogWarning("ClientRpc call on un-spawned object"); return; }
            writer.FinishMessage();
            NetworkServer.SendToReady(writer.ToArray(), true);
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => s_Commands[cmdHash] = (invokeClass, func);
        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => s_Rpcs[cmdHash] = (invokeClass, func);

        // Runs the registered Command (or ClientRpc) with that hash on the matching behaviour of the object.
        internal static void Invoke(bool command, int hash, NetworkIdentity uv, NetworkReader reader)
        {
            string kind = command ? "command" : "RPC";
            if ((command ? s_Commands : s_Rpcs).TryGetValue(hash, out var invoker))
                foreach (var b in uv.Behaviours)
                    if (invoker.type.IsInstanceOfType(b)) { invoker.func(b, reader); return; }
            Debug.LogError("Found no receiver for incoming " + kind + " [" + hash + "] on " + uv.gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + uv.netId + "].");
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }

        public virtual void PreStartClient() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnNetworkDestroy() { }
        public virtual float GetNetworkSendInterval() => 0.1f;
    }
}
