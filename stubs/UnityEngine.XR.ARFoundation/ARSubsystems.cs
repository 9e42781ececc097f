// Stand-in for AR Foundation 1.0-preview's ARSubsystemManager, ARSystemState, ARSubsystemUtil and the Transform pose
// extensions: state comes from the ARDevice stand-in; no subsystem exists when the device is unsupported.
using UnityEngine.Experimental.XR;

namespace UnityEngine.XR.ARFoundation
{
    public enum ARSystemState { None, Unsupported, CheckingAvailability, NeedsInstall, Installing, Ready, SessionInitializing, SessionTracking }

    public static class ARSubsystemManager
    {
        static readonly XRSessionSubsystem s_sessionSubsystem = new XRSessionSubsystem();

        public static ARSystemState systemState { get { return ARDevice.SystemState; } }
        public static XRSessionSubsystem sessionSubsystem { get { return ARDevice.Supported ? s_sessionSubsystem : null; } }
    }

    public static class ARSubsystemUtil
    {
        public static XRCameraSubsystem CreateCameraSubsystem(string id = null) { return ARDevice.Supported ? new XRCameraSubsystem() : null; }
        public static XRReferencePointSubsystem CreateReferencePointSubsystem(string id = null) { return ARDevice.Supported ? new XRReferencePointSubsystem() : null; }
    }

    public static class TransformExtensions
    {
        public static Pose TransformPose(this Transform transform, Pose pose)
        {
            return new Pose(transform.TransformPoint(pose.position), transform.rotation * pose.rotation);
        }

        public static Pose InverseTransformPose(this Transform transform, Pose pose)
        {
            return new Pose(transform.InverseTransformPoint(pose.position), Quaternion.Inverse(transform.rotation) * pose.rotation);
        }
    }
}
