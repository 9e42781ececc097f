// Stand-in for UnityEngine.SpatialTracking.TrackedPoseDriver: while enabled it moves its object to the camera pose
// of the ARDevice stand-in (when the host has set one).
using UnityEngine.XR.ARFoundation;

namespace UnityEngine.SpatialTracking
{
    public class TrackedPoseDriver : MonoBehaviour
    {
        void Update()
        {
            if (!ARDevice.CameraPose.HasValue) return;
            transform.localPosition = ARDevice.CameraPose.Value.position;
            transform.localRotation = ARDevice.CameraPose.Value.rotation;
        }
    }
}
