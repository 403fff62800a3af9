using UnityEngine;

/// <summary>
/// A prefab named by its path under Resources and loaded when first needed.
/// </summary>
[System.Serializable]
public class PrefabResource
{
    [SerializeField]
    private string m_resourcePath;

    protected GameObject m_loadedResource;

    public PrefabResource(GameObject target)
    {
        m_loadedResource = target;
    }

    public string ResourcePath
    {
        get { return m_resourcePath; }
    }

    /// <summary>
    /// Identifies the resource by its path, so two resources naming the same prefab share an id.
    /// </summary>
    public int Id
    {
        get { return (m_resourcePath ?? string.Empty).GetHashCode(); }
    }

    public GameObject LoadedResource
    {
        get
        {
            if (m_loadedResource == null)
            {
                Load(false);
            }
            return m_loadedResource;
        }
    }

    public void Load()
    {
        Load(true);
    }

    public void Load(bool logMissing)
    {
        if (m_loadedResource == null && !string.IsNullOrEmpty(m_resourcePath))
        {
            m_loadedResource = Resources.Load(m_resourcePath, typeof(GameObject)) as GameObject;
        }

        if (m_loadedResource == null && logMissing)
        {
            Debug.LogError(string.Format("PrefabResource : can't load prefab {0}", m_resourcePath));
        }
    }

    public void ClearReference()
    {
        m_loadedResource = null;
    }

    public virtual GameObject Instantiate()
    {
        return Instantiate(true);
    }

    /// <summary>
    /// Without holdResource the reference is dropped after the copy is made, so the next call loads again.
    /// </summary>
    public virtual GameObject Instantiate(bool holdResource)
    {
        GameObject instance = Object.Instantiate(LoadedResource) as GameObject;

        if (!holdResource)
        {
            ClearReference();
        }

        return instance;
    }

    public virtual GameObject Instantiate(Vector3 position, Quaternion orientation)
    {
        GameObject instance = Object.Instantiate(LoadedResource) as GameObject;
        instance.transform.position = position;
        instance.transform.rotation = orientation;
        return instance;
    }
}
