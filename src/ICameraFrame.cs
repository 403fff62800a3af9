using UnityEngine;

/// <summary>
/// CameraFrame interface
/// </summary>
public interface ICameraFrame
{
	/// <summary>
	/// Position of the camera
	/// </summary>
	Vector3 Position { get; set; }

	/// <summary>
	/// Rotation of the camera
	/// </summary>
	Quaternion Rotation { get; set; }

	/// <summary>
	/// Our target field of view of the camera
	/// </summary>
	float Fov { get; set; }

	/// <summary>
	/// Target of the camera
	/// </summary>
	Vector3? Target { get; set; }

	/// <summary>
	/// Orbit radius of the camera
	/// </summary>
	float Radius { get; set; }
}
