using UnityEngine;

/// <summary>
/// Perform a fade transition between the contents of the screen and
/// a specified color.
/// </summary>
public class CameraFade : MonoBehaviour
{
    /// <summary>
    /// The material to use when performing the fade.
    /// </summary>
    [SerializeField]
    Material m_material;

    /// <summary>
    /// These are the half-extents of the quad in local units, so the full size is 2.8 by 1.6 at
    /// distance m_distanceOffset. It must cover the view at that distance and camera FOV.
    /// </summary>
    [SerializeField]
    Vector2 m_rectSize = new Vector2(1.4f, 0.8f);

    [SerializeField]
    float m_distanceOffset = 1.0f;

    /// <summary>
    /// The lowest value of fade in which the color specified in
    /// FadeInColor becomes more and more opague until totally obscuring the screen.
    /// </summary>
    [SerializeField]
    float m_fadeInBoundry;


    /// <summary>
    /// The color used when fading from nothing - to completely black.
    /// </summary>
    [SerializeField]
    public Color FadeInColor = Color.black;

    /// <summary>
    /// The highest value of fade in which the color specified in FadeOutColor
    /// becomes more and more opaque until totally obscuring the screen.
    /// </summary>
    [SerializeField]
    float m_fadeOutBoundry = 1;

    /// <summary>
    /// The color used when fading from nothing - to completely black.
    /// </summary>
    [SerializeField]
    public Color FadeOutColor = Color.black;


    /// <summary>
    /// Indicates if the fade transition can be made against real time - instead of game time.
    /// </summary>
    [SerializeField]
    public bool UseRealtime = false;

    [SerializeField]
    public string m_layerName = "Default";

    /// <summary>
    /// Method to callback when the fade transition finishes.
    /// </summary>
    public System.Action FadeFinished = null;

    // helper class for managing the rect object to overlay
    GameObject m_meshObject = null;
    MeshFilter m_filter = null;
    MeshRenderer m_renderer = null;
    Mesh m_mesh = null;

    // stuff for the material interpolation
    float m_interpValue = 0;
    float m_transitionTime = 0;
    float m_timer = 0;
    float m_lastTime = 0;
    /// <summary>
    /// While true, Update leaves the material colour alone. FadeTo clears it; setting InterpValue
    /// or Alpha sets it again.
    /// </summary>
    bool m_manual = true;
    float m_startAlpha, m_endAlpha;


    /// <summary>
    /// Get or set the layer on which the rect will be rendered.
    /// </summary>
    public LayerMask RectLayer 
    { 
        // Reading or setting this before Awake runs throws, because the mesh object is created in
        // Awake.
        get { return m_meshObject.layer; } 
        set { m_meshObject.layer = value; } 
    }

    /// <summary>
    /// Cache a new material instance and create the rectangle plane.
    /// </summary>
    void Awake()
    {
        // The material is copied so colour changes do not alter the shared asset. CreatePlane
        // writes to m_material, so a material must be assigned.
        if(m_material != null)
            m_material = Instantiate(m_material) as Material;
        CreatePlane();
        // Seeds the realtime clock so the first realtime step is not measured from zero.
        m_lastTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Create the rectangle mesh that will be drawn in front of the camera.
    /// </summary>
    void CreatePlane()
    {
        // create a renderable object
        m_meshObject = new GameObject(gameObject.name + "-fade");
        // NameToLayer returns -1 for an unknown name, and assigning -1 as a layer fails.
        m_meshObject.layer = LayerMask.NameToLayer(m_layerName);
        m_filter = m_meshObject.AddComponent<MeshFilter>();
        m_renderer = m_meshObject.AddComponent<MeshRenderer>();

        // define the vertices
        Vector3[] verts = new Vector3[4];
        // The vertices lie in the XY plane around the child's origin. Triangles 0-1-2 and 1-3-2
        // cover the full rectangle.
        verts[0] = new Vector3(-m_rectSize.x, -m_rectSize.y, 0);
        verts[1] = new Vector3(m_rectSize.x, -m_rectSize.y, 0);
        verts[2] = new Vector3(-m_rectSize.x, m_rectSize.y, 0);
        verts[3] = new Vector3(m_rectSize.x, m_rectSize.y, 0);

        // define the normals
        Vector3[] norms = new Vector3[4];
        norms[0] = Vector3.up;
        norms[1] = Vector3.up;
        norms[2] = Vector3.up;
        norms[3] = Vector3.up;

        // give uvs doesn't work for the image
        Vector2[] uvs = new Vector2[4];
        // All UVs are zero, so a textured material samples a single texel; only the material
        // colour shows.
        uvs[0] = Vector3.zero;
        uvs[1] = Vector3.zero;
        uvs[2] = Vector3.zero;
        uvs[3] = Vector3.zero;

        // define the triangles
        int[] tris = new int[6] { 0, 1, 2, 1, 3, 2 };

        // create the actual mesh
        m_mesh = new Mesh();
        m_mesh.vertices = verts;
        m_mesh.normals = norms;
        m_mesh.uv = uvs;
        m_mesh.triangles = tris;
        m_mesh.RecalculateBounds();

        // Starts fully transparent, so Update hides the quad until a fade begins.
        m_material.color = Color.clear;

        // cache the values
        m_filter.sharedMesh = m_mesh;
        m_renderer.sharedMaterial = m_material;

        // disable shadows
        m_renderer.castShadows = false;
        m_renderer.receiveShadows = false;

        m_meshObject.transform.parent = this.transform;
    
        // place the mesh object 1 unit in front of the camera and align to the camera
        m_meshObject.transform.localPosition = Vector3.forward * m_distanceOffset;
        // The quad faces back toward the camera, so its front side is toward the viewer.
        m_meshObject.transform.rotation = Quaternion.LookRotation(-this.transform.forward);
    }

    // overload methods for manipulating the interpolation ------------------------------

    /// <summary>
    /// Get the current interpolated value between 0 and 1.
    /// </summary>
    public float InterpValue 
    { 
        get { return m_interpValue; } 

        set
        {
            m_manual = true;

            m_interpValue = value;

            float in_a = 0, out_a  = 0;

            // Worked example: with boundaries 0.2 and 0.8, a value of 0.1 gives FadeInColor at
            // alpha 0.5. A value of 0.5 gives alpha 0. A value of 0.9 gives FadeOutColor at alpha
            // 0.5. The fade-in colour takes priority when both alphas are positive.
            if (FadeInBoundry > 0)
                in_a = 1 - Mathf.Clamp01(InterpValue / m_fadeInBoundry); 
            if (FadeOutBoundry < 1)
                out_a = Mathf.Clamp01((InterpValue - m_fadeOutBoundry) / (1 - m_fadeOutBoundry));

            Color color = m_material.color;
            if (in_a > 0)
            {
                color = FadeInColor;
                color.a = in_a;
            }
            else if (out_a > 0)
            {
                color = FadeOutColor;
                color.a = out_a;
            }
            else
                color.a = 0;

            m_material.color = color;
        }
    }

    /// <summary>
    /// Get or set the alpha directly.
    /// </summary>
    public float Alpha 
    { 
        get { return m_material.color.a; } 
        set 
        { 
            m_manual = true;
            Color tmp = m_material.color;
            // Only alpha changes; the RGB from the last fade or InterpValue is kept.
            tmp.a = (value);
            m_material.color = tmp;
        }
    }

    /// <summary>
    /// The value of interp value to stay at the current FadeColor until passed.
    /// </summary>
    public float FadeInBoundry 
    { 
        get
        {
            return m_fadeInBoundry;
        }
        set
        {
            m_fadeInBoundry = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// The value of interp value, where past this point the color is an increasingly
    /// heavier opacity until at 1 it is fully opaque.
    /// </summary>
    public float FadeOutBoundry 
    { 
        get
        {
            return m_fadeOutBoundry;
        }
        set
        {
            m_fadeOutBoundry = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Fade the contents of the screen to a specified color over a time period.
    /// </summary>
    public void FadeTo(float alpha, Color color, float time)
    {
        // The fade starts from the current alpha, so a fade that is interrupted continues without
        // a jump in opacity.
        m_startAlpha = m_material.color.a;
        m_endAlpha = alpha;
        color.a = m_startAlpha;
        m_material.color = color;
        m_manual = false;
        // A time of zero or less finishes on the first Update with alpha set to the end value.
        m_transitionTime = time;
        m_timer = 0;
    }

    /// <summary>
    /// Update the material transition, if one is being performed, at the end
    /// of the loop.
    /// </summary>
    void Update()
    {
        float time = Time.realtimeSinceStartup;

        if (!m_manual)
        {
            Color color = m_material.color;

            // if the timer has not run out (a zero-time fade takes its one step), calculate the new alpha
            if (m_timer < m_transitionTime || m_timer == 0 && m_transitionTime == 0)
            {
                // With realtime timing the fade keeps running while Time.timeScale is 0.
                if (UseRealtime)
                    m_timer += time - m_lastTime;
                else
                    m_timer += Time.deltaTime;

                float value = (m_transitionTime > 0) ? Mathf.Clamp01((m_timer) / m_transitionTime) : 1;
                color.a = Mathf.Lerp(m_startAlpha, m_endAlpha, value);
                m_material.color = color;

                // if the timer has gone passed the limit, invoke the callback
                if (m_timer >= m_transitionTime && FadeFinished != null)
                    FadeFinished();
            }
            else
            {
                color.a = m_endAlpha;
                m_material.color = color;
            }
        }

        // set the mesh active based on whether it needs to be rendered
        m_meshObject.SetActive(m_material.color.a > 0);

        // Updated every frame, even when no fade is running, so the next realtime step is one
        // frame long.
        m_lastTime = time;
    }
}
