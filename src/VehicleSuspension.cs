/*
 * Simulates one suspension point of a vehicle. Each physics step it sphere-casts down from just
 * above its mount and turns the hit distance into a compression fraction. It pushes the body up
 * along its own up axis at the contact point in proportion to that compression, and applies
 * sideways, forward and vertical drag while grounded. ApplyDriveForce, called from outside, pushes
 * along this point's forward while grounded, blending between drive and turn forces by how far the
 * requested direction is off to the side.
 */
using UnityEngine;
using EdyCommonTools;

public partial class VehicleSuspension : MonoBehaviour
{
    public VehicleDrive Vehicle;
    public bool HasContact;
    public float CompressionFrac;
    public Vector3 ContactNormal;
    public Vector3 ContactPoint;

    void FixedUpdate()
    {
        float radius = Vehicle.SuspensionRadius;
        Vector3 down = -Vehicle.transform.up;
        // Starts the cast 1.1 radii above the mount, so the sphere never begins inside the ground
        // the mount already touches.
        Vector3 castPosition = transform.position - (down * radius * 1.1f);
        // The cast length is the suspension length plus the extra 0.1 radius of the raised start.
        float distance = Vehicle.SuspensionLength + (radius * 0.1f);
        RaycastHit hit;
        if (Physics.SphereCast(castPosition, radius, down, out hit, distance, Vehicle.SuspensionCastLayers))
        {
            // With a cast length of 1.1 and a hit at 0.55, compression is 0.5. A hit at 0 gives
            // full compression of 1.
            CompressionFrac = 1f - Mathf.Min(1f, hit.distance / distance);

            HasContact = true;
            ContactNormal = hit.normal;
        }
        else
        {
            CompressionFrac = 0f;
            HasContact = false;
            ContactNormal = Vector3.zero;
        }

        // With no hit, compression is 0, so the contact point sits at full extension and the
        // upward force below is zero.
        Vector3 contactPositionRay = castPosition + (down * distance * (1f - CompressionFrac));
        ContactPoint = contactPositionRay + (down * radius);


        Rigidbody rb = Vehicle.GetComponent<Rigidbody>();
        // Force is linear in compression and acts along this mount's up axis, at the contact
        // point.
        rb.AddForceAtPosition(Vehicle.CompressionForce * CompressionFrac * transform.up, ContactPoint);

        if (HasContact)
        {
            Vector3 vel = rb.velocity;
            // The drags are chained, each acting on the previous result. They are applied to the
            // whole body's velocity, not just this point's.
            vel = VehicleDrive.ApplyDirectionalDrag(vel, transform.right, Vehicle.DriftDrag, Time.fixedDeltaTime);
            vel = VehicleDrive.ApplyDirectionalDrag(vel, transform.forward, Vehicle.DriveDrag, Time.fixedDeltaTime);
            vel = VehicleDrive.ApplyDirectionalDrag(vel, transform.up, Vehicle.BounceDrag, Time.fixedDeltaTime);
            rb.velocity = vel;
        }
    }

    public void ApplyDriveForce(Vector3 dir, float driveForce, float turnForce)
    {
        if (!HasContact)
            return;

        Rigidbody rb = Vehicle.GetComponent<Rigidbody>();

        // Removing the vehicle-up component flattens the direction. A direction straight along up
        // normalizes to zero and so gives no force.
        var upComponent = Vector3.Dot(dir, Vehicle.transform.up) * Vehicle.transform.up;
        dir -= upComponent;
        dir.Normalize();

        // Mounts on the positive x side get -1 and the others +1, so turn forces on opposite sides
        // push in opposite directions and twist the body.
        float side = -Mathf.Sign(transform.localPosition.x);
        float rAmount = Vector3.Dot(transform.right, dir);
        float fAmount = Vector3.Dot(transform.forward, dir);
        float signedAngle = Mathf.Atan2(rAmount, fAmount) * Mathf.Rad2Deg; // -180 degrees to 180   0 .... -180 >> 180 .... 0
        float maxAngle = 140.0f;
        // Off-axis angles are scaled by 140 degrees and clamped, so any direction 140 degrees or
        // more to one side counts as a full turn.
        float turnAngle = Mathf.Clamp(signedAngle / maxAngle, -1f, 1f); // -1 to 1   0 ... -1 >> 1 ... 0

        float turnAngleAbs = Mathf.Abs(turnAngle);
        float turnAngleSign = Mathf.Sign(turnAngle);

        // The 0.4 power boosts small angles: a direction 70 degrees to the side gives 0.5, raised
        // to about 0.76.
        turnAngleAbs = Mathf.Pow(turnAngleAbs, 0.4f);

        // At 0 the force is pure driveForce along forward; at 1 it is ±turnForce. For example,
        // 0.76 blends 24% drive with 76% turn.
        Vector3 forceDir = transform.forward * Mathf.Lerp(driveForce, turnAngleSign * side * turnForce, turnAngleAbs);

        rb.AddForceAtPosition(forceDir, ContactPoint);
    }
}
