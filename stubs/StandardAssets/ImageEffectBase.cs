// Stand-in for the Standard Assets image-effect base: a camera script drawing through a material made from its shader.
using UnityEngine;

public class ImageEffectBase : MonoBehaviour
{
    public Shader shader;
    private Material m_material;

    protected Material material
    {
        get
        {
            if (m_material == null)
            {
                m_material = new Material(shader);
            }
            return m_material;
        }
    }
}
