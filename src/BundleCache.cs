/*
 * Shares downloaded asset bundles by path and counts references to them. RequestBundle returns a
 * reference that either points at a cached bundle and raises its count, or joins the single
 * BundleDownloader for that path, which is queued on a BundleDownloaderComponent found or created
 * in the scene. The downloader waits for the manifest keeper, downloads with retries and a
 * timeout, and decrypts the bundle through a second in-memory load when needed. It then caches the
 * bundle and binds every waiting reference, or writes an error into them. ReleaseBundle lowers the
 * count, and at zero the entry leaves the cache and a short-lived component unloads the bundle.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class BundleCache : MonoBehaviour
{
    /// <summary>
    /// Both dictionaries are static, so every caller shares them. A path is in sm_requests from its
    /// first uncached request until its download is finalized or fails, and in sm_cache from
    /// finalization until its count falls to zero.
    /// </summary>
    private static Dictionary<string, Entry> sm_cache = new Dictionary<string, Entry>();
    private static Dictionary<string, BundleDownloader> sm_requests = new Dictionary<string, BundleDownloader>();

    /// <summary>
    /// Stages of one BundleDownloader in order. A failed attempt goes back to WaitForManifest, and
    /// FinalizeDwonload is reached directly when the bundle has no decryption descriptor.
    /// </summary>
    public enum DownloaderStates
    {
        WaitForManifest,
        WaitForDownloader,
        WaitForBundleToLoad,
        FinalizeDwonload,
        Done
    }

    /// <summary>
    /// The values are distinct bits, but each error report sets exactly one of them.
    /// </summary>
    public enum ErrorCode
    {
        OK = 0,
        DownloadError = 1<<0,
        Timeout = 1<<1,
        DecryptionError = 1<<2,
    }

    //==========================================================
    // Internal Interface
    //==========================================================

    public interface IBundleDownloader
    {
        int TryCount { get; }
        /// <summary>
        /// BundleDownloaderComponent calls this once per frame; returning false takes the
        /// downloader out of its active set.
        /// </summary>
        bool Update();
    }

    public interface IBundleRelease
    {
        void Release();
    }

    //==========================================================
    // STATIC Interface
    //==========================================================

    public static IBundleReference RequestBundle(string path)
    {
        // An empty path returns null. A cached path gets a reference already bound to the bundle,
        // plus one more count. Any other path joins that path's downloader, which is created and
        // queued only on the first request. So three requests for an uncached path share one
        // download and add three counts when it is finalized.
        BundleReference lRequest = null;
        if (path.Length > 0)
        {
            lRequest = new BundleReference { Path = path };
            Entry lEntry = null;
            if (sm_cache.TryGetValue(path, out lEntry))
            {
                ++lEntry.RefCount;
                lRequest.Bundle = lEntry.m_bundle;
            }
            else
            {
                BundleDownloader lRequestList;
                // After a failed download the path has left sm_requests, so the next request
                // starts a new download.
                if (!sm_requests.TryGetValue(path, out lRequestList))
                {
                    lRequestList = new BundleDownloader {
                        Path = path
                    };
                    sm_requests.Add(path, lRequestList);
                    BundlesDownloaderManager.AddLoader(lRequestList);
                }
                lRequestList.Add(lRequest);
            }
        }
        return lRequest;
    }

    public static bool ReleaseBundle(IBundleReference bundle)
    {
        // A bound reference gives back one count and is unbound, so releasing it twice counts only
        // once. An unbound reference is still pending and is just dropped from its downloader's
        // list. Returns true only when a cache entry was found, which a pending reference never
        // has.
        Entry lEntry = null;
        BundleReference lBundle = bundle as BundleReference;
        if (lBundle != null)
        {
            if (lBundle.Bundle != null)
            {
                if (sm_cache.TryGetValue(lBundle.Path, out lEntry))
                {
                    --lEntry.RefCount;
                }
                lBundle.Bundle = null;
            }
            else
            {
                BundleDownloader lRequestList;
                if (lBundle.Path.Length > 0 && sm_requests.TryGetValue(lBundle.Path, out lRequestList))
                {
                    lRequestList.Remove(lBundle);
                }
            }
        }
        return lEntry != null;
    }

    #region downloader
    private static BundleDownloaderComponent m_downloader;
    private static BundlesManifestKeeper m_manifestKeeper;


    private static BundleDownloaderComponent BundlesDownloaderManager
    {
        get
        {
            // Finds the scene's BundleDownloaderComponent, or creates a GameObject that holds one,
            // and keeps it in a static field. A destroyed component compares equal to null in
            // Unity, so it is then looked up or created again.
            if (m_downloader == null)
            {
                m_downloader = FindObjectOfType(typeof(BundleDownloaderComponent)) as BundleDownloaderComponent;
                if (m_downloader == null)
                {
                    GameObject lDownloaderContainer = new GameObject("BundleDownloaderComponent");
                    m_downloader = lDownloaderContainer.AddComponent<BundleDownloaderComponent>();
                }
            }
            return m_downloader;
        }
    }

    #endregion
    public static BundlesManifestKeeper ManifestKeeper
    {
        get
        {
            // Uses the same find-or-create pattern as the downloader manager.
            if (m_manifestKeeper == null)
            {
                m_manifestKeeper = FindObjectOfType(typeof(BundlesManifestKeeper)) as BundlesManifestKeeper;
                if (m_manifestKeeper == null)
                {
                    GameObject lManifestKeeperContainer = new GameObject("BundlesManifestKeeper");
                    m_manifestKeeper = lManifestKeeperContainer.AddComponent<BundlesManifestKeeper>();
                }
            }
            return m_manifestKeeper;
        }
    }

    static Entry AddBundle(string path, AssetBundle bundle)
    {
        // Returns null and leaves the existing entry in place when the path is already cached. In
        // either case the path's download request is dropped.
        Entry lEntry = null;
        if(!sm_cache.ContainsKey(path))
        {
            lEntry = new Entry(bundle, path);
            sm_cache.Add(path, lEntry);
        }
        RemoveRequest(path);
        return lEntry;
    }

	static void RemoveRequest(string path)
	{
		sm_requests.Remove(path);
	}

    /// <summary>
    /// Counts paths whose download is queued or still running.
    /// </summary>
    public static int RequestsToHandle
    {
        get { return sm_requests.Count; }
    }

    private class BundleReference : System.IDisposable, IBundleReference
    {
        /// <summary>
        /// The handle callers hold. Bundle is set by the downloader, or by RequestBundle for a
        /// cached path. Error and the error code are written when the download fails, and
        /// DownloadState and Progress mirror the downloader while it runs.
        /// </summary>
        private string m_path;
        private UnityEngine.AssetBundle m_bundle;
        private string m_error;
        private ErrorCode m_errorCode;

        public AssetBundle Bundle
        {
            get { return m_bundle; }
            set { m_bundle = value; }
        }
        public bool IsDownloaded { get; set; }
        /// <summary>
        /// True only while a bundle is bound; a release or a failed download clears it.
        /// </summary>
        public bool IsReady { get { return m_bundle != null; } }
        public string Path { get { return m_path; } set { m_path = value; } }
        public string Error { get { return m_error; } set { m_error = value; } }
        public ErrorCode ErrorCode { get { return m_errorCode; } }
        public void SetErrorCode(ErrorCode code)
        {
            m_errorCode = code;
        }

        public IEnumerator Wait()
        {
            // Polls every 0.1 seconds until a bundle is bound or an error is written, so a
            // coroutine can yield on it.
            while (!IsReady && Error == null)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Releases the loaded bundle, or takes a pending reference out of its downloader.
        /// </summary>
        public void Dispose()
        {
            ReleaseBundle(this);
        }

        public DownloaderStates DownloadState
        {
            get;
            set;
        }

        public float Progress { get; set; }

        public bool IsCached
        {
           // Manifest lookups use the lower-cased path.
           get { return ManifestKeeper.IsCached(Path.ToLower()); }
        }

        public int Size
        {
           get { return ManifestKeeper.GetSize(Path.ToLower()); }
        }
    }


    private class Entry
    {
        private bool m_quitting;

        public Entry(AssetBundle bundle, string path)
        {
            m_bundle = bundle;
            m_path = path;
        }

        public string m_path;
        public AssetBundle m_bundle;
        public int m_refCount;

        public int RefCount
        {
            get
            {
                return m_refCount;
            }
            set
            {
                // Only a change to zero releases the bundle. The entry hands its bundle to a new
                // GameObject with a BundleReleaseComponent, drops its own bundle and removes
                // itself from the cache, so the next request for the path downloads again. Setting
                // the same value does nothing, and the release is skipped while m_quitting is set.
                if (m_refCount != value)
                {
                    m_refCount = value;
                    if (m_refCount == 0 && !m_quitting)
                    {
                        GameObject lReleaserContainer = new GameObject("releaser: " + m_path);
                        BundleReleaseComponent lReleaser = lReleaserContainer.AddComponent<BundleReleaseComponent>();
                        lReleaser.Releaser = new BundleRelease { Bundle = m_bundle, Path = m_path };
                        m_bundle = null;
                        sm_cache.Remove(m_path);
                    }
                }
            }
        }
    }

    private class BundleRelease : IBundleRelease
    {
        #region IBundleRelease implementation

        public string Path { get; set; }

        public AssetBundle Bundle { get; set; }

        public void Release()
        {
            // Unload(true) also destroys objects already loaded from the bundle. Clearing Bundle
            // makes a second Release do nothing.
            if (this.Bundle != null)
            {
                Bundle.Unload(true);
                this.Bundle = null;
            }
        }

        #endregion
    }

    private class BundleDownloader : IBundleDownloader
    {
        #region Downloader properities
        /// <summary>
        /// Allows at most three attempts. The 600-second timeout is measured from the start of the
        /// current attempt.
        /// </summary>
        private const int c_tryCountMax = 3;
        private const double c_downloadTimeout = 600;

        public string Path { get; set; }
        public string URL { get { return BundlesManifestKeeper.BuildURL(Path); } }
        public int Version { get { return ManifestKeeper.BundleVersion(Path.ToLower()); } }
        public int TryCount { get { return m_tryCount; } }

        private int m_tryCount = 0;
        private DownloaderStates m_state;
        private BundlesManifestKeeper.BundleUrlContent m_downloader;
        private AssetBundleCreateRequest m_assetRequest;
        private System.DateTime m_startTimestamp;
        private AssetBundle m_bundle;
        /// <summary>
        /// References waiting on this download. Each one receives the bundle or the error, and
        /// every state or progress change.
        /// </summary>
        private List<BundleReference> m_list = new List<BundleReference>();
        #endregion

        #region reporting
        /// <summary>
        /// Starts at -1 so the first progress value of 0 counts as a change and is reported.
        /// </summary>
        private float m_recentProgress = -1;

        #region reporting help
        public void Add(BundleReference reference)
        {
            m_list.Add(reference);
        }

        public void Remove(BundleReference reference)
        {
            m_list.Remove(reference);
        }

        public DownloaderStates State
        {
            get
            {
                return m_state;
            }
            set
            {
                // Both setters report to the waiting references only when the value actually
                // changes.
                if (m_state != value)
                {
                    m_state = value;
                    ReportBundleDownloadStateChange(m_state, Progress);
                }
            }
        }
        private float Progress
        {
            get
            {
                return m_recentProgress;
            }
            set
            {
                if (value != m_recentProgress)
                {
                    m_recentProgress = value;
                    ReportBundleDownloadStateChange(State, m_recentProgress);
                }
            }
        }
        #endregion

        #endregion

        #region Update logic
        public bool Update()
        {
            // Each call moves at most one stage forward. It returns true while work remains and
            // false once it reaches Done.
            switch (State)
            {
                case DownloaderStates.WaitForManifest:
                    // Each pass through here is a new attempt: the timer restarts and the try
                    // count rises, so a failure on the third attempt is final.
                    if (ManifestKeeper.isReady)
                    {
                        Progress = 0f;
                        m_startTimestamp = System.DateTime.UtcNow;
                        // m_manifestKeeper is already set, because reading ManifestKeeper just
                        // above finds or creates it.
                        m_downloader = m_manifestKeeper.RequestBundleDownload(Path);
                        ++m_tryCount;
                        State = DownloaderStates.WaitForDownloader;
                    }
                    break;
                case DownloaderStates.WaitForDownloader:
                    {
                        if (m_downloader != null && m_downloader.BundleWWW != null)
                        {
                            Progress = m_downloader.BundleWWW.progress;
                        }
                        // Example: an attempt that started 601 seconds ago counts as timed out
                        // even while the download is still running, and it fails at once without a
                        // retry.
                        bool time_out = (DateTime.UtcNow - m_startTimestamp).TotalSeconds > c_downloadTimeout;
                        if (m_downloader.BundleWWW.isDone || time_out)
                        {
                            m_bundle = null;
                            m_assetRequest = null;
                            // A download with an error, or one that timed out, leaves m_bundle
                            // null and falls into the failure handling below.
                            if (m_downloader.BundleWWW.error == null && !time_out)
                            {
                                m_bundle = m_downloader.BundleWWW.assetBundle;
                            }
                            string lError = null;
                            if(m_bundle != null)
                            {
                                // A bundle that carries a prefab with a Decryptor component is
                                // treated as an encrypted wrapper. Its main asset's bytes are
                                // decrypted using the descriptor's Size, and the result is loaded
                                // as a new bundle asynchronously. A bundle without such a prefab
                                // is used as it is.
                                GameObject lDescriptorPrefab = m_bundle.Unity5Compat_LoadAsset("ByndleDescraptor", typeof(GameObject)) as GameObject;
                                Decryptor lDescriptor = null;
                                if(lDescriptorPrefab != null)
                                    lDescriptor = lDescriptorPrefab.GetComponent<Decryptor>();
                                if(lDescriptor != null)
                                {
                                    byte[] lEncrypted = (m_bundle.mainAsset as TextAsset).bytes;
                                    byte[] lDecrypted = EncryptionHelper.DecryptData(lDescriptor.Size, lEncrypted);
                                    lEncrypted = null;
                                    // The wrapper is unloaded whatever the outcome. On success
                                    // m_bundle still holds the non-null wrapper, so the failure
                                    // branch below is skipped, and the wrapper is replaced when
                                    // the async load finishes.
                                    m_bundle.Unload(true);
                                    if(lDecrypted != null)
                                    {
                                        // A failed async load is reported in the next state.
                                        m_assetRequest = AssetBundle.CreateFromMemory(lDecrypted);
                                        State = DownloaderStates.WaitForBundleToLoad;
                                        Progress = 0;
                                    }
                                    else
                                    {
                                        lError = "Decryption failed - check for asserts!";
                                        m_bundle = null;
                                    }
                                    lDescriptor = null;
                                }
                                else
                                {
                                    State = DownloaderStates.FinalizeDwonload;
                                }
                            }
                            // A failure is final when the attempts are used up or on timeout.
                            // Otherwise the download record is cleared and the downloader starts
                            // over from WaitForManifest. The error code is chosen in this order:
                            // timeout, download error, decryption error, then a generic download
                            // error.
                            if(m_bundle == null)
                            {
                                if (m_tryCount >= c_tryCountMax || time_out)
                                {
                                    string lDescription;
                                    ErrorCode lCode = ErrorCode.OK;
                                    if (time_out)
                                    {
                                        lDescription = "Bundle download timeout!";
                                        lCode = ErrorCode.Timeout;
                                    }
                                    else if(m_downloader.BundleWWW.error != null)
                                    {
                                        lDescription = m_downloader.BundleWWW.error;
                                        lCode = ErrorCode.DownloadError;
                                    }
                                    else if (lError != null)
                                    {
                                        lDescription = lError;
                                        lCode = ErrorCode.DecryptionError;
                                    }
                                    else
                                    {
                                        lDescription = "Bundle Download failed, Posibly HTTP 404";
                                        lCode = ErrorCode.DownloadError;
                                    }
                                    // Placeholder {3} takes the code and {2} the description, so
                                    // the code appears before the description in the message.
                                    Debug.LogError(string.Format(
                                        "Downloading bundle failed: '{0}', Progress: {1}\nError: [{3}]:'{2}'",
                                            Path,
                                            m_downloader != null ? m_downloader.BundleWWW.progress : 0f,
                                            lDescription,
                                            lCode
                                        ));
                                    // Removing the path from sm_requests before reporting lets a
                                    // later request start a fresh download.
                                    RemoveRequest(Path);
                                    ReportBundleDownloadError(lDescription, lCode);
                                    State = DownloaderStates.Done;
                                }
                                else
                                {
                                     Debug.LogWarning(string.Format(
                                        "Downloading bundle failed: '{0}' Retrying {2}\nError: '{1}'",
                                            Path,
                                            m_downloader.BundleWWW.error ?? "Bundle Download failed, Posibly HTTP 404",
                                            TryCount
                                        ));
                                    m_manifestKeeper.ClearBundleDownload(Path);
                                    State = DownloaderStates.WaitForManifest;
                                }
                            }
                        }
                    }
                    break;
                case DownloaderStates.WaitForBundleToLoad:
                    {
                        if (m_assetRequest != null)
                        {
                            Progress = m_assetRequest.progress;
                        }
                        // A null bundle from the in-memory load is reported as a decryption error,
                        // with no retry.
                        if (m_assetRequest.isDone)
                        {
                            m_bundle = m_assetRequest.assetBundle;
                            if (m_bundle == null)
                            {
                                RemoveRequest(Path);
                                ReportBundleDownloadError("Decryption failed - check for asserts!", ErrorCode.DecryptionError);
                                State = DownloaderStates.Done;
                            }
                            else
                            {
                                State = DownloaderStates.FinalizeDwonload;
                            }
                        }
                    }
                    break;
                case DownloaderStates.FinalizeDwonload:
                    {
                        // Each waiting reference adds one count and is bound to the entry's
                        // bundle, so the count matches the number of references still waiting.
                        Entry lEntry = AddBundle(Path, m_bundle);
                        State = DownloaderStates.Done;
                        foreach (BundleReference lRequestRef in m_list)
                        {
                            ++lEntry.RefCount;
                            lRequestRef.Bundle = lEntry.m_bundle;
                            lRequestRef.IsDownloaded = true;
                        }
                        if (m_list.Count == 0)
                        {
                            // Nobody waits any more: the count goes to zero as the last release would.
                            ++lEntry.RefCount;
                            --lEntry.RefCount;
                        }
                    }
                    break;
                case DownloaderStates.Done:
                    {
                        // Success and failure both pass through Done, which clears the manifest
                        // keeper's record and ends the downloader.
                        m_manifestKeeper.ClearBundleDownload(Path);
                        return false;
                    }
            }
            return true;
        }
        #endregion

        #region Reporting
        private void ReportBundleDownloadStateChange(DownloaderStates newState, float progress)
        {
            foreach (BundleReference lRequestRef in m_list)
            {
                lRequestRef.DownloadState = newState;
                lRequestRef.Progress = progress;
            }
        }

        private void ReportBundleDownloadError(string error, ErrorCode code)
        {
            // Unbinds each waiting reference and writes the error, which ends its Wait loop.
            foreach (BundleReference lRequestRef in m_list)
            {
                lRequestRef.Bundle = null;
                lRequestRef.Error = error;
                lRequestRef.SetErrorCode(code);
            }
        }
        #endregion
    }
}
