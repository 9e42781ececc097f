/*
 * Drops a skin part from its rest position along the vehicle's down axis by the measured distance
 * to the ground, like a suspended wheel. Extending toward the ground is smoothed, while pulling
 * back up is immediate.
 */
using UnityEngine;
using EdyCommonTools;

public partial class VehicleSkinSuspended : MonoBehaviour
{
    VehicleDrive m_drive;
    float m_dist;
    Vector3 m_originInVehicle;
    void Start()
    {
        m_drive = this.GetComponentInParent<VehicleDrive>();
        if (!m_drive)
            return;

        // The rest position is stored in vehicle space, so it follows the body when rebuilt in
        // world space each frame.
        m_originInVehicle = m_drive.transform.InverseTransformPoint(transform.position);
        m_dist = 0;
    }

    void Update()
    {
        if (!m_drive)
            return;

        Vector3 originInWorld = m_drive.transform.TransformPoint(m_originInVehicle);
        float groundDist = m_drive.CalculateGroundDist(originInWorld);

        // Negative distances are clamped so that the part never rises above its rest position.
        if (groundDist < 0)
        {
            groundDist = 0;
        }

        if (groundDist > m_dist)
        {
            // Extending is smoothed with a factor of deltaTime / 0.1, about 0.17 per frame at 60
            // fps. A shorter distance snaps at once, so the part never sinks through the ground.
            m_dist = Mathf.Lerp(m_dist, groundDist, Time.deltaTime / 0.1f);
        }
        else
        {
            m_dist = groundDist;
        }

        transform.position = originInWorld - m_drive.transform.up * m_dist;
    }
}
