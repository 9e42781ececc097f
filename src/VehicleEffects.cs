/*
 * Each frame, reads the parent rigidbody's velocity and turns it into smoothed fractions for other
 * components to read. These cover forward speed, signed sideways drift, drift relative to the
 * intended drive velocity, and acceleration-based body wiggle. While airborne, drift is cut and
 * the drive fraction holds its last grounded value.
 */
using UnityEngine;

// This script is used for all visual effects, don't add more logic without moving it to this script
public partial class VehicleEffects : MonoBehaviour
{
	// Debug values
	[Header("Realtime Debug Values")]
	public float DriveVeloFrac;

	float DriftFracSigned;
	float DriftFrac;
	float Driftsign;
	float m_relDriftFrac;
	Vector3 m_relDriftDir;

	public Vector3 RelativeDriftDir {  get { return m_relDriftDir; } }
	public float RelativeDriftFrac { get { return m_relDriftFrac; } }

	float m_lastVelo;
	float m_groundVeloFrac;

	public float SidewayBodyWiggleFrac;
	public float BackAndForthBodyWiggleFrac;

	[Header("Velocity Thresholds")]
	public float DriveVeloMax = 16.0f;
	public float DriftVeloMax = 4.0f;


	[Header("Wiggle Smoothing")]
	public float FwdWiggleSmoothingDelay = 0.2f;
	public float SideWiggleSmoothingDelay = 0.1f;
	public float SideDriftMultiplier = 3.0f;


	public void OnEnable()
	{
		DriveVeloFrac = 0.0f;
		DriftFracSigned = 0.0f;
		DriftFrac = 0.0f;
		Driftsign = 0.0f;
	}

	public void OnDisable()
	{

	}

	public VehicleDrive drive 
	{
		get 
		{ 
			return GetComponentInParent<VehicleDrive>(); 
		}
	}

	public void Update ()
	{
		Rigidbody rigidBody = GetComponentInParent<Rigidbody>();
		var velocity = rigidBody.velocity;

		// Project on forward and right axes
		float forwardVelo = Vector3.Dot(transform.forward, velocity);
		float rightVelo = Vector3.Dot(transform.right, velocity);

		float targetDriveFrac = Mathf.Clamp01(forwardVelo/DriveVeloMax);
		float targetDriftFracSigned = Mathf.Clamp(rightVelo / DriftVeloMax, -1.0f, 1.0f);

		VehicleAim aim = GetComponentInParent<VehicleAim> ();
		// The relative drift is the difference between the real velocity and the velocity of
		// driving at DriveVeloMax along the aim direction. Its sideways part is scaled up so
		// lateral slip counts more. When driving exactly along aim.Dir at DriveVeloMax, dVel is
		// zero, so the direction and fraction are both zero.
		Vector3 driveVelocity = drive.Drive ? aim.Dir * DriveVeloMax : Vector3.zero;
		Vector3 dVel = velocity - driveVelocity;
		float surgeVelo = Vector3.Dot(transform.forward, dVel);
		float swayVelo = Vector3.Dot(transform.right, dVel);
		swayVelo *= SideDriftMultiplier;

		dVel = (transform.forward * surgeVelo) + (transform.right * swayVelo);
		float dMag = dVel.magnitude;
		// Guarding on zero magnitude avoids dividing by zero when there is no relative motion.
		m_relDriftDir = dMag > 0 ? dVel / dMag : Vector3.zero;
        m_relDriftFrac = Mathf.Clamp01(dMag / DriveVeloMax);
    
    	// In the air, particles get no drift, and drive smoothing targets the last grounded speed
    	// fraction instead of airborne speed.
    	if(!drive.TouchingGround )
    	{
    		m_relDriftFrac = 0.0f;
    		targetDriveFrac = m_groundVeloFrac;
    	}
    	else
    	{
    		m_groundVeloFrac = targetDriveFrac;
    	}

		// t = deltaTime/0.1 eases over about 0.1 seconds; Lerp clamps t, so a frame longer than
		// that snaps to the target.
		DriveVeloFrac = Mathf.Lerp(DriveVeloFrac, targetDriveFrac, Time.deltaTime/0.1f);
		DriftFracSigned = Mathf.Lerp (DriftFracSigned, targetDriftFracSigned, Time.deltaTime/0.1f);

		DriftFrac = Mathf.Abs(DriftFracSigned);
		Driftsign = Mathf.Sign(DriftFracSigned);

		// Acceleration wiggle
		float deltaV = (rigidBody.velocity.magnitude - m_lastVelo) / Time.deltaTime;
		m_lastVelo = rigidBody.velocity.magnitude;
		deltaV /= 5.0f;

		SidewayBodyWiggleFrac = Mathf.Lerp(SidewayBodyWiggleFrac, targetDriftFracSigned, Time.deltaTime/SideWiggleSmoothingDelay);
		BackAndForthBodyWiggleFrac = Mathf.Lerp(BackAndForthBodyWiggleFrac, deltaV, Time.deltaTime/FwdWiggleSmoothingDelay);
	}
}
