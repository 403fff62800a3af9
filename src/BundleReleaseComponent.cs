/*
 * Destroys its own GameObject in Start, and OnDestroy then calls Releaser.Release.
 */
using UnityEngine;


internal class BundleReleaseComponent : MonoBehaviour
{
	public BundleCache.IBundleRelease Releaser { get; set; }

	void Start()
	{
		Destroy(gameObject);
	}
	void OnDestroy()
	{
		Releaser.Release();
	}
}
