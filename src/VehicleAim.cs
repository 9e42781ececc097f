/*
 * Works out each frame where a vehicle aims, as a flat direction and a 0-to-1 distance fraction.
 * Local, single-player and AI vehicles run CalculateAim: it eases the aim-plane normal toward the
 * ground, takes an aim point from AIControl or the VehicleDrive mode, then projects that point
 * onto the plane. Remote vehicles only rederive Dir from the Pos last assigned.
 */
using UnityEngine;

public partial class VehicleAim : MonoBehaviour {
	public VehicleNetSync net;
	public LayerMask AimLayers;
	public float MaxAimDistance = 100.0f;
	public float AimDistMin = 1.0f;
	public float AimDistMax = 4.0f;
	public float AimDistToSpeedCurve = 1.0f;
	public float TurnTableRate = 1.0f;
	public float JoystickMagnitude = 10.0f;

	private Camera m_aimCamera;
	private Joystick m_joystick;

	private bool  m_aimValid = false;
	private float m_aimDist = 0.0f;
	private float m_aimDistFrac = 0.0f;
	private Vector3 m_aimPos;
	private Vector3 m_aimDir;
	private Vector3 m_aimPlaneNormal = Vector3.up;
	private Vector3 m_startScreenPos;
	public float GroundDist;

	public float m_startAngle = 0.0f;

	public Camera AimCamera {
		get {
			if(!m_aimCamera) {
				m_aimCamera = Camera.main;
			}
			return m_aimCamera;
		}
	}

	VehicleDrive Drive {
		get {
			return GetComponent<VehicleDrive>();
		}
	}

	public Joystick DriveJoystick {
		get {
			if(!m_joystick) {
				m_joystick = FindObjectOfType<Joystick>();
			}
			return m_joystick;	
		}
	}

	public QuickplaySlot Slot {
		get {
			return QuickplaySlot.GetMatchSlot(this);
		}
	}
	
	LocalPlayerProxy SceneProxy {
		get {
			return Drive.SceneProxy;
		}
	}
	
	public bool IsValid {
		get {
			return m_aimValid;
		}
	}
	
	public Vector3 Dir {
		get {
			return m_aimDir;
		}
	}
	
	public Vector3 PlaneNormal {
		get {
			return m_aimPlaneNormal;
		}
	}
	
	public float DistFrac {
		get {
			return m_aimDistFrac;
		}
	}
	
	public Vector3 Pos {
		get {
			return m_aimPos;
		}
		set {
			m_aimPos = value;
		}
	}
	
	/// <summary>
	/// Blends the flattened ground normal toward world up by the normal's y, so level ground gives
	/// up and slopes lean it sideways; for example, hit normal (0.6, 0.8, 0) blends to (0.2, 0.8,
	/// 0). With no hit within 10 units the target is up.
	/// </summary>
	void CalculateAimPlane() {
		Vector3 desiredNormal = Vector3.up;
		
		RaycastHit hit;
		if(Physics.Raycast(transform.position, -transform.up, out hit, 10.0f, AimLayers)) {
			GroundDist = Vector3.Distance(transform.position, hit.point);
			float slopeFrac = hit.normal.y / 1.0f;
			Vector3 hitNormalFlat = hit.normal;
			hitNormalFlat.y = 0.0f;
			hitNormalFlat.Normalize();
			desiredNormal = Vector3.Lerp(hitNormalFlat, Vector3.up, slopeFrac);
		}
		
		// Eases rather than snaps: at 50 fps t is 0.02 / 0.1 = 0.2, and frames of 0.1 s or longer
		// snap fully.
		m_aimPlaneNormal = Vector3.Lerp(m_aimPlaneNormal, desiredNormal, Time.deltaTime / 0.10f);
	}

	public static bool UseMouse { get { return false; } }

	/// <summary>
	/// UseMouse is false, so this is the viewport-centre ray.
	/// </summary>
	Ray GetPlayerAimRay() {
		if(UseMouse) {
			return AimCamera.ScreenPointToRay(Input.mousePosition);
		}
		else {
			return AimCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
		}
	}

	/// <summary>
	/// Holding shifts the yaw recorded at press by minus the horizontal drag times TurnTableRate
	/// (start 90, drag 50 px, rate 1: 40 degrees); otherwise the current yaw is used. The point
	/// sits 2 units out along that yaw.
	/// </summary>
	void CalculateTurnTableAimPos() {
		bool inputStarting = false;
		bool inputHolding = false;
		Vector3 inputPos = Vector3.zero;
		float localAngle = 0.0f;

		if(UseMouse) {
			inputStarting = UnityEngine.Input.GetMouseButtonDown(0);
			inputHolding = UnityEngine.Input.GetMouseButton(0);
			inputPos = UnityEngine.Input.mousePosition;
		}
		else if(Input.touchCount > 0) {
			inputStarting = (UnityEngine.Input.touches[0].phase == TouchPhase.Began);
			inputHolding = (UnityEngine.Input.touches[0].phase == TouchPhase.Moved) || (UnityEngine.Input.touches[0].phase == TouchPhase.Stationary);
			inputPos = UnityEngine.Input.touches[0].position;
		}
		else {
			inputStarting = false;
			inputHolding = false;
		}
		
		if(inputStarting) {
			m_startScreenPos = inputPos;
			m_startAngle = transform.eulerAngles.y;
		}

		if(inputHolding) {
			Vector3 delta = inputPos - m_startScreenPos;
			float movementX = delta.x;
			localAngle = m_startAngle - movementX * TurnTableRate;
		}
		else {
			localAngle = transform.eulerAngles.y;
		}

		Quaternion rot = Quaternion.AngleAxis(localAngle, Vector3.up);
		Vector3 dir = rot * Vector3.forward;
		m_aimPos = transform.position + dir * 2.0f;
	}

	bool CalculatePlayerAimPos() {
		if(!AimCamera) {
			return false;
		}
		
		Ray aimRay = GetPlayerAimRay();
		Plane aimPlane = new Plane(m_aimPlaneNormal, transform.position);
		float rayDist;
		if(false == aimPlane.Raycast(aimRay, out rayDist)) {
			return false;
		}
		
		m_aimPos = aimRay.origin + aimRay.direction * rayDist;
		return true;
	}

	void CalculateAim() {
		// Cleared first so each early return leaves the aim invalid; the plane is then updated
		// because the camera and touch paths intersect it.
		m_aimValid = false;

		CalculateAimPlane();

		// AIControl overrides the mode. CameraAim and Lab both reach the last branch, the only one
		// that aborts; Joystick and Touch keep the old point when they get no input.
		AIControl aiControl = GetComponent<AIControl>();
		if(aiControl != null) {
			m_aimPos = aiControl.AimPos();
		}
		else if (Drive.m_mode == VehicleDrive.Mode.Joystick) 
		{
			CalculateJoystickAimPos();
		}
		else if (Drive.m_mode == VehicleDrive.Mode.TurnTable) 
		{
			CalculateTurnTableAimPos();
		}
		else if(Drive.m_mode == VehicleDrive.Mode.Touch) {
			CalculateTouchAimPos();
		}
		else {
			bool success = CalculatePlayerAimPos();
			if(!success) {
				return;
			}
		}

		Vector3 aimDirPreFlat = m_aimPos - transform.position;
		// Drops the offset along the plane normal; a point straight above or below the vehicle
		// leaves nothing, so the aim stays invalid.
		Vector3 normalComponent = m_aimPlaneNormal * Vector3.Dot(m_aimPlaneNormal, aimDirPreFlat);
		Vector3 horizontalComponent = aimDirPreFlat - normalComponent;
		if(horizontalComponent.magnitude == 0.0f) {
			return;
		}

		m_aimDir = horizontalComponent.normalized;
		m_aimDist = Vector3.Distance(transform.position, m_aimPos);
		// The 3D distance is mapped from [AimDistMin, AimDistMax] onto 0..1, then curved: with 1
		// and 4, distance 2.5 gives 0.5, or 0.25 with exponent 2.
		m_aimDistFrac = Mathf.Pow(Mathf.Clamp01((m_aimDist - AimDistMin) / (AimDistMax - AimDistMin)), AimDistToSpeedCurve);
		m_aimValid = true;
	}

	void CalculateJoystickAimPos()
	{
		if(!AimCamera || !DriveJoystick) {
			return;
		}
		
		// A centred stick puts the point on the vehicle, which CalculateAim rejects as having no
		// horizontal offset.
		Vector3 dir = AimCamera.transform.right * DriveJoystick.Horizontal + AimCamera.transform.forward * DriveJoystick.Vertical;
		m_aimPos = transform.position + dir * JoystickMagnitude;
	}
	
	void CalculateTouchAimPos()
	{
		if(!AimCamera) {
			return;
		}
		
		if(Application.isEditor) {
			if(Input.GetMouseButton(0)) {
				Ray aimRay = GetPlayerAimRay();
				Plane aimPlane = new Plane(m_aimPlaneNormal, transform.position);
				float rayDist;
				if(aimPlane.Raycast(aimRay, out rayDist)) {
					m_aimPos = aimRay.origin + aimRay.direction * rayDist;
				}
			}
		}
		else {
			// Each moving touch recasts, so the last one in index order wins; stationary touches
			// keep the old point.
			for (int i = 0; i < Input.touchCount; ++i) {
				if (Input.GetTouch(i).phase == TouchPhase.Moved) 
				{
					Ray aimRay = AimCamera.ScreenPointToRay(Input.GetTouch(i).position);
					Plane aimPlane = new Plane(m_aimPlaneNormal, transform.position);
					float rayDist;
					if(aimPlane.Raycast(aimRay, out rayDist)) {
						m_aimPos = aimRay.origin + aimRay.direction * rayDist;
					}
				}
			}
		}
	}
	
	void Update() {
		bool isAI = GetComponent<AIControl>() != null;
		
		if(Drive.IsLocalOrSinglePlayer || isAI) {
			CalculateAim();
		}
		else {
			// Dir here is not flattened, and IsValid and DistFrac keep their earlier values.
			Vector3 aimDirPreFlat = m_aimPos - transform.position;
			m_aimDir = aimDirPreFlat.normalized;
		}
	}
}
