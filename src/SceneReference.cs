using UnityEngine;

/// <summary>
/// Serializes a SceneDescription on a scene object; no loading happens here.
/// </summary>
public class SceneReference : MonoBehaviour 
{
	/// <summary>
	/// Loads path and scene name to use for laoding
	/// </summary>
	[SerializeField]
	private SceneDescription m_sceneData;
	public SceneDescription SceneData { get { return m_sceneData; } 
										set { m_sceneData = value; } }
}
