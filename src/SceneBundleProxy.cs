/*
 * Loads a scene bundle by passing a load request to SceneManager. When the scene root arrives, it
 * is reparented under the requested transform and handed to the caller's callback with the
 * caller's parameters. The stored request also supplies the bundle reference, so Bundle is null
 * before Instantiate runs and again after Unload.
 */
using System;
using UnityEngine;

[Serializable]
public class SceneBundleProxy : BundleProxy 
{
	private class InstanceRequest : SceneManager.SceneLoadRequest
	{
		public Transform NewParent { get; set; }
		public BundleProxy.InstanceCreatedDelegate InstanceCreated { get; set; }
		public object[] CallbackParams { get; set; }
	}
	/// <summary>
	/// Only the latest request is kept, and a new Instantiate replaces it.
	/// </summary>
	private InstanceRequest m_request = null;	//perma scene reference

	[SerializeField]
	private SceneDescription m_descrition = new SceneDescription();
	public	SceneDescription SceneData { get { return m_descrition; } }

	/// <summary>
	/// Does nothing, because loading starts in Instantiate through the scene request.
	/// </summary>
	public override void Load() {
	}

	protected override void Instantiate(Transform newRoot, BundleProxy.InstanceCreatedDelegate callback, params object[] parameters) {
		m_request = new InstanceRequest {
			Description = m_descrition,
			OnLoaded = Instantiated,
			NewParent = newRoot,
			InstanceCreated = callback,
			CallbackParams = parameters,
		};

		SceneManager.Instance.RequestScene(m_request);
	}

	void Instantiated(SceneManager.SceneLoadRequest request) {
		// A null SceneRoot means the load failed, and the callback is never invoked.
		if (request.SceneRoot != null) {	//success
			InstanceRequest concreteRequest = request as InstanceRequest;
			if (concreteRequest != null) {
				concreteRequest.SceneRoot.parent = concreteRequest.NewParent;	//scene structure makes no sense
				if (concreteRequest.InstanceCreated != null) {
					concreteRequest.InstanceCreated(concreteRequest.SceneRoot.gameObject, concreteRequest.CallbackParams);
				}
			}
		}
	}

	public override IBundleReference Bundle {
		get {
			if (m_request != null)
			{
				return m_request.BundleReference;
			}
			return null;
		}
		set {
			// The bundle comes only from the scene request, so it cannot be assigned.
			throw new NotSupportedException();
		}
	}

	public override void Unload() {
		m_request = null;
		base.Unload();
	}
}
