using UnityEngine;

/// <summary>
/// Combines the output of two frame providers and calculates the position/direction/fov
/// as the output based on the blend ratio
/// </summary>
[ExecuteInEditMode]
public class CameraFrameBlender : CameraFrameProvider
{
    /// <summary>
    /// Frame provider 1.
    /// </summary>
    [SerializeField]
    public CameraFrameProvider Provider1;

    /// <summary>
    /// Frame provider 2.
    /// </summary>
    [SerializeField]
    public CameraFrameProvider Provider2;

    /// <summary>
    /// A ratio between provider 1 and 2 to use when calculating output.
    /// </summary>
    [SerializeField]
    public float BlendRatio = 0.5f;

    /// <summary>
    /// The persistent output camera frame.
    /// </summary>
    CameraFrame m_output;

    // ICameraFrameProvider implementation ------------------------

    public override CameraFrame GetFrame()
    {
        // If either provider is missing, the last output is returned unchanged, which is a default
        // frame before the first blend.
        if (Provider1 != null && Provider2 != null)
        {
            // The clamp writes back into the serialized field, so an out-of-range inspector value
            // is corrected.
            BlendRatio = Mathf.Clamp01(BlendRatio);
            CameraFrame frame1 = Provider1.GetFrame();
            CameraFrame frame2 = Provider2.GetFrame();

            // Only Lerp is called here; CameraFrameBlender does not override
            // GetLastCalculatedFrame, so that returns null from the base class.
            m_output.Lerp(frame1, frame2, BlendRatio);
        }

        return m_output;
    }

    void Awake()
    {
        m_output = new CameraFrame();
    }
}
