/*
 * Loads scenes one at a time from a queue, downloading their bundle first when needed.
 * RequestScene enqueues a request and wakes the component. Update then runs a state machine whose
 * goto case jumps let several stages complete in one frame, saving the current stage in
 * m_processingState whenever it must wait. A request passes through a bundle download via
 * BundleCache, an additive async level load, adoption of the loaded SceneDescriptor's objects
 * under a root, and finally its OnLoaded callback. When the queue empties, the component disables
 * itself and deactivates its GameObject, so Update stops until the next request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Newtonsoft.Json;
using System.IO;

/// <summary>
/// This component can only be enabled and disabled
/// Use SceneManager.Instance to interface it
/// </summary>
public class SceneManager : MonoBehaviour 
{
	private enum States {
		initBundleDownload,
		waitForBundleDownload,
		loadLevel,
		waitForLoadLevel,
		done,
		idle
	}


	[Serializable]
	public class SceneLoadRequest
	{
		public IBundleReference BundleReference { get; set; }
		public delegate void LoadedDelegate(SceneLoadRequest request);
		public delegate void SceneLoadingErrorDelegate(SceneLoadRequest request, string error);

		[SerializeField]
		private SceneDescription m_description;
		[SerializeField]
		private Transform m_sceneRoot;

		public SceneDescription Description { get { return m_description; } set { m_description = value; } }

		public Transform SceneRoot { get{ return m_sceneRoot; } set { m_sceneRoot = value; } }

		public LoadedDelegate OnLoaded { get; set; }
		public SceneLoadingErrorDelegate OnError { get; set; }
	}

	private Queue<SceneLoadRequest>	m_requests = new Queue<SceneLoadRequest>();
	private SceneLoadRequest m_currentRequest;
	private string m_sceneName;
	private IBundleReference m_bundleEntry;
	private AsyncOperation m_loader;
	/// <summary>
	/// Bundle paths already requested; a scene from such a path always goes through BundleCache
	/// again, even if it is now loadable from the build.
	/// </summary>
	private HashSet<string> m_downloadedBundles = new HashSet<string>();
	/// <summary>
	/// Starts idle so the first enabled Update dequeues a request.
	/// </summary>
	private States m_processingState = States.idle;

	private static SceneManager sm_instance = null;

	// Game Instance Singleton
	public static SceneManager Instance 
	{ 
		get {
			if(sm_instance == null) {
				// Adding the component here runs Awake before sm_instance is set, so the new
				// object starts disabled and inactive until RequestScene wakes it.
				var gameObject = new GameObject("Scene Manager", typeof(SceneManager));
				gameObject.hideFlags |= HideFlags.NotEditable;
				// Survives level loads, so the queue persists across scenes.
				DontDestroyOnLoad(gameObject);
				sm_instance = gameObject.GetComponent<SceneManager>();
			}

			return sm_instance; } 
	}

	public void RequestScene(SceneLoadRequest request) 
	{
		m_requests.Enqueue(request);
		// While a request is in progress the component is already running, so only an idle manager
		// needs waking.
		if (m_currentRequest == null) {
			gameObject.SetActive(true);
			enabled = true;
		}

	}

	public float CurrentLevelProgress {
		get {
			// Reports 0 until a load has been started for the current request.
			if (m_loader!=null){
				return m_loader.progress;
			}
			return 0;
		}
	}

	public string CurentlyProcessedLevel {
		get { return m_sceneName; }
	}

	void Awake() {
		// A second manager destroys its own GameObject.
		if (sm_instance != null && sm_instance != this) {
			Destroy(gameObject);
		}
		else {
			//destroy all scene descriptors as the loaded/bundled scene already has a new instance inited
			UnityEngine.Object[] sceneDescriptors = GameObject.FindObjectsOfType(typeof(SceneDescriptor));
			foreach (UnityEngine.Object descriptor in sceneDescriptors)
			{
				descriptor.hideFlags = HideFlags.None;
				Destroy((descriptor as SceneDescriptor).gameObject);
			}
			enabled = false;
			gameObject.SetActive(false);
		}
	}

	void Update () {
		switch (m_processingState) {
			case States.initBundleDownload: {
				// Each case records its state so that a break resumes there on the next frame.
				m_processingState = States.initBundleDownload;
				if(m_sceneName.Length > 0) {
					string path = m_currentRequest.Description.Path;
					// A bundle is used when the description gives a path and either that path was
					// requested before or the scene isn't loadable yet; an empty scene name skips
					// straight to done.
					if(path.Length > 0 && (m_downloadedBundles.Contains(path) || !Application.CanStreamedLevelBeLoaded(m_sceneName)))
					{
						m_bundleEntry = BundleCache.RequestBundle(path);
						m_currentRequest.BundleReference = m_bundleEntry;

						m_downloadedBundles.Add(path);
						goto case States.waitForBundleDownload;
					}
					else
					{
						goto case States.loadLevel;
					}
				}
				else {
					goto case States.done;
				}
			}
			case States.waitForBundleDownload: {
				m_processingState = States.waitForBundleDownload;
				// A download error is reported through OnError, but loading is still attempted,
				// and that fails unless the scene is available some other way.
				if (m_bundleEntry.Error != null) {
					if(m_currentRequest.OnError != null)
					{
						m_currentRequest.OnError(m_currentRequest, m_bundleEntry.Error);
					}
					goto case States.loadLevel;
				}
				else if (m_bundleEntry.IsReady) {
					goto case States.loadLevel;
				}
				break;
			}
			case States.loadLevel: {
				m_processingState = States.loadLevel;
				if (Application.CanStreamedLevelBeLoaded(m_sceneName)) {
					//register item on root to be nulled when the scene/bundle is unloaded
					if(m_currentRequest.SceneRoot == null) {
						GameObject sceneRoot = new GameObject(m_currentRequest.Description.SceneName  + " Root");
						sceneRoot.transform.localPosition = Vector3.zero;
						sceneRoot.transform.localRotation = Quaternion.identity;
						m_currentRequest.SceneRoot = sceneRoot.transform;
					}
					// Additive loading keeps scenes that are already loaded; m_loader also feeds
					// CurrentLevelProgress.
					m_loader = Application.LoadLevelAdditiveAsync(m_sceneName);
				}
				else {
					// m_bundleEntry is null when no bundle was requested, and the null argument
					// then formats as an empty download error.
					string error = string.Format("Cannot load requested level.'{0}'\nDownload Error: '{1}'", m_sceneName, m_bundleEntry != null ? m_bundleEntry.Error : null);
					Debug.LogError(error);
					// A download error was already reported while waiting for the bundle.
					if(m_currentRequest.OnError != null && (m_bundleEntry == null || m_bundleEntry.Error == null))
					{
						m_currentRequest.OnError(m_currentRequest, error);
					}
					// Failed requests still reach done and receive OnLoaded.
					goto case States.done;
				}
				goto case States.waitForLoadLevel;
			}
			case States.waitForLoadLevel: {
				m_processingState = States.waitForLoadLevel;
				if(m_loader.isDone) {
					//adopt object found
					UnityEngine.Object[] sceneDescriptors = GameObject.FindObjectsOfType(typeof(SceneDescriptor));
					// Only the first SceneDescriptor found is adopted: its non-null indexed
					// transforms move under the request's root, and the descriptor's object is
					// destroyed so later loads don't find it again.
					if (sceneDescriptors.Length >= 1) {
						SceneDescriptor descriptor = sceneDescriptors[0] as SceneDescriptor;
						foreach (Transform transform in descriptor.Index) {
							if (transform != null) {
								transform.SetParent(m_currentRequest.SceneRoot);
							}
						}
						descriptor.hideFlags = HideFlags.None;
						Destroy(descriptor.gameObject);
					}
				}
				else {
					break;
				}
				goto case States.done;
			}
			case States.done: {
				m_processingState = States.done;
				// OnLoaded fires for every finished request, including those that failed and those
				// with an empty scene name.
				if(m_currentRequest.OnLoaded != null)
				{
					m_currentRequest.OnLoaded(m_currentRequest);
				}
				m_currentRequest = null;
				m_processingState = States.idle;
				break;
			}
			case States.idle : {
				m_processingState = States.idle;
				// Because done breaks, the next request is dequeued on the following frame, and
				// the previous bundle and loader are cleared before it starts.
				if (m_requests.Count > 0 && m_currentRequest == null) {
					m_currentRequest = m_requests.Dequeue();

					m_sceneName = m_currentRequest.Description.SceneName;

					m_bundleEntry = null;
					m_loader = null;

					goto case States.initBundleDownload;
				}
				else {
					// Nothing is queued, so updating stops until RequestScene re-enables the
					// component.
					enabled = false;
					gameObject.SetActive(false);
				}
				break;
			}
		}
	}
}
