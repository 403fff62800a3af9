/*
 * Loads a configured list of bundle loaders, filtered by the current loading context, and reports
 * progress, errors and completion over that same filtered set. Each descriptor lists the contexts
 * it belongs to, so the LoadContext in effect when InitiateLoading or a status property runs
 * decides which bundles count. GetBundle ignores contexts and searches all loaded bundles by path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StaticDataLoader : MonoBehaviour
{
	private const string c_staticDataLoaderName = "StaticDataLoader";

	[Serializable]
	private class BundleLoadDescriptor
	{
		public BundleLoader	m_bundleLoader;
		public bool			m_loadInEditor = true;
		public List<LoadingContext> m_contexts = new List<LoadingContext>();
	}

	[SerializeField]
	List<BundleLoadDescriptor> m_bundles = new List<BundleLoadDescriptor>();
	[SerializeField]
	bool	m_loadOnStart = false;

	public enum LoadingContext {
		InitialLoad,
		MinimalLoad,
		GameAssets,
		LicensedCars,
	};

	private LoadingContext m_loadingContext;
	private static StaticDataLoader m_instance = null;

	public static StaticDataLoader Instance { 
		get { 
			if(m_instance==null) {
				// The lookup is by GameObject name, so the loader object must be named
				// StaticDataLoader. When nothing is found, null is returned and the search repeats
				// on the next access.
				GameObject loaderGameObject = GameObject.Find(c_staticDataLoaderName);
				if(loaderGameObject != null) {
					m_instance = 	loaderGameObject.GetComponent<StaticDataLoader>();
				}
			}
			return m_instance; 
		} 
	}

	public List<BundleLoader>	Bundles { get { return m_bundles.ConvertAll(x => x.m_bundleLoader); } }
	public bool LoadingScreenShown { get; set; }
	public LoadingContext LoadContext { get { return m_loadingContext; } set { m_loadingContext = value; } }

	void Awake()
	{
		LoadingScreenShown = false;
		// This goes through Instance, which resolves by object name, so the loader started is the
		// one named StaticDataLoader, not necessarily this component.
		if(m_loadOnStart) {
			Instance.InitiateLoading();
		}
	}

	public float LoadingProgress {
		get {
			float progress = 0.0f;
			float maxProgress = 0.0f;
			if(m_bundles.Count > 0) {
				foreach(BundleLoadDescriptor desc in m_bundles) {
					if(desc.m_contexts.Contains(m_loadingContext)) {
						// Progress is weighted by size: a bundle of size 100 at 0.5 and one of
						// size 300 at 1.0 give (50+300)/400 = 0.875.
						progress += desc.m_bundleLoader.Bundle.Progress * desc.m_bundleLoader.Bundle.Size;
						maxProgress += desc.m_bundleLoader.Bundle.Size;
					}
				}
				// With no matching bundles, or only zero sizes, progress stays 0.
				if(maxProgress > 0.0f) {
					progress /= maxProgress;
				}
			}
			return progress;
		}
	}

	public string CurrentLoadingStage {
		get {
			string name = null;
			// Picks the first matching bundle, in list order, that is past waiting for its
			// manifest and not yet done.
			BundleLoadDescriptor descriptor = m_bundles.Find(bp => bp.m_contexts.Contains(m_loadingContext) && bp.m_bundleLoader.Bundle.DownloadState != BundleCache.DownloaderStates.WaitForManifest
				                                               && bp.m_bundleLoader.Bundle.DownloadState != BundleCache.DownloaderStates.Done);
			if(descriptor != null && (descriptor.m_bundleLoader != null)) {
				name = descriptor.m_bundleLoader.name;
			}
			return name;
		}
	}

	public bool Loaded { get {
			return !m_bundles.Exists(bp => bp.m_contexts.Contains(m_loadingContext) && !bp.m_bundleLoader.BundleLoaded);
		}
	}

	public bool ErrorHasOccurred { get {
			return m_bundles.Exists(bp => bp.m_contexts.Contains(m_loadingContext) && bp.m_bundleLoader.Bundle.Error != null);
		}
	}

	/// <summary>
	/// Unlike Loaded, a bundle with an error counts as finished here.
	/// </summary>
	public bool AllCompleted { get { 
			return !m_bundles.Exists(bp => bp.m_contexts.Contains(m_loadingContext) 
				                       && bp.m_bundleLoader.Bundle.Error == null && !bp.m_bundleLoader.BundleLoaded);
		} 
	}

	public void InitiateLoading()
	{
		foreach(BundleLoadDescriptor desc in m_bundles) {
			if(desc.m_contexts.Contains(m_loadingContext)) {
				desc.m_bundleLoader.Load();
			}
		}
	}

	// to be called elsewhere
	public IAssetBundle GetBundle(string path)
	{
		foreach(BundleLoadDescriptor desc in m_bundles) {
			// The path comparison ignores case, and only loaded bundles are considered.
			if(desc.m_bundleLoader.BundleLoaded && desc.m_bundleLoader.BundleData.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase)) {
				return desc.m_bundleLoader;
			}
		}
		return null;
	}
}
