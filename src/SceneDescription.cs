using System;
using UnityEngine;

/// <summary>
/// A bundle path plus the scene to load additively from it.
/// </summary>
[Serializable]
public class SceneDescription : BundleDescription
{
	[SerializeField]
	string m_sceneName = string.Empty; //when empty the path is loaded as bundle only
	public string SceneName 
	{
		get { return m_sceneName; }
		set { m_sceneName = value; }
	}
}
