// Stand-in for AR Foundation 1.0-preview's ARPointCloudManager, ARPointCloud and ARPointCloudUpdatedEventArgs:
// the manager picks up the points the host gives ARDevice.SetPointCloud and raises pointCloudUpdated in its Update.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR.ARFoundation
{
    public class ARPointCloudManager : MonoBehaviour
    {
        [field: NonSerialized] public event Action<ARPointCloudUpdatedEventArgs> pointCloudUpdated;
        [SerializeField] ARPointCloud m_pointCloud;
        int m_seenVersion;

        public ARPointCloud pointCloud { get { return m_pointCloud; } }

        void Update()
        {
            if (m_seenVersion == ARDevice.PointCloudVersion) return;
            m_seenVersion = ARDevice.PointCloudVersion;
            if (m_pointCloud == null)
            {
                var go = new GameObject("ARPointCloud");
                go.transform.SetParent(transform, false);
                m_pointCloud = go.AddComponent<ARPointCloud>();
            }
            m_pointCloud.m_points.Clear();
            m_pointCloud.m_points.AddRange(ARDevice.PointCloud);
            if (pointCloudUpdated != null) pointCloudUpdated(new ARPointCloudUpdatedEventArgs(m_pointCloud));
        }
    }

    // Points are kept in session space, the point cloud's local space.
    public class ARPointCloud : MonoBehaviour
    {
        internal List<Vector3> m_points = new List<Vector3>();

        public void GetPoints(List<Vector3> points, Space space = Space.Self)
        {
            points.Clear();
            foreach (var point in m_points) points.Add(space == Space.World ? transform.TransformPoint(point) : point);
        }
    }

    public struct ARPointCloudUpdatedEventArgs
    {
        public ARPointCloudUpdatedEventArgs(ARPointCloud pointCloud) : this() { this.pointCloud = pointCloud; }
        public ARPointCloud pointCloud { get; private set; }
    }
}
