/*
 * Runs queued bundle downloaders, at most five at a time, and calls each one's Update every frame,
 * dropping those that return false. The component disables itself when nothing is queued or
 * running, and AddLoader enables it again.
 */
using UnityEngine;
using System.Collections.Generic;

internal class BundleDownloaderComponent : MonoBehaviour
{
    const int c_numConcurrentDownloads = 5;

	#region private data 
	private Queue<BundleCache.IBundleDownloader> m_loaders = new Queue<BundleCache.IBundleDownloader>();
	private List<BundleCache.IBundleDownloader> m_currentDownloaders = new List<BundleCache.IBundleDownloader>();
    private List<BundleCache.IBundleDownloader> m_finishedDownloaders = new List<BundleCache.IBundleDownloader>();
	#endregion

	#region public interface (MonoBeh)
    public void AddLoader(BundleCache.IBundleDownloader bundle)
    {
        m_loaders.Enqueue(bundle);
        enabled = true;
    }
	#endregion

	#region MonoBeh
	void Update()
	{
        while (m_currentDownloaders.Count < c_numConcurrentDownloads && m_loaders.Count > 0)
		{
			m_currentDownloaders.Add(m_loaders.Dequeue());
		}
		for(int i = 0; i < m_currentDownloaders.Count; ++i)
		{
			if(!m_currentDownloaders[i].Update())
			{
				m_finishedDownloaders.Add(m_currentDownloaders[i]);
			}
		}
		// Finished downloaders are removed after the loop so indices stay valid; a freed slot is
		// refilled on the next frame.
		m_currentDownloaders.RemoveAll(dl => m_finishedDownloaders.Contains(dl));
        m_finishedDownloaders.Clear();
        if (m_currentDownloaders.Count == 0 && m_loaders.Count == 0)
        {
            enabled = false;
        }
	}

	#endregion
}
