// Stand-in for UnityEngine.Ray (Unity is not here): origin and normalized direction.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Ray
    {
        Vector3 m_Origin, m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;

        public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
    }
}
