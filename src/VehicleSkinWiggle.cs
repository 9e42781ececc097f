/*
 * Tilts this transform by the body wiggle fractions from VehicleEffects: sideways about local
 * forward and back-and-forth about local right. Each of the four directions has its own maximum
 * angle in the 0 to 90 degree range. The rotation is rebuilt every frame and replaces the
 * transform's local rotation.
 */
using UnityEngine;

public class VehicleSkinWiggle : MonoBehaviour
{
    public bool InvertSidewayWiggle;
    public bool InvertBackAndForthWiggle;

    VehicleEffects SkinEffects;
    [Range(0, 90)]
    public float SidewaysRightWiggleAngle = 20;
    [Range(0, 90)]
    public float SidewaysLeftWiggleAngle = 20;
    [Range(0, 90)]
    public float BackWiggleAngle = 20;
    [Range(0, 90)]
    public float ForthWiggleAngle = 20;

    Transform BodyToWiggle { get { return transform; } }


    void Start()
    {
        // Prefers VehicleEffects on this object and otherwise searches the parents. If neither has
        // one, Update does nothing.
        if (SkinEffects == null)
        {
            if (GetComponent<VehicleEffects>())
            {
                SkinEffects = GetComponent<VehicleEffects>();
            }
            else
            {
                SkinEffects = GetComponentInParent<VehicleEffects>();
            }
        }
    }

    void Update()
    {
        if (!SkinEffects)
            return;

        float sidewaysWiggle = SkinEffects.SidewayBodyWiggleFrac;
        float backAndForthWiggle = SkinEffects.BackAndForthBodyWiggleFrac;
        // Both rotations are always overwritten by one of the branches below before use.
        Quaternion sidewaysRotation = new Quaternion();
        Quaternion backAndForthRotation = new Quaternion();

        if (InvertSidewayWiggle)
        {
            sidewaysWiggle = -sidewaysWiggle;
        }

        if (InvertBackAndForthWiggle)
        {
            backAndForthWiggle = -backAndForthWiggle;
        }

        if (sidewaysWiggle > 0)
        {
            // A positive fraction uses the right angle and gives a negative roll. For example, 0.5
            // × 20 gives -10 degrees, and the clamp caps the roll at -20.
            float rot = Mathf.Clamp(-sidewaysWiggle * SidewaysRightWiggleAngle, -SidewaysRightWiggleAngle, 0);
            sidewaysRotation = Quaternion.AngleAxis(rot, Vector3.forward);
        }
        else
        {
            // A zero or negative fraction uses the left angle. For example, -0.5 gives +10
            // degrees, and the clamp keeps the roll between 0 and SidewaysLeftWiggleAngle.
            float rot = Mathf.Clamp(-sidewaysWiggle * SidewaysLeftWiggleAngle, 0, SidewaysLeftWiggleAngle);
            sidewaysRotation = Quaternion.AngleAxis(rot, Vector3.forward);
        }
        if (backAndForthWiggle > 0)
        {
            // Same scheme for pitch: positive fractions tilt by up to -BackWiggleAngle, and the
            // others by up to +ForthWiggleAngle.
            float rot = Mathf.Clamp(-backAndForthWiggle * BackWiggleAngle, -BackWiggleAngle, 0);
            backAndForthRotation = Quaternion.AngleAxis(rot, Vector3.right);
        }
        else
        {
            float rot = Mathf.Clamp(-backAndForthWiggle * ForthWiggleAngle, 0, ForthWiggleAngle);
            backAndForthRotation = Quaternion.AngleAxis(rot, Vector3.right);
        }
        if (BodyToWiggle != null)
        {
            // Applies the sideways tilt on top of the back-and-forth tilt, overwriting any
            // authored local rotation.
            BodyToWiggle.transform.localRotation = sidewaysRotation * backAndForthRotation;
        }
    }
}
