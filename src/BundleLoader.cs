/*
 * Gives IAssetBundle access to the single bundle described by BundleData. Load starts a coroutine
 * that requests the bundle from BundleCache, waits on the reference, loads all assets and sets
 * BundleLoaded. Each IAssetBundle method returns null until then, and also when the bundle lacks
 * the asset. Unload unloads the bundle but keeps the reference, while ReleaseBundle also hands the
 * reference back to the cache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class BundleLoader : MonoBehaviour, IAssetBundle
{
    GameObject IAssetBundle.Instantiate(string assetName)
    {
        // Example: with the bundle loaded and holding asset "A", Instantiate("A") returns a new
        // copy with no parent; a missing name gives null.
        GameObject l_outcome = null;
        if(BundleLoaded)
        {
            if(Bundle.Bundle.Contains(assetName))
            {
                UnityEngine.Object l_original = Bundle.Bundle.Unity5Compat_LoadAsset(assetName);
                if (l_original != null)
                {
                    l_outcome = Instantiate(l_original) as GameObject;
                }
            }
        }
        return l_outcome;
    }

    UnityEngine.Object IAssetBundle.Load(string assetName)
    {
        UnityEngine.Object l_outcome = null;
        if (BundleLoaded)
        {
            if (Bundle.Bundle.Contains(assetName))
            {
                l_outcome = Bundle.Bundle.Unity5Compat_LoadAsset(assetName);
            }
        }
        return l_outcome;
    }

    UnityEngine.Object IAssetBundle.Load(string assetName, Type typeInfo)
    {
        UnityEngine.Object l_outcome = null;
        if (BundleLoaded)
        {
            if (Bundle.Bundle.Contains(assetName))
            {
                l_outcome = Bundle.Bundle.Unity5Compat_LoadAsset(assetName, typeInfo);
            }
        }
        return l_outcome;
    }

    UnityEngine.Object[] IAssetBundle.LoadAll()
    {
        UnityEngine.Object[] l_outcome = null;
        if (BundleLoaded)
        {
            l_outcome = Bundle.Bundle.Unity5Compat_LoadAllAssets();
        }
        return l_outcome;
    }

    UnityEngine.Object[] IAssetBundle.LoadAll(Type typeInfo)
    {
        UnityEngine.Object[] l_outcome = null;
        if (BundleLoaded)
        {
            l_outcome = Bundle.Bundle.Unity5Compat_LoadAllAssets(typeInfo);
        }
        return l_outcome;
    }
    #region BundleLoader interface

    [SerializeField] private BundleDescription m_bundleData;
    public BundleDescription BundleData { get { return m_bundleData; } set { m_bundleData = value; } }
    public IBundleReference Bundle { get { return m_bundle; } }
    public bool BundleDownloaded { get { return Bundle != null ? Bundle.IsReady : false; } }
    public bool BundleLoaded { get; private set; }

    public void Load()
    {
        Load(downloadOnly: true);
    }

    public void Load(bool downloadOnly)
    {
        StartCoroutine(ProcessLoad(downloadOnly));
    }

    public void Unload()
    {
        // Unload(false) keeps objects already created from the bundle. The reference stays bound,
        // so BundleDownloaded stays true while BundleLoaded becomes false.
        if(Bundle != null && Bundle.IsReady)
        {
            Bundle.Bundle.Unload(false);
            BundleLoaded = false;
        }
    }

    /// <summary>
    /// Hands the reference back to the cache, so the next Load requests the bundle afresh.
    /// </summary>
    public void ReleaseBundle()
    {
        Unload();
        BundleCache.ReleaseBundle(m_bundle);
        m_bundle = null;
    }
    #endregion

    #region protected 
    protected void RequestBundle()
    {
        // Requests only while no reference is held, so later loads reuse the same reference.
        if(m_bundle == null)
        {
            m_bundle = BundleCache.RequestBundle(BundleData.Path);
        }
    }
    #endregion

    #region private
    private IEnumerator ProcessLoad(bool downloadOnly)
    {
        // Waits until the reference is bound or has an error. After an error IsReady is false, so
        // BundleLoaded stays false.
        RequestBundle();
        yield return StartCoroutine(Bundle.Wait());
        if (Bundle.IsReady)
        {
            // The loaded assets are not kept here; only the flag records that this step ran.
            Bundle.Bundle.Unity5Compat_LoadAllAssets();
            BundleLoaded = true;
        }
    }
    private IBundleReference m_bundle;
    #endregion
}
