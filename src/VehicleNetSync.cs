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

		int startStateSize = Marshal.SizeOf(typeof(VehicleNetState));
		int updatesPerSec = Mathf.RoundToInt(1.0f / m_updateInterval);
		BytesPerSecond = startStateSize * updatesPerSec;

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
			return SceneProxy != null && SceneProxy.TimeSync != null ? SceneProxy.TimeSync.GetServerTimeFromLocalTime() : 0;
		}
	}

	void SyncOwningClientToServer()
    {
		var rb = GetComponent<Rigidbody> ();

		m_netState.ServerTime = ServerTime;
		m_netState.Pos = rb.position;
		m_netState.Rot = rb.rotation.eulerAngles;  
		m_netState.LinVelo = rb.velocity;  
		m_netState.AngVelo = rb.angularVelocity;
		m_netState.AimPos = aim.Pos;
		m_netState.Drive = drive.Drive;

		Cmd_SyncOwningClientToServer (m_netState);
	}

	[Command(channel = 1)]
	void Cmd_SyncOwningClientToServer( VehicleNetState state ) 
	{
		Rpc_SyncServerToNonOwningClients (state);
	}

	[ClientRpc(channel = 1)]
	void Rpc_SyncServerToNonOwningClients( VehicleNetState state)
	{ 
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
		Vector3 pos = Vector3.Lerp(rb.position, state.Pos, Mathf.Clamp01(Time.deltaTime/m_updateInterval));
    	Quaternion rot = Quaternion.Lerp(rb.rotation, q, Mathf.Clamp01(Time.deltaTime/m_updateInterval));
    	rb.MovePosition(pos);
    	rb.MoveRotation(rot);
    	rb.velocity = state.LinVelo;
    	rb.angularVelocity = state.AngVelo;
    	aim.Pos = state.AimPos;
    	drive.Drive = state.Drive;
    }
}
