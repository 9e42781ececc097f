/*
 * Each LateUpdate copies Target's world position and rotation onto this object, with optional
 * per-axis masking and smoothing. When Target is missing or inactive and trackMainCamera is set,
 * Target is switched to the object tagged MainCamera.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FollowTarget : MonoBehaviour
{
    public Transform Target;
    public bool Position = true;
    public bool PosX = true;
    public bool PosY = true;
    public bool PosZ = true;
    public bool Rotation = true;
    public bool trackMainCamera = false;
    public float LerpDelay = 0f;

    // Update is called once per frame
    void LateUpdate()
    {
        // An inactive Target counts as missing; without trackMainCamera nothing moves this frame.
        if (Target == null || !Target.gameObject.activeInHierarchy)
        {
            if (trackMainCamera)
            {
                GameObject mainCam = GameObject.FindGameObjectWithTag("MainCamera");

                if (mainCam != null)
                {
                    Target = mainCam.transform;
                }
            }
            else
            {
                return;
            }
        }

        // Rechecked because the camera search can find nothing.
        if (Target != null && Target.gameObject.activeInHierarchy)
        {
            if (Position)
            {
                Vector3 newPos = transform.position;
                if (LerpDelay > 0f)
                {
                    // Each frame closes deltaTime / LerpDelay of the remaining gap, about 0.033
                    // for LerpDelay 0.5 at 60 fps; Lerp clamps that factor, so a frame longer than
                    // LerpDelay snaps straight to the target, and the same holds for the rotation
                    // below.
                    newPos = Vector3.Lerp(transform.position, Target.transform.position, Time.deltaTime / LerpDelay);
                }
                else
                {
                    newPos = Target.transform.position;
                }

                // Masked axes keep the current coordinate, so with PosY false the object tracks
                // only X and Z.
                if (!PosX)
                    newPos.x = transform.position.x;
                if (!PosY)
                    newPos.y = transform.position.y;
                if (!PosZ)
                    newPos.z = transform.position.z;

                transform.position = newPos;
            }

            if (Rotation)
            {
                if (LerpDelay > 0f)
                    transform.rotation = Quaternion.Lerp(transform.rotation, Target.transform.rotation, Time.deltaTime / LerpDelay);
                else
                    transform.rotation = Target.transform.rotation;
            }
        }
    }
}
