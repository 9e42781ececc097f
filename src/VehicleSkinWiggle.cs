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

        float Sidewayswiggle = SkinEffects.SidewayBodyWiggleFrac;
        float BackAndForthwiggle = SkinEffects.BackAndForthBodyWiggleFrac;
        Quaternion q = new Quaternion();
        Quaternion q2 = new Quaternion();

        if (InvertSidewayWiggle)
        {
            Sidewayswiggle = -Sidewayswiggle;
        }

        if (InvertBackAndForthWiggle)
        {
            BackAndForthwiggle = -BackAndForthwiggle;
        }

        if (Sidewayswiggle > 0)
        {
            float rot = Mathf.Clamp(-Sidewayswiggle * SidewaysRightWiggleAngle, -SidewaysRightWiggleAngle, 0);
            Quaternion newRot = Quaternion.AngleAxis(rot, Vector3.forward);
            q = newRot;
        }
        else
        {
            float rot = Mathf.Clamp(-Sidewayswiggle * SidewaysLeftWiggleAngle, 0, SidewaysLeftWiggleAngle);
            Quaternion newRot = Quaternion.AngleAxis(rot, Vector3.forward);
            q = newRot;
        }
        if (BackAndForthwiggle > 0)
        {
            float rot = Mathf.Clamp(-BackAndForthwiggle * BackWiggleAngle, -BackWiggleAngle, 0);
            Quaternion newRot = Quaternion.AngleAxis(rot, Vector3.right);
            q2 = newRot;
        }
        else
        {
            float rot = Mathf.Clamp(-BackAndForthwiggle * ForthWiggleAngle, 0, ForthWiggleAngle);
            Quaternion newRot = Quaternion.AngleAxis(rot, Vector3.right);
            q2 = newRot;
        }
        if (BodyToWiggle != null)
        {
            BodyToWiggle.transform.localRotation = q * q2;
        }
    }
}
