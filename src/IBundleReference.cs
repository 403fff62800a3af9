using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is an opaque reference to a loaded bundle in our <see cref="BundleCache"/>
/// </summary>
public interface IBundleReference
{
    /// <summary>
    /// The Bundle that this reference contains
    /// </summary>
    AssetBundle Bundle { get; }

    /// <summary>
    /// Has the containing Bundle been downloaded to the phone yet
    /// </summary>
    bool IsDownloaded { get; }

    /// <summary>
    /// Is it safe to use the contents of this Bundle? It's safe to ignore this and simply call Wait and
    /// use the bundle when that coroutine terminates, but building async logic with this flag is perfectly
    /// valid
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// Returns the path that this Bundle was stored in locally on disk
    /// </summary>
    string Path { get; }

    /// <summary>
    /// A human readable error message if something went wrong downloading this reference
    /// </summary>
    string Error { get; }

    /// <summary>
    /// A true error code if something went wrong in downloading this reference
    /// </summary>
    BundleCache.ErrorCode ErrorCode { get; }

    /// <summary>
    /// <see cref="IEnumerator"/> capable of waiting for the reference to either complete or
    /// encounter a problem while downloading
    /// </summary>
    /// <remarks>
    /// Just don't try and talk to the bundle until this coroutine is complete
    /// </remarks>
    /// <example>
    ///	<code>
    ///		IBundleReference ourReference = bundleCache.Load("bundle-url");
    ///		
    ///		yield return ourReference.Wait();
    ///		
    ///		if(ourReference.Bundle == null)
    ///		{
    ///			Debug.LogWarning("IBundleReference " + ourReference.Path + " has a null Bundle");
    ///		}
    ///	</code>
    ///	</example>
    IEnumerator Wait();

    /// <summary>
    /// Internal State of download for the underlying Bundle
    /// </summary>
    BundleCache.DownloaderStates DownloadState { get; }

    /// <summary>
    /// Returns the download progress for this Bundle
    /// </summary>
    /// <remarks>
    /// Accurately returns download progress even for bundles that aren't cached yet (by storing
    /// the total bundle size in the cache)
    /// </remarks>
    float Progress { get; }

    /// <summary>
    /// Does this bundle currently chill in the cache
    /// </summary>
    bool IsCached { get; }

    /// <summary>
    /// The size of this bundle
    /// </summary>
    int Size { get; }
}
