/*
 * Keeps a vehicle's rigidbody, aim position and drive flag in step across the network on a fixed
 * interval. The client with authority packs its state into a VehicleNetState every
 * m_updateInterval and sends it as a command. The server relays it by ClientRpc, and clients
 * without authority apply only states with a newer server time, blending position and rotation
 * toward them. The region at the end holds the message ids, the field-by-field serialization and
 * the registration of the handlers in the static constructor.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.InteropServices;


[RequireComponent(typeof(Rigidbody))]
public partial class VehicleNetSync : NetworkBehaviour 
{
	private float m_updateInterval = 0.05f;

	public VehicleDrive drive;
	public VehicleAim aim;
	public VehicleLapProgress progress;
	public GameObject LocalPlayerIndicator;

	VehicleNetState m_netState;

	int m_simulationCount;
	public int BytesPerSecond;

	void OnEnable()
	{
		m_simulationCount = 0;

		// An estimate from the struct's unmanaged size times updates per second, here 20 at a 0.05
		// interval. The message also carries a header, and fields are written one by one.
		int startStateSize = Marshal.SizeOf(typeof(VehicleNetState));
		int updatesPerSec = Mathf.RoundToInt(1.0f / m_updateInterval);
		BytesPerSecond = startStateSize * updatesPerSec;

		// InvokeRepeating finds the method by its name string, so renaming UpdateWithInterval
		// would stop the updates without any compile error. The first call comes one interval
		// after enabling.
		InvokeRepeating("UpdateWithInterval", m_updateInterval, m_updateInterval);
	}
	
	QuickplaySlot Slot { get { return QuickplaySlot.GetMatchSlot(this); } }
	LocalPlayerProxy SceneProxy { get { return GetComponent<VehicleDrive>().SceneProxy; } }
	
	void UpdateWithInterval()
	{
		m_simulationCount++;

		if ( hasAuthority )
		{
			SyncOwningClientToServer ();
		}
	
		if ( LocalPlayerIndicator && Slot )
		{
			LocalPlayerIndicator.SetActive( Slot.IsLocalOrSinglePlayer );
		}
	}

	float ServerTime
	{
		get
		{
			// Falls back to 0 when there is no proxy or time sync.
			return SceneProxy != null && SceneProxy.TimeSync != null ? SceneProxy.TimeSync.GetServerTimeFromLocalTime() : 0;
		}
	}

	void SyncOwningClientToServer()
    {
		var rb = GetComponent<Rigidbody> ();

		// On the sender, m_netState is reused as the outgoing buffer; on receivers, it holds the
		// last applied state used by the age check.
		m_netState.ServerTime = ServerTime;
		m_netState.Pos = rb.position;
		m_netState.Rot = rb.rotation.eulerAngles;  
		m_netState.LinVelo = rb.velocity;  
		m_netState.AngVelo = rb.angularVelocity;
		m_netState.AimPos = aim.Pos;
		m_netState.Drive = drive.Drive;

		CallCmd_SyncOwningClientToServer (m_netState);
	}

	[Command(channel = 1)]
	void Cmd_SyncOwningClientToServer( VehicleNetState state ) 
	{
		// The server does not apply the state itself; it only rebroadcasts to clients.
		CallRpc_SyncServerToNonOwningClients (state);
	}

	[ClientRpc(channel = 1)]
	void Rpc_SyncServerToNonOwningClients( VehicleNetState state)
	{ 
		// The owning client already simulates this vehicle, so its own echoed state is skipped.
		if ( hasAuthority ) 
		{
			return;
		}

		//ignore older packets
		if( state.ServerTime <= m_netState.ServerTime )
		{
			return;
		}

		m_netState = state;
		var q = Quaternion.Euler (state.Rot);

		var rb = GetComponent<Rigidbody>();
		// t = deltaTime/0.05, clamped; at 60 frames per second it is about 0.33, moving a third of
		// the way. Velocities are set outright so physics carries the body between packets.
		Vector3 pos = Vector3.Lerp(rb.position, state.Pos, Mathf.Clamp01(Time.deltaTime/m_updateInterval));
    	Quaternion rot = Quaternion.Lerp(rb.rotation, q, Mathf.Clamp01(Time.deltaTime/m_updateInterval));
    	rb.MovePosition(pos);
    	rb.MoveRotation(rot);
    	rb.velocity = state.LinVelo;
    	rb.angularVelocity = state.AngVelo;
    	aim.Pos = state.AimPos;
    	drive.Drive = state.Drive;
    }

    #region RPC Handlers
    static int kCmdCmd_SyncOwningClientToServer = -1087951067;
    static int kRpcRpc_SyncServerToNonOwningClients = -1005917870;

    protected static void InvokeCmdCmd_SyncOwningClientToServer(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkServer.active) { Debug.LogError("Command Cmd_SyncOwningClientToServer called on client."); return; }
        (obj as VehicleNetSync).Cmd_SyncOwningClientToServer(ReadVehicleNetState(reader));
    }

    protected static void InvokeRpcRpc_SyncServerToNonOwningClients(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) { Debug.LogError("RPC Rpc_SyncServerToNonOwningClients called on server."); return; }
        (obj as VehicleNetSync).Rpc_SyncServerToNonOwningClients(ReadVehicleNetState(reader));
    }

    public void CallCmd_SyncOwningClientToServer(VehicleNetState state) {
        if (!NetworkClient.active) { Debug.LogError("Command function Cmd_SyncOwningClientToServer called on server."); return; }
        // On a host, the command runs directly without being serialized.
        if (isServer) { Cmd_SyncOwningClientToServer(state); return; }
        NetworkWriter writer = new NetworkWriter();
        // The header is written first, then the packed command id, the netId and the state; the
        // receiving side reads in the same order.
        writer.Write((short) 0);
        writer.Write((short) 5);
        writer.WritePackedUInt32((uint) kCmdCmd_SyncOwningClientToServer);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        WriteVehicleNetState(writer, state);
        SendCommandInternal(writer, 1, "Cmd_SyncOwningClientToServer");
    }

    public void CallRpc_SyncServerToNonOwningClients(VehicleNetState state) {
        if (!NetworkServer.active) { Debug.LogError("RPC Function Rpc_SyncServerToNonOwningClients called on client."); return; }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short) 0);
        writer.Write((short) 2);
        writer.WritePackedUInt32((uint) kRpcRpc_SyncServerToNonOwningClients);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        WriteVehicleNetState(writer, state);
        SendRPCInternal(writer, 1, "Rpc_SyncServerToNonOwningClients");
    }

    /// <summary>
    /// Field order must match ReadVehicleNetState exactly, because the reader consumes values in
    /// sequence.
    /// </summary>
    static void WriteVehicleNetState(NetworkWriter writer, VehicleNetState state) {
        writer.Write(state.ServerTime); writer.Write(state.Pos); writer.Write(state.Rot); writer.Write(state.LinVelo);
        writer.Write(state.AngVelo); writer.Write(state.AimPos); writer.Write(state.Drive);
    }

    static VehicleNetState ReadVehicleNetState(NetworkReader reader) {
        return new VehicleNetState {
            ServerTime = reader.ReadSingle(), Pos = reader.ReadVector3(), Rot = reader.ReadVector3(), LinVelo = reader.ReadVector3(),
            AngVelo = reader.ReadVector3(), AimPos = reader.ReadVector3(), Drive = reader.ReadBoolean()
        };
    }

    /// <summary>
    /// Registers the Invoke handlers under the same ids used by the Call methods, so incoming
    /// messages reach the right method.
    /// </summary>
    static VehicleNetSync() {
        RegisterCommandDelegate(typeof(VehicleNetSync), kCmdCmd_SyncOwningClientToServer, InvokeCmdCmd_SyncOwningClientToServer);
        RegisterRpcDelegate(typeof(VehicleNetSync), kRpcRpc_SyncServerToNonOwningClients, InvokeRpcRpc_SyncServerToNonOwningClients);
        NetworkCRC.RegisterBehaviour("VehicleNetSync", 0);
    }
    #endregion
}
