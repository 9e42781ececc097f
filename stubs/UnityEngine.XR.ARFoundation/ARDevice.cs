// Stand-in only (not AR Foundation API): the AR device that the subsystem stand-ins read. The host and tests set it.
// Default: no AR device, as in the Unity editor (state Unsupported: no subsystems, the game falls back to its own raycasts).
using System.Collections.Generic;
using UnityEngine.Experimental.XR;

namespace UnityEngine.XR.ARFoundation
{
    public static class ARDevice
    {
        public static ARSystemState SystemState = ARSystemState.Unsupported;
        public static TrackingState TrackingState = TrackingState.Tracking;
        // null: the camera subsystem answers with its Camera's projection.
        public static Matrix4x4? ProjectionMatrix;
        // null: a TrackedPoseDriver leaves its transform where it is.
        public static Pose? CameraPose;

        internal static readonly Dictionary<TrackableId, Pose> ReferencePoints = new Dictionary<TrackableId, Pose>();
        internal static ulong s_lastId;
        internal static readonly List<Vector3> PointCloud = new List<Vector3>();
        internal static int PointCloudVersion;

        public static bool Supported { get { return SystemState != ARSystemState.Unsupported; } }

        // Feature points in session space; every ARPointCloudManager raises pointCloudUpdated with them on its next Update.
        public static void SetPointCloud(IEnumerable<Vector3> points)
        {
            PointCloud.Clear();
            PointCloud.AddRange(points);
            PointCloudVersion++;
        }

        public static void Reset()
        {
            SystemState = ARSystemState.Unsupported;
            TrackingState = TrackingState.Tracking;
            ProjectionMatrix = null;
            CameraPose = null;
            ReferencePoints.Clear();
            PointCloud.Clear();
            PointCloudVersion = 0;
        }
    }
}
