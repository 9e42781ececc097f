/*
 * Spins a wheel-like part of a skin so that it appears to roll without slipping. Start measures
 * the rolling radius and chooses which local axis to spin. Each frame, the velocity of this part's
 * point along a signed forward direction becomes a distance, the distance becomes degrees through
 * the circumference, and the part rotates by that amount around the chosen axis.
 */
using UnityEngine;
using EdyCommonTools;

public class VehicleSkinRolling : MonoBehaviour
{
    private enum RollAxis
    {
        X,
        Y,
        Z
    }

    public Transform ForwardRollDir;
    public bool InverseRoll;

    private float m_fwdRollDirSign;
    private VehicleDrive m_drive;
    private float m_radius;
    /// <summary>
    /// Chosen in Start from the skin axis that this part's right vector lines up with best;
    /// axisSign holds the sign of that alignment.
    /// </summary>
    private RollAxis Axis;
    private float axisSign;

    private void Start()
    {
        var skin = GetComponentInParent<VehicleSkin>();
        // The radius is this part's height above the skin's origin in skin space, so the part's
        // pivot must sit at the wheel center.
        m_radius = skin.transform.InverseTransformPoint(transform.position).y;
        m_drive = GetComponentInParent<VehicleDrive>();

        // Falls back to the parent's forward when no direction is assigned.
        if (ForwardRollDir == null) ForwardRollDir = transform.parent;
        // Equals -1 when ForwardRollDir faces the same way as the skin's forward, and +1 when it
        // faces against it.
        m_fwdRollDirSign = -Mathf.Sign(Vector3.Dot(skin.transform.forward, ForwardRollDir.forward));

        var skinRight = skin.transform.right;
        var skinUp = skin.transform.up;
        var skinForward = skin.transform.forward;
        var right = Vector3.Dot(skinRight, transform.right);
        var up = Vector3.Dot(skinUp, transform.right);
        var forward = Vector3.Dot(skinForward, transform.right);
        var rAbs = Mathf.Abs(right);
        var uAbs = Mathf.Abs(up);
        var fAbs = Mathf.Abs(forward);

        // Picks the largest of the three alignments. Ties go to the later branches, so equal right
        // and up leads to the up-versus-forward test.
        if (rAbs > uAbs)
        {
            if (rAbs > fAbs)
            {
                Axis = RollAxis.X;
                axisSign = Mathf.Sign(right);
            }
            else
            {
                Axis = RollAxis.Z;
                axisSign = Mathf.Sign(forward);
            }
        }
        else if (uAbs > fAbs)
        {
            Axis = RollAxis.Y;
            axisSign = Mathf.Sign(up);
        }
        else
        {
            Axis = RollAxis.Z;
            axisSign = Mathf.Sign(forward);
        }

    }

    private float CalculateAngleFromDistance(float vehicleTraversedDistance)
    {
        var radialLength = 2f * Mathf.PI * m_radius;
        // With a radius of 0.5 the circumference is about 3.14, so moving 0.314 gives a distance
        // fraction of 0.1, which is 36 degrees.
        float distFrac = vehicleTraversedDistance / radialLength;
        float angleDeg = distFrac * 360f;
        return angleDeg;
    }

    private float CalculateTraversedDistance(float deltaTime)
    {
        var vehicleRb = m_drive.GetComponent<Rigidbody>();
        // GetRelativePointVelocity takes a point in the body's local space and includes spin, so a
        // part far from the center moves faster while turning.
        Vector3 localPos = vehicleRb.transform.InverseTransformPoint(transform.position);

        Vector3 relativeLinVel = vehicleRb.GetRelativePointVelocity(localPos);
        // Only motion along the signed forward direction rolls the part; sideways slip is ignored.
        float vForwardRollDir = Vector3.Dot(relativeLinVel, ForwardRollDir.forward * m_fwdRollDirSign);
        float deltaDist = vForwardRollDir * deltaTime;
        return deltaDist;
    }

    private void Update()
    {
        float deltaDist = CalculateTraversedDistance(Time.deltaTime);
        float deltaRotation = CalculateAngleFromDistance(deltaDist);

        if (InverseRoll) deltaRotation = -deltaRotation;
        // The angle is negated and multiplied by axisSign, so that the roll direction matches the
        // way the part is mounted.
        float rollAngle = axisSign * -deltaRotation;

        switch (Axis)
        {
            case RollAxis.X:
                transform.Rotate(rollAngle, 0f, 0f);
                break;

            case RollAxis.Y:
                transform.Rotate(0f, rollAngle, 0f);
                break;

            case RollAxis.Z:
                transform.Rotate(0f, 0f, rollAngle);
                break;
        }
    }
}
