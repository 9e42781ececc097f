// A vehicle's physics and input state as VehicleNetSync sends it from the owning client to the others (blittable: its size feeds the bandwidth estimate).
using UnityEngine;

public struct VehicleNetState
{
    public float ServerTime;
    public Vector3 Pos;
    public Vector3 Rot;
    public Vector3 LinVelo;
    public Vector3 AngVelo;
    public Vector3 AimPos;
    public bool Drive;
}
