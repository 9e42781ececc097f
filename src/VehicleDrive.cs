/*
 * Drives a rigidbody vehicle on four VehicleSuspension points. The control mode comes from the
 * inspector or, in Awake, from the saved profile; OnEnable lays out the colliders and suspension
 * points from the separation and radius settings. Each FixedUpdate lowers the centre of mass with
 * ground distance, adds extra gravity, and while driving passes VehicleAim's direction, scaled by
 * DistFrac, to every suspension as drive and turn force. Drive changes through DrivePressed and
 * DriveReleased on local vehicles, or through the public setter.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody))]
public class VehicleDrive : MonoBehaviour {
	public float GravityMultiplier = 1.0f;
	
	public float DriveForce = 6.0f;
	public float TurnForce = 5.0f;
	public float DriftDrag = 0.6f;
	public float DriveDrag = 0.3f;
	public float BounceDrag = 1.0f;
	public float CompressionForce = 5.0f;
	
	public enum Mode {
		CameraAim,
		TurnTable,
		Lab,
		Joystick,
		Touch
	}
	
	public Mode m_mode;
	
	public bool SetSavedDriveMode = false;

	float m_bonusDriveForce = 0.0f;
	
	public VehicleAim aim;
	public VehicleNetSync net;
	public VehicleLapProgress progress;
	
	public LayerMask SuspensionCastLayers;
	public float SuspensionLength;
	public float SuspensionRadius;
	float m_COMOffsetDown = 0.3f;
	public float SuspensionSideSeparation = 0.5f;
	public float SuspensionFwdSeparation = 0.8f;
	
	public float BonusDriveForce { get { return m_bonusDriveForce; } set { m_bonusDriveForce = value; } }
	
	public CapsuleCollider ColliderCapsuleFwd;
	public CapsuleCollider ColliderCapsuleBwd;
	public CapsuleCollider ColliderCapsuleLft;
	public CapsuleCollider ColliderCapsuleRgt;
	
	public VehicleSuspension SuspensionFwdLft;
	public VehicleSuspension SuspensionFwdRgt;
	public VehicleSuspension SuspensionBwdLft;
	public VehicleSuspension SuspensionBwdRgt;
	
	public float Velocity = 12;
	
	QuickplaySlot Slot {
		get {
			return QuickplaySlot.GetMatchSlot(this);
		}
	}
	
	VehicleLapProgress LapProgress {
		get {
			return GetComponent<VehicleLapProgress>();
		}
	}
	
	public const string SingleplayerVehicleTag = "SingleplayerVehicle";
	LocalPlayerProxy m_localPlayerProxy;
	public LocalPlayerProxy SceneProxy {
		get {
			if(!m_localPlayerProxy) {
				m_localPlayerProxy = FindObjectOfType<LocalPlayerProxy>();
			}
			return m_localPlayerProxy;
		}
	}
	
	public void SetFreeMode() {
		m_mode = Mode.CameraAim;
	}
	
	public void SetFixedMode() {
		m_mode = Mode.Lab;
	}

	public void SetJoystickMode() {
		m_mode = Mode.Joystick;
	}

	public void SetCameraAimMode() {
		m_mode = Mode.CameraAim;
	}

	public void SetTouchAimMode() {
		m_mode = Mode.Touch;
	}

	/// <summary>
	/// A match slot decides when one exists; otherwise only the singleplayer tag makes the vehicle
	/// local.
	/// </summary>
	public bool IsLocalOrSinglePlayer {
		get {
			if(Slot) {
				return Slot.IsLocalOrSinglePlayer;
			}
			else if(gameObject.tag == SingleplayerVehicleTag) {
				return true;
			}
			else {
				return false;
			}
		}
	}
	
	void Awake() {
		if (SetSavedDriveMode && SceneProxy && SceneProxy.LocalPlayerProfile)
		{
			// Compared against enum names; TurnTable, Lab or an unknown string leave the inspector
			// mode.
			string savedValue = SceneProxy.LocalPlayerProfile.DriveMode;
			Debug.Log("SavedValue: " + savedValue + " ModeStick: " + Mode.Joystick.ToString());
			
            if(savedValue == Mode.Joystick.ToString()) {
                m_mode = Mode.Joystick;
            }
            else if(savedValue == Mode.CameraAim.ToString()) {
                m_mode = Mode.CameraAim;
            }
            else if(savedValue == Mode.Touch.ToString()) {
                m_mode = Mode.Touch;
            }
		}
	}
	
	int m_simulationCount = 0;
	void OnEnable() {
		m_simulationCount = 0;
		Setup();
	}
	
	void Setup() {
		// Direction 0 lays the capsule along local X and 2 along Z. The front and back capsules
		// span the width plus one diameter (separation 0.5, radius 0.2: 0.9), the side ones span
		// the length plus one diameter, and all are raised by the radius.
		ColliderCapsuleFwd.direction = 0;
		ColliderCapsuleFwd.height = 1.0f;
		ColliderCapsuleFwd.transform.localPosition = new Vector3(0.0f, SuspensionRadius, SuspensionFwdSeparation * 0.5f);
		ColliderCapsuleFwd.transform.localScale = new Vector3(SuspensionSideSeparation + SuspensionRadius * 2.0f, SuspensionRadius * 2.0f, SuspensionRadius * 2.0f);
		
		ColliderCapsuleBwd.direction = 0;
		ColliderCapsuleBwd.height = 1.0f;
		ColliderCapsuleBwd.transform.localPosition = new Vector3(0.0f, SuspensionRadius, -SuspensionFwdSeparation * 0.5f);
		ColliderCapsuleBwd.transform.localScale = new Vector3(SuspensionSideSeparation + SuspensionRadius * 2.0f, SuspensionRadius * 2.0f, SuspensionRadius * 2.0f);
		
		ColliderCapsuleLft.direction = 2;
		ColliderCapsuleLft.height = 1.0f;
		ColliderCapsuleLft.transform.localPosition = new Vector3(-SuspensionSideSeparation * 0.5f, SuspensionRadius, 0.0f);
		ColliderCapsuleLft.transform.localScale = new Vector3(SuspensionRadius * 2.0f, SuspensionRadius * 2.0f, SuspensionFwdSeparation + SuspensionRadius * 2.0f);
		
		ColliderCapsuleRgt.direction = 2;
		ColliderCapsuleRgt.height = 1.0f;
		ColliderCapsuleRgt.transform.localPosition = new Vector3(SuspensionSideSeparation * 0.5f, SuspensionRadius, 0.0f);
		ColliderCapsuleRgt.transform.localScale = new Vector3(SuspensionRadius * 2.0f, SuspensionRadius * 2.0f, SuspensionFwdSeparation + SuspensionRadius * 2.0f);
		
		// Suspension points sit at the four corners, half a separation out on each axis, at the
		// vehicle's origin height.
		SuspensionFwdLft.transform.localPosition = new Vector3(-SuspensionSideSeparation * 0.5f, 0.0f, SuspensionFwdSeparation * 0.5f);
		SuspensionFwdRgt.transform.localPosition = new Vector3(SuspensionSideSeparation * 0.5f, 0.0f, SuspensionFwdSeparation * 0.5f);
		SuspensionBwdLft.transform.localPosition = new Vector3(-SuspensionSideSeparation * 0.5f, 0.0f, -SuspensionFwdSeparation * 0.5f);
		SuspensionBwdRgt.transform.localPosition = new Vector3(SuspensionSideSeparation * 0.5f, 0.0f, -SuspensionFwdSeparation * 0.5f);
	}
	
	bool m_drive = false;
	public bool Drive {
		get {
			return m_drive;
		}
		set {
			m_drive = value;
		}
	}

	public void DrivePressed() {
		if(!IsLocalOrSinglePlayer) {
			Debug.LogWarning(gameObject.name + ".DrivePressed() unexpected on remote player!");
			return;
		}
		m_drive = true;
	}
	
	public void DriveReleased() {
		if(!IsLocalOrSinglePlayer) {
			Debug.LogWarning(gameObject.name + ".DrivePressed() unexpected on remote player!");
			return;
		}
		m_drive = false;
	}
	
	
	/// <summary>
	/// Scales only the velocity part along axis, which is assumed to be unit length. Example:
	/// velocity (3, 0, 4), axis (0, 0, 1), drag 0.5 and dt 0.02 turn the 4 into 3.96, giving (3, 0,
	/// 3.96).
	/// </summary>
	public static Vector3 ApplyDirectionalDrag(Vector3 velo, Vector3 axis, float drag, float dt) {
		float flowComponent = Vector3.Dot(velo, axis);
		Vector3 normalComponent = velo - flowComponent * axis;
		flowComponent *= (1.0f - drag * dt);
		velo = normalComponent + flowComponent * axis;
		return velo;
	}

	bool m_touchingGround = false;
	public bool TouchingGround { get { return m_touchingGround; }}

	float m_compressionFrac = 0.0f;
	public float CompressionFrac { get { return m_compressionFrac; } }
	
	void FixedUpdate() {
		if(SceneProxy != null && IsLocalOrSinglePlayer) {
			// Re-registers this vehicle with the scene proxy on every physics step.
			SceneProxy.LocalVehicle = gameObject;
		}

		Rigidbody body = GetComponent<Rigidbody>();

		if(m_mode == Mode.Lab && Drive) {
			// Lab mode sets velocity directly instead of using suspension forces.
			body.velocity = aim.Dir * aim.DistFrac * Velocity;
		}

		// Ground distance, clamped to 0..0.4, lowers the centre of mass below the origin.
		m_COMOffsetDown = Mathf.Clamp(CalculateGroundDist(transform.position), 0.0f, 0.4f);
		body.centerOfMass = Vector3.down * m_COMOffsetDown;
		body.AddForce(Physics.gravity * GravityMultiplier);
		
		m_touchingGround = false;
		m_compressionFrac = 0.0f;
		
		VehicleSuspension[] suspensions = GetComponentsInChildren<VehicleSuspension>();
		foreach(var sus in suspensions) {
			if(m_mode != Mode.Lab) {
				// Counts as started when there is no proxy or no race timer.
				bool raceStarted = !SceneProxy || !SceneProxy.LocalRaceTime || SceneProxy.LocalRaceTime.RaceStarted;
				
				if(Drive && aim.IsValid && raceStarted) {
					if(!Slot || !Slot.FinishedRace) {
						// Scaling by DistFrac means an aim point within AimDistMin of the vehicle
						// gives no force.
						sus.ApplyDriveForce(aim.Dir, (DriveForce + BonusDriveForce) * aim.DistFrac, TurnForce * aim.DistFrac);
					}
				}
			}
			if(sus.HasContact) {
				m_touchingGround = true;
			}
			m_compressionFrac += sus.CompressionFrac;
		}
		// CompressionFrac is the mean over all suspension children; TouchingGround is true if any
		// of them has contact.
		m_compressionFrac /= suspensions.Length;
	}
	
	/// <summary>
	/// Bilinearly blends the four suspension compressions at the position's forward and right
	/// offsets from the back-left point, normalised by the separations and clamped to the edges by
	/// Mathf.Lerp. The vehicle's centre gives the average of all four; with compression 0.25 and
	/// SuspensionLength 1 the result is 0.75.
	/// </summary>
	public float CalculateGroundDist(Vector3 position) {
		Vector3 bwdLft = position - SuspensionBwdLft.transform.position;
		float fwdComponent = Vector3.Dot(bwdLft, transform.forward) / SuspensionFwdSeparation;
		float rgtComponent = Vector3.Dot(bwdLft, transform.right) / SuspensionSideSeparation;
		float fwdComp = Mathf.Lerp(SuspensionFwdLft.CompressionFrac, SuspensionFwdRgt.CompressionFrac, rgtComponent);
		float bwdComp =  Mathf.Lerp(SuspensionBwdLft.CompressionFrac, SuspensionBwdRgt.CompressionFrac, rgtComponent);
		float comp = Mathf.Lerp(fwdComp, bwdComp, 1.0f - fwdComponent);
		float dist = (1.0f - comp) * SuspensionLength;
		return dist;
	}
}
