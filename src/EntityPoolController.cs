/*
 * Owns the instances of one prefab in an array of EntityControllers and counts how many are free.
 * It tracks the next free slot by a circular scan over the array's spawned flags. Requests take
 * the free slot, growing the array by the increment step when none is free. Entities report
 * recycling through DidRecycleEvent, which restores the count and rescans. The array is filled
 * either all at once by Initialize, or as empty slots by InitializeAsync that the caller must fill
 * with PopulateSingleAtIndex before any request.
 */
using System;
using UnityEngine;

/// <summary>
/// Entity Pool Controller
/// -------------------------
/// This class manages a pool of entities. A single instance of this class holds one prefab and it's resulting
/// entities. The Entity Pool Controller can generate new entities on demand if one is requested when no
/// more entities are available (as the pool is empty). This will grow the size of the pool by an incrementing
/// amount.
/// </summary>
public class EntityPoolController
{
    /// <summary>
    /// Not read in this class.
    /// </summary>
    private const float c_incrementPercent = 0.1f;

    // local vars
    private bool           m_initialized;
    private GameObject     m_prefab;
    private PrefabResource m_prefabResource;
    private EntityController[] m_objectPool;
    /// <summary>
    /// Number of slots counted as free. ActiveEntityCount is the array length minus this value.
    /// </summary>
    private int            m_availableEntities;
    /// <summary>
    /// Slot the next request takes, or -1 after a scan found every slot spawned.
    /// </summary>
    private int            m_nextFreeIndex;
    /// <summary>
    /// Initial size, kept so that Overflow and CapacityUsed can be measured against it.
    /// </summary>
    private int            m_defaultCapacity;
    /// <summary>
    /// Growth step used when a request finds no free slot. 0 disables growth.
    /// </summary>
    private int            m_capacityIncrement;
    private Transform      m_parentGroup;
    private bool           m_fromInitialPool;      // set to true if precreated from a pool model

    private int m_highestActiveCount;

    public EntityPoolController(GameObject prefab, Transform parent, int capacity, int increment)
    {
        m_prefab = prefab;
        // Negative sizes are clamped to 0.
        m_defaultCapacity = Mathf.Max(0, capacity);
        m_capacityIncrement = Mathf.Max(0, increment);
        m_parentGroup = parent;
    }

    public GameObject Prefab
    {
        get { return m_prefab; }
    }

    public PrefabResource PrefabResource
    {
        get { return m_prefabResource; }
        set { m_prefabResource = value; }
    }

    public EntityController[] ObjectPool
    {
        get { return m_objectPool; }
    }

    public Transform GroupTransform
    {
        get { return m_parentGroup; }
    }

    public int Length
    {
        get { return m_objectPool.Length; }
    }

    public bool AutoResize
    {
        get { return m_capacityIncrement > 0; }
    }

    public int AutoresizeStep
    {
        get { return m_capacityIncrement; }
        set { m_capacityIncrement = Mathf.Max(0, value); }
    }

    public int ActiveEntityCount
    {
        get { return Length - m_availableEntities; }
    }

    public int HighestActiveCount
    {
        get { return m_highestActiveCount; }
    }

    public int Overflow
    {
        get { return Length - m_defaultCapacity; }
    }

    public float CapacityUsed
    {
        // Peak usage relative to the initial size. A peak of 8 in a pool that started with 10
        // gives 0.8. The value can exceed 1 after growth, and is 0 when the initial size is 0.
        get { return m_defaultCapacity > 0 ? (float)m_highestActiveCount / (float)m_defaultCapacity : 0; }
    }

    public bool FromInitialPool
    {
        get { return m_fromInitialPool; }
    }

    // Methods

    /// <summary>Initializes this instance.</summary>
    public void Initialize(bool fromInitialPool)
    {
        if (m_initialized || m_prefab == null) return;

        Populate(m_defaultCapacity);                    
        // A pool created with zero capacity stays uninitialized, so Initialize can run again.
        m_initialized = m_availableEntities > 0;
        m_fromInitialPool = fromInitialPool;
    }

    public void InitializeAsync(bool fromInitialPool)
    {
        if (m_initialized || m_prefab == null) return;

        PopulateAsync(m_defaultCapacity);
        m_initialized = m_availableEntities > 0;
        m_fromInitialPool = fromInitialPool;
    }

    /// <summary>
    /// Request an Entity.
    /// </summary>
    /// <returns>entity</returns>
    public GameObject RequestEntity(bool activate = true)
    {
        GameObject entity = null;

        // Grows before searching. Populate points m_nextFreeIndex at the first new slot, and the
        // rescan confirms it is unspawned.
        if (m_availableEntities == 0 && m_capacityIncrement > 0)
        {
            Increment(m_capacityIncrement);
            UpdateNextFreeIndex();
        }
        
        if (m_nextFreeIndex >= 0 && m_nextFreeIndex < m_objectPool.Length)
        {
            if (m_objectPool[m_nextFreeIndex] != null)
            {
                // The slot must be non-null. Async slots not yet filled are skipped and give null.
                entity = m_objectPool[m_nextFreeIndex].Spawn();
                if (entity != null)
                {
	                m_availableEntities--;
	                UpdateNextFreeIndex();
	                // The high-water mark is kept even after entities are recycled.
	                m_highestActiveCount = Mathf.Max(m_highestActiveCount, ActiveEntityCount);

                    entity.SetActive(activate);
                }
            }
        }

        return entity;
    }

    /// <summary>
    /// Recycle the specified entity.
    /// </summary>
    /// <param name="entity">GameObject to recycle.</param>
    public void Recycle(GameObject entity)
    {
        int recycleIndex = -1;

        // Linear search that keeps the last matching slot. The free count is restored by
        // OnEntityDidRecycle if the entity raises DidRecycleEvent.
        for (int i = 0; i<m_objectPool.Length; i++)
        {
            if (m_objectPool[i].gameObject.Equals(entity))
            {
                recycleIndex = i;
            }
        }

        if (recycleIndex >= 0)
        {
            m_objectPool[recycleIndex].Recycle();
        }
    }

    public void RecycleAll()
    {
        for (int i = 0; i < m_objectPool.Length; i++)
        {
            if (m_objectPool[i] != null && m_objectPool[i].Spawned)
            {
                EntityManager.RecursiveRecycle(m_objectPool[i].gameObject);
            }
        }

        // Counters are reset directly to "all free" after recycling, instead of relying on the
        // per-entity events.
        m_nextFreeIndex = 0;
        m_availableEntities = m_objectPool.Length;
    }

    public void DeallocateAll()
    {
        UnityEngine.Object.Destroy(m_parentGroup.gameObject);
    }

    /// <summary>
    /// Increment.
    /// </summary>
    /// <param name="quantity">Desired Quantity to increment.</param>
    public void Increment(int quantity)
    {
        Populate(quantity);
    }

    /// <summary>
    /// Appends capacity new instances after the existing ones. For example, 10 slots plus 5 gives a
    /// 15-slot array, copies slots 0–9, instantiates slots 10–14, adds 5 to the free count and sets
    /// the next free index to 10.
    /// </summary>
    private int Populate(int capacity)
    {
        int newLength = capacity;
        EntityController[] newArray = null;

        if (m_objectPool != null)
        {
            newLength = m_objectPool.Length + capacity;
        }

        newArray = new EntityController[newLength];
        for (int index = 0; index < newLength; index++)
        {
            if (m_objectPool != null && index < m_objectPool.Length)
            {
                newArray[index] = m_objectPool[index];
            }
            else
            {
                var instance = UnityEngine.Object.Instantiate(m_prefab) as GameObject;

                var ec = instance.GetComponent<EntityController>();
                if (ec == null)
                {
                    ec = instance.AddComponent<EntityController>();
                }

                ec.DidRecycleEvent += OnEntityDidRecycle;
                ec.Initialize(this);

                newArray[index] = ec;

                // State machines are generated while the instance is still active, before it is
                // deactivated and moved under the group.
                HSMStateMachine[] stateMachines = instance.GetComponentsInChildren<HSMStateMachine>();
                foreach (HSMStateMachine sm in stateMachines)
                {
                    sm.GenerateActualHSM();
                }
                
                newArray[index].gameObject.SetActive(false);
                if (newArray[index].CachedTransform == null)
                {
                    newArray[index].transform.parent = m_parentGroup;
                }
                else
                {
                    newArray[index].CachedTransform.parent = m_parentGroup;
                }
            }
        }

        m_objectPool = newArray;
        m_availableEntities += capacity;
        m_nextFreeIndex = newLength - capacity;

        return m_availableEntities;
    }

    /// <summary>
    /// Grows the array with null slots only, counting them as free without creating anything. Every
    /// new slot must be filled by PopulateSingleAtIndex before RequestEntity could pick it.
    /// </summary>
    private int PopulateAsync(int capacity)
    {
        int newLength = capacity;
        EntityController[] newArray = null;

        if (m_objectPool != null)
        {
            newLength = m_objectPool.Length + capacity;
        }

        newArray = new EntityController[newLength];
        m_objectPool = newArray;
        m_availableEntities += capacity;
        m_nextFreeIndex = newLength - capacity;

        return m_availableEntities;
    }

    /// <summary>
    /// Fills one empty slot like Populate does, but without generating state machines. The async
    /// caller handles that itself.
    /// </summary>
    public void PopulateSingleAtIndex(int index)
    {
        GameObject instance = UnityEngine.Object.Instantiate(m_prefab) as GameObject;

        EntityController ec = instance.GetComponent<EntityController>();
        if (ec == null)
        {
            ec = instance.AddComponent<EntityController>();
        }

        ec.DidRecycleEvent += OnEntityDidRecycle;
        ec.Initialize(this);

        m_objectPool[index] = ec;
        m_objectPool[index].gameObject.SetActive(false);
        if (m_objectPool[index].CachedTransform == null)
        {
            m_objectPool[index].transform.parent = m_parentGroup;
        }
        else
        {
            m_objectPool[index].CachedTransform.parent = m_parentGroup;
        }
    }

    /// <summary>
    /// Starts at the current index and walks forward, wrapping to 0, for at most one full pass. For
    /// example, with 4 slots, index 2, and slots 2 and 3 spawned, it stops at 0. If every slot is
    /// spawned, it sets the index to -1 and the free count to 0.
    /// </summary>
    private int UpdateNextFreeIndex()
    {
        if (m_nextFreeIndex < 0) m_nextFreeIndex = 0;

        for (int i = 0; i < m_objectPool.Length; i++)
        {
            if (!m_objectPool[m_nextFreeIndex].Spawned)
            {
                return m_nextFreeIndex;
            }

            m_nextFreeIndex = m_nextFreeIndex < (m_objectPool.Length - 1) ? m_nextFreeIndex + 1 : 0;
        }

        m_nextFreeIndex = -1;
        m_availableEntities = 0;

        return m_nextFreeIndex;
    }

    private void OnEntityDidRecycle(EntityController senderEntity)
    {
        // Called for each recycled entity through the subscription made when it was created.
        m_availableEntities++;
        UpdateNextFreeIndex();
    }
}
