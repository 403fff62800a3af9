/*
 * Instantiates one prefab, named in m_description, from a bundle shared through BundleCache, and
 * passes each copy to the caller's callback. Instantiate requests the bundle and only queues the
 * call. Update then waits for the bundle, starts an async asset load for each queued call and
 * fires the callback when that load is done. If the bundle reports an error before it becomes
 * ready, the queued calls get a null instance. OnDestroy releases the bundle through the base
 * Unload.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class AssetBundleProxy : BundleProxy
{
    [SerializeField] private AssetDescription m_description = new AssetDescription();
    public AssetDescription SceneData
    {
        get { return m_description; }
    }

    class InstantiateRequest
    {
        public BundleProxy.InstanceCreatedDelegate Callback { get; set; }
        public AssetBundleRequest Request { get; set; }
        public object[] Parameters { get; set; }
    }

    #region private data
    /// <summary>
    /// Calls arrive in m_incomingRequest and wait there until the bundle is ready. m_requests holds
    /// calls whose asset load is running, and m_handledRrequests collects finished ones so they are
    /// removed after the loop rather than while it walks the list.
    /// </summary>
    private List<InstantiateRequest> m_incomingRequest = new List<InstantiateRequest>();
    private List<InstantiateRequest> m_requests = new List<InstantiateRequest>();
    private List<InstantiateRequest> m_handledRrequests = new List<InstantiateRequest>();
    #endregion

    public override void Load()
    {
        if (Bundle == null)
        {
            Bundle = BundleCache.RequestBundle(m_description.Path);
        }
    }

    protected override void Instantiate(UnityEngine.Transform newRoot, BundleProxy.InstanceCreatedDelegate callback, params object[] parameters)
    {
        Load();
        m_incomingRequest.Add(new InstantiateRequest { Callback = callback, Parameters = parameters });
    }

	void OnDestroy()
	{
		Unload();
	}

    void Update()
    {
        // Nothing happens until Load has asked the cache for a bundle.
        if (Bundle == null)
            return;
        if (Bundle.IsReady)
        {
            if (m_incomingRequest.Count > 0)
            {
                m_requests.AddRange(m_incomingRequest);
                m_incomingRequest.Clear();
            }
            for (int i = 0; i < m_requests.Count; ++i)
            {
                InstantiateRequest request = m_requests[i];
                // A call's asset load starts on the first frame it is active, and each call starts
                // its own load of the same prefab.
                if (request.Request == null)
                {
                    request.Request = Bundle.Bundle.Unity5Compat_LoadAssetAsync(m_description.PrefabName, typeof(GameObject));
                }
                // A finished load with no asset answers the callback with no instance.
                if (request.Request != null && request.Request.isDone)
                {
                    GameObject instance = request.Request.asset != null ? Instantiate(request.Request.asset) as GameObject : null;
                    if (request.Callback != null)
                    {
                        request.Callback(instance, request.Parameters);
                    }
                    m_handledRrequests.Add(request);
                }
            }
            if (m_handledRrequests.Count > 0)
            {
                m_requests.RemoveAll(x => m_handledRrequests.Contains(x));
                m_handledRrequests.Clear();
            }

        }
        else if (Bundle.Error != null)
        {
            // The bundle failed, so the waiting requests are answered with no instance.
            List<InstantiateRequest> failed = new List<InstantiateRequest>(m_incomingRequest);
            // The list is copied and cleared before any callback runs. A callback that queues a
            // new call therefore does not change the list being walked, and the new call waits for
            // a later frame.
            m_incomingRequest.Clear();
            foreach (InstantiateRequest request in failed)
            {
                if (request.Callback != null)
                {
                    request.Callback(null, request.Parameters);
                }
            }
        }
    }
}
