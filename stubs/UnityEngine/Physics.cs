// Stand-in for Unity's physics components: Rigidbody, Collider and BoxCollider, which record what they are asked.
namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        [SerializeField]
        private bool m_isKinematic;

        public bool isKinematic
        {
            get { return m_isKinematic; }
            // Only stored and recorded; in Unity it also stops physics moving the body.
            set
            {
                Recorder.Add("Rigidbody.isKinematic", this, value);
                m_isKinematic = value;
            }
        }
    }

    public class Collider : Component
    {
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_size = new Vector3(1, 1, 1);

        public Vector3 size
        {
            get { return m_size; }
            set
            {
                Recorder.Add("BoxCollider.size", this, value);
                m_size = value;
            }
        }
    }
}
