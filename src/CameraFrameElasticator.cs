using UnityEngine;

/// <summary>
/// Uses another frame provider as a target, but calculates
/// the result of the camera frame after LateUpdate from the last
/// calculated camera frame.
/// </summary>
[ExecuteInEditMode]
public class CameraFrameElasticator : CameraFrameProvider
{
    /// <summary>
    /// The expected camera frame to simulate.
    /// </summary>
    [SerializeField]
    private CameraFrameProvider m_provider = null;

    /// <summary>
    /// The elasticity of the camera - the lower the value, the closer it is to the expected
    /// camera value at any given point.
    /// </summary>
    [SerializeField]
    public float Elasticity = 2;

    /// <summary>
    /// Do not serialize this property as a member of the class, but the assignment of the frame will still
    /// be persistent.
    /// </summary>
    public CameraFrameProvider Provider 
    { 
        get { return m_provider; } 
        set 
        { 
            m_provider = value;
            // Reseeds from a copy, so the output starts at the new provider's pose instead of
            // easing in from the old one.
            if (m_provider != null)
                m_output = m_provider.GetFrame().Copy();
        } 
    }

    // intermediate camera frame.
    private CameraFrame m_output;

    /// <summary>
    /// Calculate the intermediate camera frame between the current calculated frame
    /// and the last frame.
    /// </summary>
    public void LateUpdate()
    {        
        if (m_provider != null)
        {
            CameraFrame reference = m_provider.GetFrame();

            // slightly lerp between frames for now simply for the FOV
            if (Elasticity != 0)
            {
                // Each step moves 1/Elasticity of the remaining gap per second. Worked example:
                // with Elasticity 2, a Fov gap of 20 and deltaTime 0.1, the step is 1. A deltaTime
                // larger than Elasticity overshoots. Position is never updated here.
                m_output.Fov = m_output.Fov + ((reference.Fov - m_output.Fov) / Elasticity) * Time.deltaTime;
                m_output.Radius = m_output.Radius + ((reference.Radius - m_output.Radius) / Elasticity) * Time.deltaTime;

                // The rotation speed is proportional to the remaining angle, so the turn slows as
                // it closes in.
                float speed = (Quaternion.Angle(m_output.Rotation, reference.Rotation) / Elasticity);
                if (speed != 0)
                    m_output.Rotation = Quaternion.RotateTowards(m_output.Rotation, reference.Rotation, speed * Time.deltaTime);
                // The target only follows if the output already had one, so a null target stays
                // null. If the reference target is null, the difference is null and the output
                // target becomes null.
                m_output.Target = (m_output.Target != null) ? m_output.Target.Value + (((reference.Target - m_output.Target) / Elasticity) * Time.deltaTime) : null;
            }
        }
    }

    /// <summary>
    /// Return the intermediate camera frame value.
    /// </summary>
    public override CameraFrame GetFrame()
    {
        return m_output;
    }

    /// <summary>
    /// Create the intermediate camera frame data.
    /// </summary>
    void Awake()
    {
        m_output = new CameraFrame();
    }

    /// <summary>
    /// Seeds from the provider in Start, after Awake has created the placeholder frame.
    /// </summary>
    void Start()
    {
        if (m_provider != null)
            m_output = m_provider.GetFrame().Copy();
    }
}
