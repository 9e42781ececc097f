/*
 * Adds a vehicle descriptor's speed, grip and handling, scaled, to the parent drive's existing
 * force values once at start.
 */
using UnityEngine;

//MISSION UTILITY
//Sets the vehicle desciptor parameters
public class VehicleStats : MonoBehaviour {
    public VehicleDesc StatsDesc;
    private VehicleDrive m_drive;

    private void Start()
    {
        m_drive = GetComponentInParent<VehicleDrive>();
        // Additive, so SpeedParameter 3 raises DriveForce by 0.3 over whatever the drive already
        // had.
        m_drive.DriveForce += StatsDesc.SpeedParameter * 0.1f;
        m_drive.DriftDrag += StatsDesc.GripParameter * 0.025f;
        m_drive.TurnForce += StatsDesc.HandlingParameter * 0.1f;
    }
}
