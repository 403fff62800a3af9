using UnityEngine;

/// <summary>
/// Serves as a provider that can be viewed and interpreted as a camera frame
/// in the editor and nowhere else.
/// </summary>
[ExecuteInEditMode]
public class BasicCameraFrameProvider : CameraFrameProvider 
{
    /// <summary>
    /// A serializable camera frame.
    /// </summary>
    [SerializeField]
    public CameraFrame Frame;

    // Interface implementation -----------------------------------

    /// <summary>
    /// Return the value of this objects camera frame.
    /// </summary>
    public override CameraFrame GetFrame()
    {
        // Returns the serialized instance itself, so callers that write to it change the stored
        // frame.
        return Frame;
    }

    /// <summary>
    /// Return the value of this objects camera frame.
    /// </summary>
    public override CameraFrame GetLastCalculatedFrame()
    {
        return Frame;
    }

}
