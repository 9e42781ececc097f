// Stand-in for UnityEngine.Pose (Unity is not here): a position and a rotation.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;

        public Pose(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public override string ToString() => "(" + position + ", " + rotation + ")";
    }
}
