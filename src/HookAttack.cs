/*
 * Fires a grappling hook from a vehicle and pulls the shooter toward the vehicle it catches. Start
 * picks the nearest other racing vehicle within 80 degrees of the hook's forward axis. Update then
 * extends HookEnd along local z, stops the caught vehicle, accelerates the shooter toward it and
 * draws the rope from this object to HookEnd. The hook destroys itself when it strikes non-vehicle
 * geometry, reaches full range with no target, or the shooter closes in.
 */
using UnityEngine;

public partial class HookAttack : MonoBehaviour
{
	public LineRenderer HookLine;
	public LayerMask HookLayerMask;
	public Transform HookStart;
	public Transform HookEnd;

	private VehicleDrive m_shooter;
	private GameObject m_target;

	private ActiveVehiclesTracker m_vehiclesTracker;
	/// <summary>
	/// Starts at the largest float so the first vehicle that passes the angle test becomes the
	/// target.
	/// </summary>
	private float m_curDistToNearestVehicle = float.MaxValue;
	private bool m_hasHooked;
	private Rigidbody m_rigidBody;

	public float ProjectileSpeed = 10;
	public float ProjectileRange = 20;

	private void Start()
	{
		HookLine.startWidth = transform.parent.localScale.x / 2;
		HookLine.endWidth = transform.parent.localScale.x / 2;

		HookEnd.transform.localPosition = Vector3.zero;
		m_shooter = GetComponentInParent<VehicleDrive>();

		m_rigidBody = m_shooter.GetComponent<Rigidbody>();

		LineRenderer line = gameObject.GetComponent<LineRenderer>();

		line.startWidth = 0.1f;
		line.endWidth = 0.1f;

		m_vehiclesTracker = FindObjectOfType<ActiveVehiclesTracker>();

		if (m_vehiclesTracker)
		{
			foreach (GameObject veh in m_vehiclesTracker.AllRacingVehicles)
			{
				Vector3 dirToVeh = veh.transform.position - transform.position;
				float curAngleToVeh = Vector3.Angle(dirToVeh, transform.forward);

				// If no vehicle qualifies, m_target stays null and Update takes the miss path
				// below.
				if (curAngleToVeh < 80 && veh != m_shooter.gameObject)
				{
					float currentDistance = Vector3.Distance(transform.position, veh.transform.position);

					if (currentDistance < m_curDistToNearestVehicle)
					{
						m_curDistToNearestVehicle = currentDistance;
						m_target = veh.gameObject;
					}
				}
			}
		}
	}

	private void Update()
	{
		float maxHookDistance = Vector3.Distance(HookStart.transform.position, HookEnd.transform.position);
		// The ray is as long as the current rope, so it grows as HookEnd extends. Colliders under
		// a VehicleDrive are ignored.
		if (Physics.Raycast(HookStart.transform.position, HookStart.transform.TransformDirection(Vector3.forward), out RaycastHit hit, maxHookDistance, HookLayerMask.value) && !hit.collider.GetComponentInParent<VehicleDrive>())
		{
			Debug.Log("Hook destroyed by: " + hit.collider.name);
			Destroy(gameObject);
		}
		if (m_target)
		{
			float distToTarget = Vector3.Distance(m_target.transform.position, HookEnd.transform.position);
			transform.LookAt(m_target.transform);
			float distanceFactor = 1 / distToTarget;

			// The catch radius is the target's world x scale: at scale 2 the hook latches under 2
			// units. m_hasHooked never clears, so the pull repeats every frame.
			if (distToTarget < m_target.transform.lossyScale.x)
			{
				m_target.GetComponent<VehicleDrive>().DriveForce = 0;
				m_hasHooked = true;
			}

			if (m_hasHooked)
			{
				HookEnd.transform.position = m_target.transform.position;
				Vector3 force = (m_target.transform.position - m_shooter.transform.position).normalized;
				m_rigidBody.AddForce(force * 15f, ForceMode.Acceleration);

				float distToShooter = Vector3.Distance(m_shooter.transform.position, m_target.transform.position);

				// The release distance is three times the shooter's x scale, for example 6 units
				// at scale 2.
				if (distToShooter < m_shooter.transform.lossyScale.x * 3f)
				{
					m_target.GetComponent<VehicleDrive>().DriveForce = 6;
					Destroy(gameObject);
				}
			}
			else
			{
				HookEnd.transform.localPosition = Vector3.MoveTowards(HookEnd.transform.localPosition, new Vector3(HookEnd.transform.localPosition.x, HookEnd.transform.localPosition.y, ProjectileRange), Time.deltaTime * ProjectileSpeed);
			}
		}
		else
		{
			// HookEnd moves ProjectileSpeed units per second toward z = ProjectileRange, so at 10
			// and 20 it reaches full range in 2 seconds. MoveTowards lands exactly on the goal,
			// which lets the equality test below succeed.
			HookEnd.transform.localPosition = Vector3.MoveTowards(HookEnd.transform.localPosition, new Vector3(HookEnd.transform.localPosition.x, HookEnd.transform.localPosition.y, ProjectileRange), Time.deltaTime * ProjectileSpeed);

			if (HookEnd.transform.localPosition.z == ProjectileRange)
			{
				Destroy(gameObject);
			}
		}
		HookLine.SetPosition(0, transform.position);
		HookLine.SetPosition(1, HookEnd.transform.position);
	}
}
