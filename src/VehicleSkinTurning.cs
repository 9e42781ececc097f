/*
 * Steers a part such as a front wheel toward the drive's aim direction. Start inserts a new parent
 * GameObject between this part and its old parent, keeping the pose unchanged. Update turns that
 * parent about its local up by the signed angle between the aim and the vehicle's forward, clamps
 * it to MaxWheelAngle and eases toward it.
 */
using UnityEngine;
using EdyCommonTools;


public partial class VehicleSkinTurning : MonoBehaviour
{
    public float MaxWheelAngle = 45f;
    public bool Inverse;

    private VehicleDrive m_drive;
    private Quaternion m_startRot;
    private GameObject m_parent;

    void Start ()
    {
        m_drive = this.GetComponentInParent<VehicleDrive>();
        if (!m_drive)
            return;

        // Rotating the inserted parent leaves this object's own local rotation free, for example
        // for a rolling script.
        m_parent = new GameObject();
        m_parent.name = this.gameObject.name + "(TurningParent)";
        m_parent.transform.position = this.transform.position;
        m_parent.transform.rotation = this.transform.rotation;
        m_parent.transform.parent = this.transform.parent;
        this.transform.parent = m_parent.transform;

        // The parent's rest rotation is the base that each steer angle is applied on top of.
        m_startRot = m_parent.transform.localRotation;
	}

    void OnDisable()
    {
    }

    void Update ()
    {
        if (!m_drive)
            return;

        // s = sin θ
        // θ = arcsin ( s )
        // s = (a×b) · n
        // θ = asin( (a×b) · n )
        Vector3 a = Vector3.Cross(m_drive.aim.Dir, m_drive.transform.forward);
        // Clamping keeps Asin defined when rounding pushes the dot product just past 1. An aim 30
        // degrees off the forward direction gives s = ±0.5 and theta = ±30.
        float s = Mathf.Clamp(Vector3.Dot(a, m_drive.transform.up), -1f, 1f);
        float theta = Mathf.Asin(s) * Mathf.Rad2Deg;
        if (Inverse == false)
        {
            theta = -theta;
        }

        // Asin never exceeds 90 degrees, so an aim behind the vehicle folds back toward a smaller
        // angle before this clamp.
        theta = Mathf.Clamp(theta, -MaxWheelAngle, +MaxWheelAngle);
        Quaternion targetRot = Quaternion.AngleAxis(theta, Vector3.up);
        targetRot *= m_startRot;

        // Eases toward the target with a factor of deltaTime / 0.1 instead of snapping.
        targetRot = Quaternion.Lerp(m_parent.transform.localRotation, targetRot, Time.deltaTime / 0.1f);
        m_parent.transform.localRotation = targetRot;
    }
}
