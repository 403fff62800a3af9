using UnityEngine;

/// <summary>
/// Provides a frame of input for a camera controller or other object to
/// interpret as a position/rotation and field of view. If you create a new camera
/// frame, it shouldn't include rotation or field of view. Leave them as defaults.
/// </summary>
[System.Serializable]
public class CameraFrame : ICameraFrame
{
    /// <summary>
    /// Creates a default camera frame.
    /// </summary>
    public CameraFrame() { }

    /// <summary>
    /// Get or set the position of the camera, unless a target is used, in which case
    /// the position is calculated based on a line in the look direction of the previously
    /// calculated radius.
    /// </summary>
    public Vector3 Position { get; set;  }

    /// <summary>
    /// Get or set the rotation direction of the camera.
    /// </summary>
    public Quaternion Rotation { get; set; }

    /// <summary>
    /// Get or set the field of view of the camera.
    /// </summary>
    public float Fov { get; set; }

    /// <summary>
    /// Get or set the target of the camera. If null, then target calculations will
    /// not be needed.
    /// </summary>
    public Vector3? Target { get; set; }

    /// <summary>
    /// Get the distance between the next calculated position in the look direction
    /// and the target.
    /// </summary>
    public float Radius { get; set; }


    /// <summary>
    /// Calculate and return a position fo the frame based on the radius, target and
    /// rotation or return the existing position.
    /// </summary>
    public static Vector3 CalculatePosition(ICameraFrame frame)
    {
        // When a target exists, Position is ignored. Worked example: target (0,0,10), identity
        // rotation and radius 4 give position (0,0,6).
        if (frame.Target != null)
        {
            return frame.Target.Value - frame.Rotation * (Vector3.forward * frame.Radius);
        }
        else
            return frame.Position;
    }

    /// <summary>
    /// Calculate the new target of the camera using the reference target. The reference target is
    /// a point on the original camera plane which can be compared to se behavior against position based
    /// camera frames where only the ordering of position insertion determines the change in camera
    /// distance/field of view - so the distance to the camera is changed to not jitter during interpolation.
    /// </summary>
    public static void CalculateTargetAndRadius(ICameraFrame frame, Vector3 referenceTarget)
    {
        Vector3 rotdir = frame.Rotation * Vector3.forward;
        Ray ray = new Ray(frame.Position, rotdir);
        // The plane passes through the reference target and faces the camera, so Radius becomes
        // the distance along the view to that depth. If the ray misses, the frame is left
        // unchanged and its Target stays null.
        Plane plane = new Plane(-ray.direction, referenceTarget);
        float dist = 0;
        if (plane.Raycast(ray, out dist))
        {
            frame.Radius = dist;
            frame.Target = ray.GetPoint(frame.Radius);
        }
    }

    /// <summary>
    /// Creates and returns a new copy of this camera frame.
    /// </summary>
    public CameraFrame Copy()
    {
        // MemberwiseClone is a shallow copy. All fields are value types, so the copy is
        // independent.
        return (CameraFrame)this.MemberwiseClone();
    }

    /// <summary>
    /// Copies the value of this frame to the provided frame.
    /// </summary>
    public CameraFrame CopyTo(CameraFrame frame)
    {
        if (frame != null)
        {
            frame.Position = this.Position;
            frame.Target = this.Target;
            frame.Fov = this.Fov;
            frame.Radius = this.Radius;
            frame.Rotation = this.Rotation;
        }
        return frame;
    }


    /// <summary>
    /// Lerp two Position and Target values.
    /// </summary>
    public static Vector3? Lerp(Vector3? from, Vector3? dest, float t)
    {
        // If only one side has a value, it is returned unchanged; if neither does, the result is
        // null.
        if (from != null && dest != null)
            return Vector3.Lerp(from.Value, dest.Value, t);
        else if(from != null)
            return from;
        else
            return dest;
    }

    /// <summary>
    /// Lerp this frame data of two different camera frames along a 0-1 value - where
    /// 0 is the from frame data, and 1 is the dest frame data.
    /// </summary>
    /// <param name="fromFrame"></param>
    /// <param name="toFrame"></param>
    /// <param name="t"></param>
    public void Lerp(ICameraFrame fromFrame, ICameraFrame toFrame, float t)
    {
        Lerp(fromFrame, toFrame, t, t, t, t, t, t, this);
    }

    /// <summary>
    /// Similar to Lerp, but using different 0-1 values for position, radius, rotation and target.
    /// </summary>
    public void Lerp(ICameraFrame fromFrame, ICameraFrame toFrame, float posT, float radiusT, float rotT, float targetT, float fovT, float offsetT)
    {
        Lerp(fromFrame, toFrame, posT, radiusT, rotT, targetT, fovT, offsetT, this);
    }

    /// <summary>
    /// Static method for Lerping between 2 camera frames provided individual time values for each (0-1) and placing
    /// the calculated frame into the passed output.
    /// </summary>
    public static void Lerp(ICameraFrame fromFrame, ICameraFrame toFrame, float posT, float radT, float rotT, float tarT, float fovT, float offT, ICameraFrame output)
    {
        // if either of the frame contain a target, lerp between positions using the radius and target
        if (fromFrame.Target != null || toFrame.Target != null)
        {
            // if one does not have a target, create one using the reference of the otehr
            // so the subsequent positions don't jump around
            if (fromFrame.Target == null)
                CalculateTargetAndRadius(fromFrame, toFrame.Target.Value);
            else if (toFrame.Target == null)
                CalculateTargetAndRadius(toFrame, fromFrame.Target.Value);

            output.Radius = Mathf.Lerp(fromFrame.Radius, toFrame.Radius, radT);
            output.Target = CameraFrame.Lerp(fromFrame.Target, toFrame.Target, tarT);
            output.Fov = Mathf.Lerp(fromFrame.Fov, toFrame.Fov, fovT);
            output.Rotation = Quaternion.Slerp(fromFrame.Rotation, toFrame.Rotation, rotT);
            output.Position = CalculatePosition(output);
        }
        else
        {
            output.Position = Vector3.Lerp(fromFrame.Position, toFrame.Position, posT);
            output.Fov = Mathf.Lerp(fromFrame.Fov, toFrame.Fov, fovT);
            output.Rotation = Quaternion.Slerp(fromFrame.Rotation, toFrame.Rotation, rotT);
        }
    }

    /// <summary>
    /// A method for slerping between 2 quaternions while taking the euler
    /// values into account to see if they are equivilent or not.
    /// </summary>
    static private Quaternion SafeSlerp(Quaternion a, Quaternion b, float t)
    {
        // eulerAngles already returns values from 0 to 360, so the negative checks never trigger.
        // LerpAngle takes the shortest way around for each axis.
        Vector3 start = a.eulerAngles;
        Vector3 end = b.eulerAngles;

        // if negative, make them positive
        if (start.x < 0)
            start.x += 360;
        if (start.y < 0)
            start.y += 360;
        if (start.z < 0)
            start.z += 360;

        if (end.x < 0)
            end.x += 360;
        if (end.y < 0)
            end.y += 360;
        if (end.z < 0)
            end.z += 360;

        Vector3 result = Vector3.zero;
        result.x = Mathf.LerpAngle(start.x, end.x, t);
        result.y = Mathf.LerpAngle(start.y, end.y, t);
        result.z = Mathf.LerpAngle(start.z, end.z, t);

        return Quaternion.Euler(result);
    }

    /// <summary>
    /// Draw this camera frame a pair of points representing the position and the target
    /// or the position and a point in the direction of the frames rotation.
    /// </summary>
    public static void Draw(ICameraFrame frame)
    {
        if (frame != null)
        {
            Vector3 pos = CalculatePosition(frame);
            // With no target, a 10-unit line along the view direction is drawn: red means a
            // target-based frame, green a position-based one.
            Vector3 tar = (frame.Target != null) ? frame.Target.Value : pos + (frame.Rotation * (Vector3.forward * 10));
            if (frame.Target != null)
                Debug.DrawLine(pos, tar, Color.red);
            else
                Debug.DrawLine(pos, tar, Color.green);
        }
    }
}
