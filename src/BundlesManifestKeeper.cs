/*
 * Keeps the bundle manifest and starts bundle downloads. Each frame Update steps a small state
 * machine: it first tries to authorize the cache service against each CDN entry, then loads the
 * manifest XML, parses it into a path-keyed index and goes idle, which isReady reports. Callers
 * then use RequestBundleDownload, BundleVersion, IsCached and GetSize, all backed by that index.
 * Downloads started here are tracked in a list that Update prunes once each finishes or fails, and
 * ClearBundleDownload disposes one early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class BundlesManifestKeeper : MonoBehaviour {
	private const string c_manifestPath = "BundlesManifest.xml";
	/// <summary>
	/// Lazily filled from PlayerPrefs by TryCount; null means the stored value has not been read
	/// yet.
	/// </summary>
	private static int? m_downloadCount;	//nullable because of static initialisation order

	private struct CDNData
	{
		public string key;
		public string url;
		public string name;
		public long size;
		public bool hasExpiration;
		public int expiration;
	}
	
	/// <summary>
	/// Downloads started by RequestBundleDownload; Update drops entries once Downloaded reports
	/// them finished or failed, and ClearBundleDownload removes one before disposing it.
	/// </summary>
	private List<WWW> m_downloadList = new List<WWW>(10);
	private enum States {
		init,
		loadingManifest,
		idle
	}

	public class	BundleUrlContent {
		public BundleUrlContent() {
		}

		public WWW		BundleWWW { get; set; }	//note: cached in BundleData

		/// <summary>
		/// True only for a finished download without error, so a failed download is neither
		/// preloaded nor downloading.
		/// </summary>
		public bool		IsPreloaded { get { return BundleWWW != null && BundleWWW.isDone && BundleWWW.error == null; } }
		public bool		IsDownloading { get { return BundleWWW != null && !BundleWWW.isDone; } }

	}

	[Serializable]
	public class BundleData {
		[SerializeField]
		private int m_version;
		[SerializeField]
		private int m_size;
		[SerializeField]
		private string m_path;
		[SerializeField]
		private string m_fileName;
		[SerializeField]
		private DateTime m_date;

		[XmlAttribute("version")]
		public int Version { get { return m_version; } set { m_version = value; } }
		[XmlAttribute("size")]
		public int Size { get { return m_size; } set { m_size = value; } }
		[XmlAttribute("path")]
		public string Path { get { return m_path; } set { m_path = value; } }
		[XmlAttribute("fileName")]
		public string FileName { get { return m_fileName; } set { m_fileName = value; } }
		[XmlAttribute("date")]
		public DateTime Date { get { return m_date; } set { m_date = value; } }
		[XmlIgnore]
		public BundleUrlContent BundleUrlContent { get; set; }
	}

	[Serializable]
	public class ManifestDataSet {
		/// <summary>
		/// Index keyed by lowercased bundle path, built by ReadManifest; it is not serialized, so
		/// it stays empty until a manifest has been read.
		/// </summary>
		private Dictionary<string, BundleData> m_bundlesData = new Dictionary<string, BundleData>();
		[SerializeField]
		private List<BundleData> m_bundlesToLoad = new List<BundleData>();

		[XmlArray("bundles"), XmlArrayItem("bundle")]
		public List<BundleData> BundlesToLoad { get { return m_bundlesToLoad; } set { m_bundlesToLoad = value; } }
		[XmlIgnore]
		public Dictionary<string, BundleData> BundlesData { get { return m_bundlesData; } }
	};

	private States		m_state;

	private WWW			m_loader;
	/// <summary>
	/// Set once any CDN entry authorizes; while false, BundleVersion returns 0, so downloads bypass
	/// the versioned cache and IsCached is false.
	/// </summary>
	private bool		m_cachingEnabledAndAuthorized;
	public int			m_loadingRequests;

	[SerializeField]
	private ManifestDataSet	m_manifest = new ManifestDataSet();

	/// <summary>
	/// The dictionary key is passed as the second argument of Caching.Authorize; Update stops at
	/// the first entry that authorizes.
	/// </summary>
	private Dictionary<string, CDNData> c_cdns = new Dictionary<string, CDNData>();

	/// <summary>
	/// Count persisted under the PlayerPrefs key DownloadTryCount and used as the web player cache
	/// buster. The setter writes only when the value changes, so TryCount++ with a stored 3 puts 3
	/// in the URL and stores 4.
	/// </summary>
	public static int		TryCount {
								get {
									if (!m_downloadCount.HasValue) {
										m_downloadCount = PlayerPrefs.GetInt("DownloadTryCount", 0);
									}
									return m_downloadCount.Value;
								}
								set {
									if (m_downloadCount != value) {
										m_downloadCount = value;
										PlayerPrefs.SetInt("DownloadTryCount", m_downloadCount.Value);
									}
								}
							}

	/// <summary>
	/// The lookup uses path unchanged; 0 means no versioned cache entry, either because caching is
	/// unauthorized or because the path is not in the index.
	/// </summary>
	public int			BundleVersion(string path) {
							BundleData bundleData;
							if (m_cachingEnabledAndAuthorized && m_manifest.BundlesData.TryGetValue(path, out bundleData))
							{
								return bundleData.Version;
							}
							return 0;
						}

	public static string	BuildURL(string path) {
							if ( !(path.StartsWith("file://") || path.StartsWith("https://") || path.StartsWith("http://")) && path.Length > 0)
							{
								string fullPath = Application.streamingAssetsPath + "/" + path;
								Debug.Log(string.Format("Standalone Path : {0}", fullPath));
								if (Application.platform == RuntimePlatform.IPhonePlayer)
								{
									path = Path.Combine(Application.streamingAssetsPath, path);
								}
								else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
								{
									path = Application.dataPath + "/StreamingAssets/" + path;
								}
								else
								{
									path = Application.streamingAssetsPath + "/" + path;	//use untransformed
								}

								if (!Application.isWebPlayer)
								{
									path = "file://" + path;
								}
							
							}

							return path;
		}

	public bool isReady {
		// Ready once the cache can be used or caching is off, and the manifest stage has finished,
		// whether or not the manifest actually loaded.
		get { 
			return (Caching.ready || !Caching.enabled) && m_state == States.idle; 
		}
	}

	/// <summary>
	/// Disposes the bundle's download and clears it from both its entry and the pending list, so
	/// the next RequestBundleDownload for that path starts a new download; paths not in the index
	/// are ignored.
	/// </summary>
	public void			ClearBundleDownload(string path) {
							BundlesManifestKeeper.BundleData data = null;
							if (m_manifest.BundlesData.TryGetValue(path.ToLower(), out data)) {
								BundlesManifestKeeper.BundleUrlContent urlContent = data.BundleUrlContent;
								if (urlContent.BundleWWW != null)
								{
									m_downloadList.Remove(urlContent.BundleWWW);
									urlContent.BundleWWW.Dispose();
									urlContent.BundleWWW = null;
								}
							}
						}

	/// <summary>
	/// Manifest bundles keep their BundleUrlContent in their BundleData, so repeated requests share
	/// one download until ClearBundleDownload is called. A path outside the manifest gets a new,
	/// unstored content and a new download on every call.
	/// </summary>
	public BundleUrlContent	RequestBundleDownload(string path) {
								BundleUrlContent urlContent = null;
								BundleData data = null;
								if (m_manifest.BundlesData.TryGetValue(path.ToLower(), out data)) {
									urlContent = data.BundleUrlContent;
								}

								if (urlContent == null)
								{
									urlContent = new BundleUrlContent();
								}

								if (urlContent.BundleWWW == null)
								{
									string fullPath = BuildURL(path);
									// Web player URLs get a tc query taken from TryCount, which
									// increments and persists the count so each request uses a
									// distinct URL.
									if (Application.isWebPlayer)
									{
										//cache buster
										fullPath = string.Format("{0}?tc={1}", fullPath, TryCount++);
									}

									// Version 0 means there is no usable versioned entry, so the
									// download skips the cache; otherwise Unity's cache serves or
									// stores the bundle under that version.
									if(data != null && data.Version > 0)
									{
										urlContent.BundleWWW = WWW.LoadFromCacheOrDownload(fullPath, data.Version);
										Debug.Log(string.Format("Start bundle download (cached): '{0}':{1}", fullPath, data.Version));
									}
									else
									{
										urlContent.BundleWWW = new WWW(fullPath);
										Debug.Log(string.Format("Start bundle download (ommit cache): '{0}'", fullPath));
									}
									m_downloadList.Add(urlContent.BundleWWW);
								}
								return urlContent;
							}

	void Update() {
		m_loadingRequests = BundleCache.RequestsToHandle;
		switch(m_state) {
			case States.init: {
				// Authorization is attempted only when caching is enabled, and the loop breaks at
				// the first CDN entry that succeeds. The manifest load starts in the same frame
				// either way.
				if( Caching.enabled ) {
					foreach (KeyValuePair<string, CDNData> data in c_cdns)
					{
							bool authorized = false;
							if(data.Value.hasExpiration)
							{
								authorized = Caching.Authorize(data.Value.name, data.Key, data.Value.size, data.Value.expiration, data.Value.key);
							}
							else
							{
								authorized = Caching.Authorize(data.Value.name, data.Key, data.Value.size, data.Value.key);
							}
							if (!authorized)
							{
							Debug.LogWarning(string.Format("Cannot authorize to cache service. Key for:'{0}' on '{1}'", data.Key, Application.absoluteURL));
							}
							else
							{
								m_cachingEnabledAndAuthorized = true;
								Debug.LogWarning(string.Format("Authorization succesful for:'{0}' on '{1}'",data.Key, Application.absoluteURL));
								break;
							}
					}
				}
				m_loader = new WWW(BuildURL(c_manifestPath));
				m_state = States.loadingManifest;
				break;}
			case States.loadingManifest: {
				if (m_loader != null) {
					// A failed manifest load leaves the current manifest data in place, but the
					// state still moves to idle.
					if(m_loader.isDone) {	// Manifest recieved
						if (m_loader.error == null) {
							ReadManifest(m_loader.text);
						}
						m_loader.Dispose();

						m_state = States.idle;
					}
				}
				else {
					m_state = States.idle;
				}
				break;
			}
		}

		// Runs in every state, so finished or failed downloads are dropped from the list even
		// while the manifest is loading.
		m_downloadList.RemoveAll(Downloaded);
	}

	private static bool Downloaded (WWW bundleEntry)
	{
		// Treats an errored download as finished too.
		return bundleEntry.isDone || bundleEntry.error != null;
	}

	/// <summary>
	/// Null or empty text leaves the current manifest untouched.
	/// </summary>
	private void ReadManifest(string xmlData) {
		if (xmlData != null && xmlData.Length > 0) {
			StringReader stringReader = new StringReader(xmlData);
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// A null resolver stops the reader from fetching external resources referenced by the
			// XML.
			readerSettings.XmlResolver = null;
			XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings);
			XmlSerializer serializer = new XmlSerializer(typeof(ManifestDataSet));
			// Replaces the whole data set, including its lookup index, with the deserialized one.
			this.m_manifest = serializer.Deserialize(xmlReader) as ManifestDataSet;
			xmlReader.Close();
			stringReader.Close();

			foreach (BundleData bundleData in m_manifest.BundlesToLoad) {
				// Each entry gets its own download holder; a later entry with the same lowercased
				// path overwrites the earlier one in the index.
				bundleData.BundleUrlContent = new BundleUrlContent();
				m_manifest.BundlesData[bundleData.Path.ToLower()] = bundleData;
			}

			// Orders BundlesToLoad smallest first, so sizes 900, 120 and 40 become 40, 120 and
			// 900; the index is unaffected.
			m_manifest.BundlesToLoad.Sort((BundleData x, BundleData y) => {
				return x.Size.CompareTo(y.Size);
			});
        }
	}

	internal bool IsCached(string Path)
	{
		int BundleVersion = this.BundleVersion(Path);
		// Checks the plain URL from BuildURL, without the web player's tc query, against the
		// manifest version.
		return BundleVersion != 0 && m_cachingEnabledAndAuthorized && Caching.IsVersionCached(BuildURL(Path), BundleVersion);
	}

	internal int GetSize(string path)
	{
	 	BundleData data = null;
		// A path not found in the index gives 0.
		if (m_manifest.BundlesData.TryGetValue(path, out data)) {
			return data.Size;
		}
		return 0;
	}

}
