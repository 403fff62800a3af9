// Stand-in for UnityEngine.Vector3: a 3D vector with real math.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// Only a few of Unity's Vector3 members are here; there is no sqrMagnitude, Distance, Angle or
    /// Normalize, for example.
    /// </summary>
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude { get { return ToNumerics().Length(); } }

        public Vector3 normalized
        {
            get
            {
                float mag = magnitude;
                return mag > 1e-5f ? this / mag : zero;
            }
        }

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
        {
            return From(N.Vector3.Cross(lhs.ToNumerics(), rhs.ToNumerics()));
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return From(N.Vector3.Lerp(a.ToNumerics(), b.ToNumerics(), Mathf.Clamp01(t)));
        }

        // Turns the direction of a towards b by the fraction t of the angle between them and lerps
        // the length. Opposite vectors turn about some axis perpendicular to a.
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float lenA = a.magnitude;
            float lenB = b.magnitude;
            if (lenA < 1e-5f || lenB < 1e-5f)
            {
                return Lerp(a, b, t);
            }
            Vector3 dirA = a / lenA;
            Vector3 dirB = b / lenB;
            float cos = Mathf.Clamp(Dot(dirA, dirB), -1, 1);
            Vector3 perp = dirB - dirA * cos;
            if (perp.magnitude < 1e-5f)
            {
                if (cos > 0)
                {
                    return Lerp(a, b, t);
                }
                perp = Cross(dirA, Math.Abs(dirA.x) < 0.9f ? right : up);
            }
            float turn = (float)Math.Acos(cos) * t;
            Vector3 dir = dirA * (float)Math.Cos(turn) + perp.normalized * (float)Math.Sin(turn);
            return dir * (lenA + (lenB - lenA) * t);
        }

        /// <summary>
        /// Internal here, unlike Unity, where Vector3.Dot is public.
        /// </summary>
        internal static float Dot(Vector3 lhs, Vector3 rhs)
        {
            return N.Vector3.Dot(lhs.ToNumerics(), rhs.ToNumerics());
        }

        internal N.Vector3 ToNumerics()
        {
            return new N.Vector3(x, y, z);
        }

        internal static Vector3 From(N.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        // Approximate, as in Unity: equal when the squared distance is below 1e-10.
        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            Vector3 d = lhs - rhs;
            return d.x * d.x + d.y * d.y + d.z * d.z < 9.99999944e-11f;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Vector3))
            {
                return false;
            }
            Vector3 v = (Vector3)other;
            return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
        }

        /// <summary>
        /// Unity mixes the component hashes with shifts and XOR, so HashCode.Combine gives other
        /// values and hash orders can differ.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }
    }
}
