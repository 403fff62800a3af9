/*
 * Serializable settings with two scene transforms, a state machine reference hidden from the
 * Inspector, and three path strings with defaults.
 */
using System;
using UnityEngine;

	[Serializable]
	public class HSMContext
	{
		public Transform m_sceneProxyRoot;
		public Transform m_controllerRoot;
		[HideInInspector] public HSMStateMachine m_stateMachine;
		public string m_statePath 		= "HSM/States";
		public string m_logicPath 		= "HSM/Logic";
		public string m_scenePath 		= "HSM/Scenes";
	}
