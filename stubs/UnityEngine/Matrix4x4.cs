// Stand-in for UnityEngine.Matrix4x4 (Unity is not here): a 4x4 float matrix (row/column fields mRC), as the
// AR camera hands out projection matrices; the camera stand-in does the projection maths on these fields.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;
    }
}
