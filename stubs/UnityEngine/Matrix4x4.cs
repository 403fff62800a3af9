// Stand-in for UnityEngine.Matrix4x4: a 4x4 matrix for column vectors, kept in System.Numerics.
using N = System.Numerics;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        // Stored transposed: System.Numerics multiplies row vectors, Unity column vectors.
        private N.Matrix4x4 m_transposed;

        // Column-major single index, as in Unity: index = row + column * 4.
        public float this[int index]
        {
            get { return m_transposed[index / 4, index % 4]; }
            set
            {
                // Through a copy, so the compiler sees the field assigned.
                N.Matrix4x4 m = m_transposed;
                m[index / 4, index % 4] = value;
                m_transposed = m;
            }
        }

        // Rotation, scale and translation only; the bottom row is ignored.
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return Vector3.From(N.Vector3.Transform(point.ToNumerics(), m_transposed));
        }
    }
}
