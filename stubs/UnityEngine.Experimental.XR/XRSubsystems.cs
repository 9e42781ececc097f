// Stand-in for the Experimental.XR subsystems that AR Foundation 1.0-preview hands out (camera, reference points, session)
// and their TrackableId / ReferencePoint / TrackingState types: they answer from the ARDevice stand-in.
using UnityEngine.XR.ARFoundation;

namespace UnityEngine.Experimental.XR
{
    public enum TrackingState { Unknown, Tracking, Unavailable }

    public struct TrackableId
    {
        readonly ulong m_subId1, m_subId2;
        internal TrackableId(ulong subId1, ulong subId2) { m_subId1 = subId1; m_subId2 = subId2; }

        public static TrackableId InvalidId { get { return new TrackableId(0, 0); } }
        public static bool operator ==(TrackableId a, TrackableId b) { return a.m_subId1 == b.m_subId1 && a.m_subId2 == b.m_subId2; }
        public static bool operator !=(TrackableId a, TrackableId b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is TrackableId && (TrackableId)obj == this; }
        public override int GetHashCode() { return m_subId1.GetHashCode() * 486187739 + m_subId2.GetHashCode(); }
        public override string ToString() { return string.Format("{0:X16}-{1:X16}", m_subId1, m_subId2); }
    }

    public struct ReferencePoint
    {
        internal ReferencePoint(TrackableId id, TrackingState trackingState, Pose pose) : this() { Id = id; TrackingState = trackingState; Pose = pose; }
        public TrackableId Id { get; private set; }
        public TrackingState TrackingState { get; private set; }
        public Pose Pose { get; private set; }
    }

    public class XRSessionSubsystem
    {
        public TrackingState TrackingState { get { return ARDevice.TrackingState; } }
    }

    public class XRCameraSubsystem
    {
        bool m_running;
        Camera m_camera;

        // Unless set, the device's camera: the one a TrackedPoseDriver moves.
        public Camera Camera
        {
            get { if (m_camera == null && Object.FindObjectOfType<SpatialTracking.TrackedPoseDriver>() is SpatialTracking.TrackedPoseDriver d) m_camera = d.GetComponent<Camera>(); return m_camera; }
            set { m_camera = value; }
        }
        public void Start() { m_running = true; }

        /// <summary>
        /// Returns false until Start has run, then gives ARDevice's matrix when one is set and
        /// otherwise the camera's own; the platform subsystem takes the matrix from its device
        /// provider.
        /// </summary>
        public bool TryGetProjectionMatrix(ref Matrix4x4 projectionMatrix)
        {
            if (!m_running) return false;
            if (ARDevice.ProjectionMatrix.HasValue) projectionMatrix = ARDevice.ProjectionMatrix.Value;
            else if (Camera != null) projectionMatrix = Camera.projectionMatrix;
            else return false;
            return true;
        }
    }

    // Reference points live in the device's dictionary and report the device's current tracking state.
    public class XRReferencePointSubsystem
    {
        /// <summary>
        /// Always succeeds here, storing the pose in ARDevice's dictionary under a fresh id; the
        /// platform subsystem asks its provider and can return false.
        /// </summary>
        public bool TryAddReferencePoint(Vector3 position, Quaternion rotation, out TrackableId referencePointId)
        {
            referencePointId = new TrackableId(1, ++ARDevice.s_lastId);
            ARDevice.ReferencePoints[referencePointId] = new Pose(position, rotation);
            return true;
        }

        public bool TryGetReferencePoint(TrackableId referencePointId, out ReferencePoint referencePoint)
        {
            Pose pose;
            bool found = ARDevice.ReferencePoints.TryGetValue(referencePointId, out pose);
            referencePoint = found ? new ReferencePoint(referencePointId, ARDevice.TrackingState, pose) : default(ReferencePoint);
            return found;
        }
    }
}
