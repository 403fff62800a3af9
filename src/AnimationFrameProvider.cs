using UnityEngine;

/// <summary>
/// Provides a camera frame based on the current camera position/rotation/fov
/// and no target.
/// </summary>
[ExecuteInEditMode]
public class AnimationFrameProvider : CameraFrameProvider
{
    /// <summary>
    /// When set, CameraPosition and CameraRotation are read as offsets in this object's local
    /// space. Otherwise they are world values.
    /// </summary>
    [SerializeField]
    public GameObject RelativeTo;

    [SerializeField]
    public Vector3 CameraPosition;

    [SerializeField]
    public Vector3 CameraRotation;

    [SerializeField]
    public float CameraFOV;

    [SerializeField]
    public Animation CameraAnimation;

    /// <summary>
    /// Indicates if there is an object showing the camera's current animation state.
    /// </summary>
    [SerializeField]
    public Camera RecordingAidCamera;

    /// <summary>
    /// The cached result frame object.
    /// </summary>
    CameraFrame m_frame;

    /// <summary>
    /// Cache the output frame.
    /// </summary>
    void Awake()
    {
        m_frame = new CameraFrame();   
    }

    /// <summary>
    /// Stops the animation at start, so it plays only when something starts it later.
    /// </summary>
    void Start()
    {
        if (CameraAnimation != null)
            CameraAnimation.Stop(); 
    }

	// Interface implementation -----------------------------------------------------------

    /// <summary>
    /// Update the output frame with the current camera position/rotation/
    /// fov and no target.
    /// </summary> 
    public override CameraFrame GetFrame()
    {
        if (RelativeTo != null)
        {
            // The offset is rotated by the parent's rotation before the parent's position is
            // added, so the camera orbits with the parent.
            Vector3 newPos = RelativeTo.transform.rotation * CameraPosition;
            Quaternion newRot = RelativeTo.transform.rotation * Quaternion.Euler(CameraRotation);

            m_frame.Position = newPos + RelativeTo.transform.position;
            m_frame.Rotation = newRot;
            m_frame.Fov = CameraFOV;
            // Target is always cleared, so controllers blend this frame by position and never by
            // radius.
            m_frame.Target = null;
        }
        else
        {
            m_frame.Position = CameraPosition;
            m_frame.Rotation = Quaternion.Euler(CameraRotation.x, CameraRotation.y, CameraRotation.z);
            m_frame.Fov = CameraFOV;
            m_frame.Target = null;
        }

        return m_frame;
    }

    /// <summary>
    /// Returns the cached result frame object.
    /// </summary>
    public override CameraFrame GetLastCalculatedFrame()
    {
        return m_frame;
    }
}
