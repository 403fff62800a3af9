using UnityEngine;

/// <summary>
/// Defines a class that can output a camera frame or positional data associated with
/// a camera frame.
/// </summary>
public class CameraFrameProvider : MonoBehaviour
{
    /// <summary>
    /// Get the current camera frame representing position and/or rotation of the camera.
    /// </summary>
    public virtual CameraFrame GetFrame()
    {
        // Both base methods return null, so callers must check the result; GetCameraPosition does.
        return null;
    }

    /// <summary>
    /// Gets the last camera frame that was calculated via GetFrame.
    /// </summary>
    public virtual CameraFrame GetLastCalculatedFrame()
    {
        return null;
    }

    /// <summary>
    /// Calculate the position of the camera frame from a camera provider, or
    /// assume all zeros if none exists.
    /// </summary>
    public Vector3 GetCameraPosition()
    {
        CameraFrame frame = GetFrame();
        return (frame != null) ? CameraFrame.CalculatePosition(frame) : Vector3.zero;
    }
}
