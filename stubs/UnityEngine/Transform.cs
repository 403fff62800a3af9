// Stand-in for UnityEngine.Transform: the hierarchy and the local and world pose of a GameObject.
using System.Collections;
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, this stub has no public lossyScale or InverseTransformPoint; both are private
    /// here, and lossyScale only multiplies the local scales axis by axis up the parent chain,
    /// leaving rotation out.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = new Vector3(1, 1, 1);

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 position
        {
            get { return Vector3.From(N.Vector3.Transform(N.Vector3.Zero, LocalToWorld())); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.From(N.Quaternion.Inverse(m_parent.rotation.ToNumerics())) * value; }
        }


        private Vector3 lossyScale
        {
            get
            {
                Vector3 scale = m_localScale;
                for (Transform t = m_parent; t != null; t = t.m_parent)
                {
                    scale = new Vector3(scale.x * t.m_localScale.x, scale.y * t.m_localScale.y, scale.z * t.m_localScale.z);
                }
                return scale;
            }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0, 0, 1); }
        }



        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            if (newParent == m_parent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasLive = gameObject.IsLive;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = newParent;
            if (newParent != null)
            {
                newParent.m_children.Add(this);
            }
            position = worldPosition;
            rotation = worldRotation;
            Vector3 parentScale = newParent == null ? new Vector3(1, 1, 1) : newParent.lossyScale;
            m_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            if (!wasLive && gameObject.IsLive)
            {
                Player.Activate(gameObject);
            }
            else if (wasLive && !gameObject.IsLive)
            {
                Player.Deactivate(gameObject);
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        // Finds a descendant by a path of child names separated by '/', inactive children included.
        public Transform FindChild(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return Vector3.From(N.Vector3.Transform(position.ToNumerics(), LocalToWorld()));
        }

        private Vector3 InverseTransformPoint(Vector3 position)
        {
            N.Matrix4x4 inverse;
            N.Matrix4x4.Invert(LocalToWorld(), out inverse);
            return Vector3.From(N.Vector3.Transform(position.ToNumerics(), inverse));
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        // Row-vector matrix taking local coordinates to world coordinates.
        private N.Matrix4x4 LocalToWorld()
        {
            N.Matrix4x4 local = N.Matrix4x4.CreateScale(m_localScale.ToNumerics())
                * N.Matrix4x4.CreateFromQuaternion(m_localRotation.ToNumerics())
                * N.Matrix4x4.CreateTranslation(m_localPosition.ToNumerics());
            return m_parent == null ? local : local * m_parent.LocalToWorld();
        }

        private static float Divide(float value, float by)
        {
            return by == 0 ? value : value / by;
        }

    }
}
