/*
 * Component storing a list of transforms gathered from a scene along with that scene's path. The
 * scene name is derived as the path's file name without extension, e.g. Levels/Track.unity gives
 * Track.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SceneDescriptor : MonoBehaviour
{
	[SerializeField]
	private List<Transform> m_index = new List<Transform>();            //index of items gathered from the scene 
	public IEnumerable<Transform> Index { get { return m_index; } }

	[SerializeField]
	private String m_indexedScenePath = "UnknownScene";
	public String IndexedSceneName { get { return System.IO.Path.GetFileNameWithoutExtension(m_indexedScenePath); } }
	public String IndexedScenePath { get { return m_indexedScenePath; } set { m_indexedScenePath = value; } }


	public void Collect() {
		//only when loaded from scene
	}
}
