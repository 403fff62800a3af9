/*
 * Base hook that CameraController calls, passing the camera and optional target, after placing the
 * camera; Apply does nothing by default.
 */
using UnityEngine;

public class CameraConstraint : MonoBehaviour 
{
    // Virtual interface -------------------------------------------------

    public virtual void Apply(Camera cam, Vector3? target)
    {
    }
}
