using UnityEngine;

/// <summary>
/// Blends the frames of a wide screen and a narrow screen provider based on
/// the current aspect ratio of the screen.
/// </summary>
[ExecuteInEditMode]
public class CameraAspectRatioProvider : CameraFrameProvider
{
    /// <summary>
    /// The provider to use when the current resolution is wider than the expected ratio.
    /// </summary>
    [SerializeField]
    private CameraFrameProvider m_wideProvider;

    /// <summary>
    /// The provider to use when the current resolution is narrower than the expected ratio.
    /// </summary>
    [SerializeField]
    private CameraFrameProvider m_narrowProvider;

    /// <summary>
    /// The witdth/height of an expected wide screen resolution. Used to calculate
    /// the ratios.
    /// </summary>
    [SerializeField]
    Vector2 m_wideScreenDimensions = new Vector2(1024, 768);

    /// <summary>
    /// The width/height of a narrow screen. A calculated ratio is lerped between
    /// wide screen and narrow screen.
    /// </summary>
    [SerializeField]
    Vector2 m_narrowScreenDimensions = new Vector2(1024, 768);

    
    /// <summary>
    /// The output frame. Cached and reused.
    /// </summary>
    private CameraFrame m_output = null;

    /// <summary>
    /// Initializes the output frame.
    /// </summary>
    void Awake()
    {
        m_output = new CameraFrame();
    }

    // Provider interface ----------------------------------------------

    /// <summary>
    /// Calculates the output frame based on the aspect ratio providers, but
    /// also based on the devices current aspect ratio.
    /// </summary>
    public override CameraFrame GetFrame()
    {

        // Worked example: a 1280x720 screen gives 1.78. With narrow 4:3 (1.33) and wide 16:9
        // (1.78), lerp comes to 1, which is fully wide. A zero screen height gives infinity before
        // the clamp.
        float currRatio = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
        float wideRatio = m_wideScreenDimensions.x / m_wideScreenDimensions.y;
        float narrowRatio = m_narrowScreenDimensions.x / m_narrowScreenDimensions.y;

        // if beyond the gap between the ratios, just do one; equal ratios leave no gap, so the side
        // of the screen's ratio picks one
        float lerp = (wideRatio != narrowRatio) ? Mathf.Clamp01((currRatio - narrowRatio) / (wideRatio - narrowRatio)) : (currRatio < narrowRatio ? 0.0f : 1.0f);

        // Both providers must be assigned; a null reference here throws. Position is not blended,
        // only Fov, Radius, Rotation and Target.
        CameraFrame nFrame = m_narrowProvider.GetFrame();
        CameraFrame wFrame = m_wideProvider.GetFrame();

        m_output.Fov = Mathf.Lerp(nFrame.Fov, wFrame.Fov, lerp);
        m_output.Radius = Mathf.Lerp(nFrame.Radius, wFrame.Radius, lerp);
        m_output.Rotation = Quaternion.Slerp(nFrame.Rotation, wFrame.Rotation, lerp);

        // Target is slerped as a direction from the origin, not lerped. If only one frame has a
        // target, that target is used unchanged.
        if (nFrame.Target.HasValue && wFrame.Target.HasValue)
            m_output.Target = Vector3.Slerp(nFrame.Target.Value, wFrame.Target.Value, lerp);
        else if (nFrame.Target.HasValue)
            m_output.Target = nFrame.Target.Value;
        else if (wFrame.Target.HasValue)
            m_output.Target = wFrame.Target.Value;
        else
            m_output.Target = null;

        return m_output;
    }

    /// <summary>
    /// Returns the last calculated output frame.
    /// </summary>
    public override CameraFrame GetLastCalculatedFrame()
    {
        return m_output;
    }

}
