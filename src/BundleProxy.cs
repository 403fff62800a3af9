/*
 * Base for components that show bundle content under their own transform. Subclasses supply Load
 * and the protected Instantiate, and the public Instantiate overloads pass this transform as the
 * root. Unload destroys every child of the transform, then releases the bundle reference to
 * BundleCache and clears it.
 */
using UnityEngine;

public abstract class BundleProxy : MonoBehaviour
{
    public virtual IBundleReference Bundle { get; set; }

    public bool BundleDownloaded 
    {
        get { return Bundle != null ? Bundle.IsReady : false; }
    }

    public delegate void InstanceCreatedDelegate(GameObject instanceRoot, params object[] parameters);

	public void Instantiate()
    {
        Instantiate(transform, null, new object[0]);
    }

	public void Instantiate(InstanceCreatedDelegate callback, params object[] parameters)
    {
        Instantiate(transform, callback, parameters);
    }

    public void RemoveAllInstances()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    public abstract void Load();

	public virtual void Unload()
    {
        RemoveAllInstances();
        if (Bundle != null)
        {
            BundleCache.ReleaseBundle(Bundle);
            Bundle = null;
        }
    }

	protected abstract void Instantiate(Transform newRoot, InstanceCreatedDelegate callback, params object[] parameters);
}
