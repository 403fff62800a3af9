// Stand-in for UnityEngine.Quaternion: a rotation, with the math done by System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Quaternion
    {
        private const double c_rad2Deg = 180.0 / Math.PI;

        public float x;
        public float y;
        public float z;
        public float w;

        private Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        // Degrees, applied about Z, then X, then Y (rotation = Ry * Rx * Rz), as in Unity.
        public static Quaternion Euler(float x, float y, float z)
        {
            return From(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        // Inverse of Euler, each angle in [0, 360). At x = +-90 the whole turn about the vertical
        // goes into y and z is 0.
        public Vector3 eulerAngles
        {
            get
            {
                // Elements of the rotation matrix: m12 = -sin(x), m10 = cos(x) sin(z), m11 = cos(x) cos(z).
                float m12 = 2 * (y * z - w * x);
                float m10 = 2 * (x * y + w * z);
                float m11 = 1 - 2 * (x * x + z * z);
                double ex = Math.Atan2(-m12, Math.Sqrt(m10 * m10 + m11 * m11));
                double ey, ez;
                if (Math.Abs(m12) < 0.99999f)
                {
                    ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                    ez = Math.Atan2(m10, m11);
                }
                else
                {
                    ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                    ez = 0;
                }
                return new Vector3(Degrees360(ex), Degrees360(ey), Degrees360(ez));
            }
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        // The rotation whose +Z is forward and whose +Y leans towards up.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 zAxis = forward.normalized;
            if (zAxis == Vector3.zero)
            {
                return identity;
            }
            Vector3 xAxis = Vector3.Cross(upwards, zAxis).normalized;
            if (xAxis == Vector3.zero)
            {
                // up is parallel to forward: take the shortest turn from +Z to forward.
                if (zAxis.z < -0.99999f)
                {
                    return new Quaternion(0, 1, 0, 0);
                }
                Vector3 axis = Vector3.Cross(Vector3.forward, zAxis);
                return From(N.Quaternion.Normalize(new N.Quaternion(axis.x, axis.y, axis.z, 1 + zAxis.z)));
            }
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            // System.Numerics matrices take row vectors, so each row is the image of one axis.
            N.Matrix4x4 m = N.Matrix4x4.Identity;
            m.M11 = xAxis.x; m.M12 = xAxis.y; m.M13 = xAxis.z;
            m.M21 = yAxis.x; m.M22 = yAxis.y; m.M23 = yAxis.z;
            m.M31 = zAxis.x; m.M32 = zAxis.y; m.M33 = zAxis.z;
            return From(N.Quaternion.CreateFromRotationMatrix(m));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return From(N.Quaternion.Slerp(a.ToNumerics(), b.ToNumerics(), Mathf.Clamp01(t)));
        }

        // Degrees between the two rotations.
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1);
            return dot > 1 - 1e-6f ? 0 : (float)(Math.Acos(dot) * 2 * c_rad2Deg);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0)
            {
                return to;
            }
            return From(N.Quaternion.Slerp(from.ToNumerics(), to.ToNumerics(), Math.Min(1, maxDegreesDelta / angle)));
        }

        internal static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        internal N.Quaternion ToNumerics()
        {
            return new N.Quaternion(x, y, z, w);
        }

        internal static Quaternion From(N.Quaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        private static float Degrees360(double radians)
        {
            float degrees = (float)(radians * c_rad2Deg) % 360;
            // <= also turns -0 into 0.
            if (degrees <= 0)
            {
                degrees += 360;
            }
            return degrees >= 360 ? 0 : degrees;
        }

        // lhs * rhs applies rhs first, then lhs.
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return From(lhs.ToNumerics() * rhs.ToNumerics());
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            return Vector3.From(N.Vector3.Transform(point.ToNumerics(), rotation.ToNumerics()));
        }

        // Approximate, as in Unity: equal when the dot product is within 1e-6 of 1.
        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            return Dot(lhs, rhs) > 1 - 1e-6f;
        }

        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Quaternion))
            {
                return false;
            }
            Quaternion q = (Quaternion)other;
            return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }
    }
}
