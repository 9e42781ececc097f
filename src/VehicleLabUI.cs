/*
 * Drives a test scene around a vehicle: holding the right mouse button orbits the camera and hides
 * the drive panel, the scroll wheel zooms, and Jump1 throws the vehicle upward. Update runs every
 * frame and relies on the camera exposing its angles and distance as plain settable values.
 */
using UnityEngine;

public partial class VehicleLabUI : MonoBehaviour {
    private Vector2 m_orbitStartAngle;
    private Vector3 m_orbitStartMousePos;
    public GameObject DrivePanel;
    public VehicleDrive Drive;
    public VehicleAim Aim;
    public VehicleLabCamera cam;
    public float AngleRateH = 1;
    public float AngleRateV = 1;
    public float JumpImpulse = 100;

	/// <summary>
	/// Returns the ray fraction along the vehicle's down direction to the horizontal plane through
	/// the world origin, and draws the ray for debugging; the same fraction gives the drawn
	/// intersection point.
	/// </summary>
	public float CalculateGroundDist(Vector3 pivotInWorld) {
		float fracAlongDir = Geom.RayFracToPlane(pivotInWorld, -transform.up, Vector3.zero, Vector3.up);
		Vector3 intersection = pivotInWorld + -transform.up * fracAlongDir;
		DebugRender.DrawLine(pivotInWorld, intersection, Color.white, 5, 0);
		return fracAlongDir;
	}

    private void OnEnable()
    {
        Drive.gameObject.tag = "SingleplayerVehicle";
    }

    void Update () {
        Drive.gameObject.SetActive(true);

        // Angles and mouse position are captured once on press, so the orbit while held is
        // relative to that start rather than accumulated per frame.
        if (Input.GetMouseButtonDown(1))
        {
            m_orbitStartAngle.x = cam.AngleH;
            m_orbitStartAngle.y = cam.AngleV;
            m_orbitStartMousePos = Input.mousePosition;
        }

        if (Input.GetMouseButton(1))
        {
            Vector3 delta = Input.mousePosition - m_orbitStartMousePos;
            cam.AngleH = m_orbitStartAngle.x + delta.x * AngleRateH;
            // Vertical drag is subtracted so that moving the mouse up lowers AngleV.
            cam.AngleV = m_orbitStartAngle.y - delta.y * AngleRateV;
            DrivePanel.SetActive(false);
            Drive.Drive = false;
        }

        else if(!Input.GetMouseButton(1))
        {
            DrivePanel.SetActive(true);
        }

        // Zoom is clamped to 2..100; at distance 2 a scroll of +1 would give 1 and is held at 2.
        cam.Distance = Mathf.Clamp(cam.Distance - Input.mouseScrollDelta.y, 2, 100);
	}

    public void Jump1()
    {
        Rigidbody body = Drive.GetComponent<Rigidbody>();
        // An impulse changes velocity by JumpImpulse divided by mass, so 100 on a 50 kg body adds
        // 2 m/s upward.
        body.AddForce(Vector3.up * JumpImpulse, ForceMode.Impulse);
    }
}
