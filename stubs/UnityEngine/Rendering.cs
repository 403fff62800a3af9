// Stand-in for Unity's rendering: Camera, Shader, Material, Mesh, MeshFilter, Renderer, Texture, RenderTexture and Graphics, which record what they are asked.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField]
        private float m_fieldOfView = 60;

        // Nothing renders here, so the current camera is taken to be the first enabled one in the scene.
        public static Camera current
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType(typeof(Camera)))
                {
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float fieldOfView
        {
            get { return m_fieldOfView; }
            set
            {
                Recorder.Add("Camera.fieldOfView", this, value);
                m_fieldOfView = value;
            }
        }
    }

    public sealed class Shader : Object
    {
    }

    public sealed class Material : Object
    {
        [SerializeField]
        private Shader m_shader;
        [SerializeField]
        private Color m_color;

        // For asset files and Instantiate.
        private Material()
        {
        }

        public Material(Shader shader)
        {
            m_shader = shader;
        }

        public Color color
        {
            get { return m_color; }
            set
            {
                Recorder.Add("Material.color", this, value);
                m_color = value;
            }
        }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// Getters here return the stored array itself, and null until it is set, whereas Unity's
        /// Mesh hands back a fresh copy, empty on a new mesh, so editing a returned array changes
        /// this mesh but never a Unity one.
        /// </summary>
        public Vector3[] vertices { get; set; }

        public Vector3[] normals { get; set; }

        public Vector2[] uv { get; set; }

        public int[] triangles { get; set; }

        public void RecalculateBounds()
        {
            Recorder.Add("Mesh.RecalculateBounds", this);
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_sharedMesh;

        public Mesh sharedMesh
        {
            get { return m_sharedMesh; }
            set
            {
                Recorder.Add("MeshFilter.sharedMesh", this, value);
                m_sharedMesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private Material m_sharedMaterial;
        [SerializeField]
        private bool m_castShadows = true;
        [SerializeField]
        private bool m_receiveShadows = true;

        public Material sharedMaterial
        {
            get { return m_sharedMaterial; }
            set
            {
                Recorder.Add("Renderer.sharedMaterial", this, value);
                m_sharedMaterial = value;
            }
        }

        public bool castShadows
        {
            get { return m_castShadows; }
            set
            {
                Recorder.Add("Renderer.castShadows", this, value);
                m_castShadows = value;
            }
        }

        public bool receiveShadows
        {
            get { return m_receiveShadows; }
            set
            {
                Recorder.Add("Renderer.receiveShadows", this, value);
                m_receiveShadows = value;
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Texture : Object
    {
    }

    public sealed class RenderTexture : Texture
    {
    }

    public static class Graphics
    {
        /// <summary>
        /// Only records the call: dest is left unchanged, whereas Unity renders source into dest
        /// through the material's shader.
        /// </summary>
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
        {
            Recorder.Add("Graphics.Blit", source, dest, mat);
        }
    }
}
