/*
 * Debug controller for the vehicle lab scene. Holding the right mouse button orbits the camera
 * relative to where the drag began, hides the drive panel and stops driving. Releasing the button
 * shows the panel again, and the scroll wheel zooms. Jump1 kicks the driven vehicle upward, and
 * CalculateGroundDist measures and draws a downward ray to the world's horizontal plane through
 * the origin.
 */
using UnityEngine;
using EdyCommonTools;

public partial class VehicleLabBotsUI : MonoBehaviour
{
    public VehicleDrive Drive;
    public VehicleAim Aim;
    public VehicleLabCamera cam;
    Vector2 m_orbitStartAngle;
    Vector3 m_orbitStartMousePos;
    public GameObject DrivePanel;

    public float AngleRateH = 1f;
    public float AngleRateV = 1f;

    public float JumpImpulse = 100f;

    public float CalculateGroundDist(Vector3 pivotInWorld)
    {
        // Casts along this object's own down axis, not the pivot owner's, onto the plane through
        // the world origin with an up normal. The fraction returned by the unshown Geom helper is
        // both the value returned and the length used for the debug line.
        float fracAlongDir = Geom.RayFracToPlane(
            pivotInWorld, -transform.up,
            Vector3.zero, Vector3.up);

        Vector3 intersection = pivotInWorld + (-transform.up) * fracAlongDir;
        DebugRender.DrawLine(pivotInWorld, intersection, Color.white, 5f, 0f);
        return fracAlongDir;
    }

    void Update()
    {
        Drive.gameObject.SetActive(true);

        if (Input.GetMouseButtonDown(1))
        {
            // The angles and mouse position are captured at the press so that each frame's drag is
            // applied to these start values rather than accumulated.
            m_orbitStartAngle.x = cam.AngleH;
            m_orbitStartAngle.y = cam.AngleV;
            m_orbitStartMousePos = Input.mousePosition;
        }

        if (Input.GetMouseButton(1))
        {
            Vector3 diff = Input.mousePosition - m_orbitStartMousePos;
            cam.AngleH = m_orbitStartAngle.x + diff.x * AngleRateH;
            // Screen y grows upward, so the delta is subtracted. With AngleRateV 1, dragging up 20
            // pixels lowers AngleV by 20 degrees.
            cam.AngleV = m_orbitStartAngle.y - diff.y * AngleRateV;
            DrivePanel.SetActive(false);
            // Driving is switched off on every frame that the orbit button is held.
            Drive.Drive = false;
        }
        else
        {
            DrivePanel.SetActive(true);
        }

        // A positive scroll (wheel up) pulls the camera closer by one unit per notch.
        cam.Distance -= Input.mouseScrollDelta.y;
    }

    public void Jump1()
    {
        Rigidbody rb = Drive.GetComponent<Rigidbody>();
        rb.AddForce(Vector3.up * JumpImpulse, ForceMode.Impulse);
    }
}
