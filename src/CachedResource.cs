/*
 * Wraps a prefab resource so its instances come from a pool held by EntityManager instead of being
 * created directly. Load sets up a pool sized by Capacity and Increment after the base class loads
 * the prefab. Each Instantiate overload loads on demand and then spawns through EntityManager.
 * Unload drops the prefab reference only when the pool deallocates.
 */
using UnityEngine;

[System.Serializable]
public class CachedResource : PrefabResource
{
    // -- Configuration
    //-------------------
    [SerializeField]
    private int m_capacity = 10;
    public int Capacity
    {
        get { return m_capacity; }
    }

    [SerializeField]
    private int m_increment = 5;

    public int Increment
    {
        get { return m_increment; }
    }

    
    // -- Constructor
    //-------------------


    public CachedResource(GameObject target) 
        : base(target)
    {
        // nothing
    }
    
    // -- Public Interface
    //-------------------


	// Loads the target into the entity manager
    new public void Load()
    {
        base.Load();

        // A pool is allocated only in play mode and only when the base load produced a prefab.
        if (Application.isPlaying && m_loadedResource != null)
        {
            EntityManager.Allocate(m_loadedResource, m_capacity, m_increment);
        }
    }

    public AsyncOperation Unload()
    {
        // this will only clear the reference if the object
        // is correctly cleared out
        if (EntityManager.Deallocate(m_loadedResource, false))
            ClearReference();

        return null;
    }

    public override GameObject Instantiate()
    {
        return Instantiate(true);
    }

    public override GameObject Instantiate(bool holdResource)
    {
        // Inside this class Load binds to the pooling version above, so a lazy load also allocates
        // the pool.
        if (m_loadedResource == null) 
            Load();

        GameObject instance = EntityManager.Spawn(m_loadedResource);

        // With holdResource false the reference is cleared after spawning, so the next Instantiate
        // sees null and loads again.
        if (!holdResource)
            ClearReference();
        
        return instance;
    }

    public override GameObject Instantiate(Vector3 position, Quaternion orientation)
    {
        if (m_loadedResource == null) 
            Load();

        return EntityManager.Spawn(m_loadedResource, position, orientation);
    }
}
