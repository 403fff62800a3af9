using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the failed asserts on screen; valid once one is in the scene.
/// </summary>
public class AssertPopupManager : MonoBehaviour
{
	private static AssertPopupManager s_instance;

	private List<string> m_popups = new List<string>();

	public static bool IsValid { get { return s_instance != null; } }

	public static AssertPopupManager Instance { get { return s_instance; } }

	private void Awake()
	{
		s_instance = this;
	}

	public void CreateAssertPopup(string message)
	{
		m_popups.Add(message);
	}

	private void OnGUI()
	{
		for (int i = 0; i < m_popups.Count; ++i)
		{
			GUI.TextArea(new Rect(16, 16 + i * 64, Screen.width - 32, 56), m_popups[i]);
		}
	}
}
