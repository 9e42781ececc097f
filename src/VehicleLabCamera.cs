/*
 * Places the camera on an orbit around Target every frame from the yaw AngleH, the pitch AngleV
 * and Distance, and keeps it aimed at the target.
 */
using UnityEngine;

public class VehicleLabCamera : MonoBehaviour
{
    public Transform Target;
    public float AngleH;
    public float AngleV = 45f;
    public float Distance = 20f;

    void Update()
    {
        Quaternion rot = Quaternion.AngleAxis(AngleH, Vector3.up) * Quaternion.AngleAxis(AngleV, Vector3.right);
        // With AngleH 0, AngleV 45 and Distance 20, the offset is about (0, 14.1, -14.1): behind
        // and above the target.
        Vector3 dirToTarget = rot * Vector3.back * Distance;
        transform.rotation = Quaternion.LookRotation(-dirToTarget, Vector3.up);
        transform.position = Target.position + dirToTarget;
    }
}
