using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the failed asserts to show on screen; valid once one is in the scene.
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
}
