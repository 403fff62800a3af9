/*
 * Keeps one pool controller per prefab, plus a second lookup from prefab resource Id to the same
 * controllers, and exposes static spawn, recycle, allocate and deallocate calls that forward to
 * the singleton instance. On Init it builds a "Pool" child transform. When the settings are
 * enabled, it then fills the pools listed in the settings' pool models, either at once or in a
 * coroutine that spreads instantiation over frames. Spawning an unknown prefab or resource creates
 * a pool on demand with the settings' default capacity and increment. Spawning by raw Id only
 * finds pools that are already linked. Every removal of a pool drops it from both dictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Entity Manager
/// -------------------------
/// This class holds a static reference to the gameobject pools created by this manager, thus providing a single public access point.
/// The underlying gameobject pool controller which manages enable/disable/spawn cycles for entities is also supplied here, so as to
/// allow for convenient public static methods instead of accessing functions of a particular object pool.
/// </summary>
public class EntityManager : MonoSingleton<EntityManager>
{
    /// <summary>
    /// About 0.033 seconds of real time per frame. The async fill yields a frame once this much has
    /// passed since the last yield.
    /// </summary>
    private const float c_maxTimeAllocating = 1f/30f;     // time budget to allocate per frame

    // Local Object References to Property Controllers & other scene gameobjects
    [SerializeField]
    private EntityManagerSettings m_settings = null;

    // local vars
    private EntityManagerSettings   m_currentSettings = null;
    /// <summary>
    /// Main registry keyed by the prefab asset itself. Spawn, Allocate, stats and deallocation all
    /// look up controllers here.
    /// </summary>
    private Dictionary<GameObject, EntityPoolController>    m_pools;
    /// <summary>
    /// Secondary index from PrefabResource.Id to the controller of that resource. It is filled only
    /// through LinkControllerToPrefabResource, and the first controller linked to an Id is kept.
    /// </summary>
    private Dictionary<int, EntityPoolController> m_resourcePools;
    /// <summary>
    /// Root transform under which every per-model "Pool" node and per-prefab "Group" node is
    /// created.
    /// </summary>
    private Transform                       m_objectsPool;

    /// <summary>
    /// Written by AllocatePoolModelAsync.
    /// </summary>
    private int                             m_asyncNumPerFrame;

    /// <summary>
    /// One shared stats object that GenerateStats updates in place and returns on every call.
    /// Callers all hold the same instance.
    /// </summary>
    private static EntityManagerStats s_stats = new EntityManagerStats();

    // Methods
    public static Transform PoolTransform
    {
        // Root under which all pooled instances live. DeallocateAll scans it for entity
        // controllers.
        get { return Instance.m_objectsPool; }
    }

    /// <summary>
    /// While true, the async fill pauses in 0.1 second steps before instantiating its next entity.
    /// </summary>
    public bool BlockAsync { get; set; }

    /// <summary>
    /// Runs once for the singleton. Both dictionaries and the pool root must exist before any
    /// static call below, because those calls dereference them without checks.
    /// </summary>
    public override void Init()
    {
        // The manager's own transform is zeroed before the "Pool" child is parented to it.
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        // A missing serialized asset falls back to a fresh settings object. Its constructor
        // supplies Enabled true, capacity 10, increment 5 and no pool models.
        m_currentSettings = m_settings;             // first use the default or provided setting
        if (m_currentSettings == null)              // if null, create new settings with default values
        {
            m_currentSettings = ScriptableObject.CreateInstance<EntityManagerSettings>();
        }

        m_objectsPool = new GameObject("Pool").transform;
        m_objectsPool.parent = transform;

        m_pools = new Dictionary<GameObject, EntityPoolController>();
        m_resourcePools = new Dictionary<int, EntityPoolController>();

        // With Enabled false nothing is preallocated, and pools are only created lazily by Spawn
        // or Allocate.
        if (m_currentSettings.Enabled)
        {
            if (m_currentSettings.LoadDefaultAsync)
            {
                // The async path fills models one after another across frames. Spawns made
                // meanwhile can create their own pools for the same prefabs, and PopulatePoolAsync
                // then merges into those pools.
                StartCoroutine(PopulateAsync());
            }
            else
            {
                Populate();
            }
        }
    }

    /// <summary>
    /// Recycles every pooled entity and forgets all pools, keeping the current settings.
    /// </summary>
    public static void ResetController()
    {
        Instance.ResetControllerInternal(null);
    }

    public static void ResetController(EntityManagerSettings desiredSettings)
    {
        Instance.ResetControllerInternal(desiredSettings);
    }

    /// <summary>
    /// Answers for prefab keys only. A pool reachable by resource Id is still found here under its
    /// loaded prefab.
    /// </summary>
    public static bool ManagesEntity(GameObject prefab)
    {
        return Instance.m_pools.ContainsKey(prefab);
    }

    /// <summary>
    /// Spawns at the origin with no rotation. A prefab without a pool first gets one sized by the
    /// current settings.
    /// </summary>
    public static GameObject Spawn(GameObject prefab)
    {
        return Instance.SpawnInternal(prefab, Vector3.zero, Quaternion.identity);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 desiredPosition)
    {
        return Instance.SpawnInternal(prefab, desiredPosition, Quaternion.identity);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 desiredPosition, Quaternion desiredRotation)
    {
        return Instance.SpawnInternal(prefab, desiredPosition, desiredRotation);
    }

    /// <summary>
    /// Looks the resource up by Id. If no pool is linked, it loads the resource when needed and
    /// creates and links a pool.
    /// </summary>
    public static GameObject Spawn(PrefabResource resource, Vector3 desiredPosition, Quaternion desiredRotation)
    {
        return Instance.SpawnInternal(resource, desiredPosition, desiredRotation);
    }

    /// <summary>
    /// Does not create pools. An Id that was never linked logs an error and returns null.
    /// </summary>
    public static GameObject Spawn(int resourceId, Vector3 desiredPosition, Quaternion desiredRotation)
    {
        return Instance.SpawnInternal(resourceId, desiredPosition, desiredRotation);
    }

    /// <summary>
    /// Objects recycled after the singleton is gone, for example during teardown, are ignored
    /// instead of recreating the manager.
    /// </summary>
    public static void Recycle(GameObject instance)
    {
        // only recycle if the Entity Manager singleton has been initialized
        if (MonoSingleton<EntityManager>.Initialized)
        {
            Instance.RecycleInternal(instance);
        }
    }

    /// <summary>
    /// Recursively Recycles down from the given GameObject.
    /// </summary>
    public static void RecursiveRecycle(GameObject instance)
    {
        // Children are recycled before the parent.
        Instance.InternalRecursiveRecycle(instance);
        // If the object is still active after the recursive pass, it is destroyed.
        if (instance.activeSelf)
        {
            Destroy(instance);
        }
    }

    /// <summary>
    /// Only pools in m_pools are visited, so this covers every pool reachable by resource Id as
    /// well.
    /// </summary>
    public static void RecycleAll()
    {
        foreach (EntityPoolController pool in Instance.m_pools.Values)
        {
            pool.RecycleAll();
        }
    }

    /// <summary>
    /// Allocate Entities
    /// </summary>
    public static void Allocate(GameObject prefab)
    {
        // Uses the settings' default capacity and increment. Calling it for a prefab that already
        // has a pool adds that many more instances instead of creating a second pool.
        Instance.AllocateInternal(prefab, Instance.m_currentSettings.Capacity, Instance.m_currentSettings.Increment);
    }

    /// <summary>
    /// A null prefab is ignored. quantity is added to an existing pool, or becomes the initial size
    /// of a new one.
    /// </summary>
    public static void Allocate(GameObject prefab, int quantity, int increment)
    {
        if (prefab != null)
        {
            Instance.AllocateInternal(prefab, quantity, increment);
        }
    }

    public static void AllocatePoolModel(EntityPoolModel model)
    {
        if (model != null)
        {
            Instance.PopulatePool(model);
        }
    }

    /// <summary>
    /// Runs the model fill as a nested coroutine, so a caller that yields on this waits until every
    /// item of the model has been instantiated.
    /// </summary>
    public static IEnumerator AllocatePoolModelAsync(EntityPoolModel model, int numPerFrame = 1)
    {
        if (model != null)
        {
            Instance.m_asyncNumPerFrame = numPerFrame;
            yield return Instance.StartCoroutine(Instance.PopulatePoolAsync(model));
        }
    }

    /// <summary>
    /// Loads each item's PrefabResource so that LoadedResource is set before AllocatePoolModel,
    /// which skips and logs items whose prefab is not loaded.
    /// </summary>
    public static void LoadPoolPrefabs(EntityPoolModel model)
    {
        if (model != null)
        {
            Instance.LoadPrefabs(model);
        }
    }

    /// <summary>
    /// Deallocates all entities based on a given pool model.
    /// </summary>
    /// <param name="model">Pool model containing list of entities and their allocations.</param>
    public static void DeallocatePoolModel(EntityPoolModel model)
    {
        if (model != null)
        {
            for (int index = 0; index < model.Length; index++)
            {
                EntityPoolModel.EntityPoolItem item = model.Prefabs[index];
                // Only items that PopulatePool would have allocated are considered. A
                // zero-capacity item is skipped even if a pool for its prefab was made some other
                // way.
                if (item.Capacity > 0 && item.PrefabResource != null)
                {
                    GameObject prefab = item.PrefabResource.LoadedResource;
                    EntityPoolController controller;
                    if (prefab != null && Instance.m_pools.TryGetValue(prefab, out controller))
                    {
                        // Entities are recycled first, then the group holding them is destroyed,
                        // and only then are both dictionary entries removed.
                        controller.RecycleAll();
                        controller.DeallocateAll();
                        Instance.m_pools.Remove(prefab);

                        if (Instance.m_resourcePools.ContainsKey(item.PrefabResource.Id))
                        {
                            Instance.m_resourcePools.Remove(item.PrefabResource.Id);
                        }
                    }
                }
            }

            // The model's own "<name> Pool" node is destroyed last. Groups of other pools that
            // ended up under it go with it.
            Transform group = Instance.m_objectsPool.FindChild(string.Format("{0} Pool", model.name));
            if (group)
            {
                Destroy(group.gameObject);
            }
        }
    }

    /// <summary>
    /// Removes pools whose "&lt;prefab&gt; Group" node is a direct child of the pool root. Those
    /// are pools created by Spawn or Allocate without a pool model, since model pools are nested
    /// under a "&lt;model&gt; Pool" node.
    /// </summary>
    public static void DeallocateUnmanagedPools()
    {
        // Keys are collected and removed after the loop, because a Dictionary cannot be changed
        // while its Values are enumerated.
        List<GameObject> keysToRemove = new List<GameObject>();
        foreach (EntityPoolController controller in Instance.m_pools.Values)
        {
            Transform group = Instance.m_objectsPool.FindChild(string.Format("{0} Group", controller.Prefab.name));
            if (group != null && group.parent == Instance.m_objectsPool)
            {
                keysToRemove.Add(controller.Prefab);

                if (controller.PrefabResource != null && Instance.m_resourcePools.ContainsKey(controller.PrefabResource.Id))
                {
                    Instance.m_resourcePools.Remove(controller.PrefabResource.Id);
                }

                Destroy(group.gameObject);
            }
        }

        foreach (GameObject key in keysToRemove)
        {
            Instance.m_pools.Remove(key);
        }
    }

    /// <summary>
    /// Every pool is recycled and has its group destroyed, then both lookups are emptied. New
    /// spawns will create fresh pools.
    /// </summary>
    public static void DeallocatePools()
    {
        // Inform controllers of impending deallocation
        foreach(EntityPoolController controller in Instance.m_pools.Values)
        {
            controller.RecycleAll();
            controller.DeallocateAll();
        }

        Instance.m_pools.Clear();
        Instance.m_resourcePools.Clear();
    }

    /// <summary>
    /// Returns false when the manager is not initialized, or when the pool still has active
    /// entities and disableSafety is false. A prefab without a pool counts as success.
    /// </summary>
    public static bool Deallocate(GameObject prefab, bool disableSafety = false)
    {
        return MonoSingleton<EntityManager>.Initialized && Instance.DeallocateInternal(prefab, disableSafety);
    }

    public static bool DeallocateAll()
    {
        bool deallocated = true;
        if (MonoSingleton<EntityManager>.Initialized)
        {
            // Inactive pooled objects are included, so every pooled prefab is found. Once the
            // first entity of a prefab removes its pool, later entities of that prefab find no
            // pool and simply return true.
            EntityController[] entities = PoolTransform.GetComponentsInChildren<EntityController>(true);
            foreach (EntityController entity in entities)
            {
                deallocated &= Instance.DeallocateInternal(entity.Prefab, true);
            }
        }

        return deallocated;
    }

    /// <summary>
    /// Totals active entities across all pools and refreshes one PoolStats per controller inside
    /// s_stats. Entries are created on first sight and overwritten on later calls.
    /// </summary>
    public static EntityManagerStats GenerateStats()
    {
        int activeEntityCount = 0;

        foreach (KeyValuePair<GameObject, EntityPoolController> pair in Instance.m_pools)
        {
            activeEntityCount += pair.Value.ActiveEntityCount;

            EntityManagerStats.PoolStats poolStats = null;
            if (!s_stats.Pools.TryGetValue(pair.Value, out poolStats))
            {
                poolStats = new EntityManagerStats.PoolStats();
                s_stats.Pools.Add(pair.Value, poolStats);
            }

            poolStats.Name = pair.Key.name;
            poolStats.ActiveCount = pair.Value.ActiveEntityCount;
            poolStats.HighestActiveCount = pair.Value.HighestActiveCount;
            // Capacity reports the current array length, including growth. Overflow is that length
            // minus the initial capacity: for example, 15 slots grown from 10 gives 5.
            poolStats.Capacity = pair.Value.Length;
            poolStats.Overflow = pair.Value.Overflow;
            poolStats.CapacityUsed = pair.Value.CapacityUsed;
            poolStats.WasPreallocated = pair.Value.FromInitialPool;
        }

        s_stats.ActiveEntityCount = activeEntityCount;
        return s_stats;
    }

    /// <summary>
    /// Builds a fresh stats object covering only the model's prefabs that currently have pools.
    /// ActiveEntityCount is left at 0, and a prefab listed twice in the model is reported once.
    /// </summary>
    public static EntityManagerStats GenerateStats(EntityPoolModel model)
    {
        EntityManagerStats stats = new EntityManagerStats();

        for (int index = 0; index < model.Length; index++)
        {
            EntityPoolModel.EntityPoolItem item = model.Prefabs[index];
            if (item.PrefabResource != null)
            {
                GameObject prefab = item.PrefabResource.LoadedResource;
                EntityPoolController controller;
                if (prefab != null && Instance.m_pools.TryGetValue(prefab, out controller) && !stats.Pools.ContainsKey(controller))
                {
                    EntityManagerStats.PoolStats poolStats = new EntityManagerStats.PoolStats();
                    stats.Pools.Add(controller, poolStats);

                    poolStats.Name = prefab.name;
                    poolStats.ActiveCount = controller.ActiveEntityCount;
                    poolStats.HighestActiveCount = controller.HighestActiveCount;
                    poolStats.Capacity = controller.Length;
                    poolStats.Overflow = controller.Overflow;
                    poolStats.CapacityUsed = controller.CapacityUsed;
                    poolStats.WasPreallocated = controller.FromInitialPool;
                }
            }
        }

        return stats;
    }

    /// <summary>
    /// Gets the amount of entities spawned with the desired prefab.
    /// </summary>
    public static int GetActiveCount(GameObject desiredPrefab)
    {
        return Instance.GetActiveCountInternal(desiredPrefab);
    }

    /// <summary>
    /// Dropping the dictionary entries does not destroy the existing group objects. Their recycled
    /// instances stay in the scene, detached from any controller.
    /// </summary>
    private void ResetControllerInternal(EntityManagerSettings setting)
    {
        foreach (EntityPoolController controller in m_pools.Values)
        {
            controller.RecycleAll();
        }

        m_pools.Clear();
        m_resourcePools.Clear();

        // A null setting keeps the settings already in use.
        if (setting != null)                // copy provided settings
        {
            m_currentSettings = setting;
        }

        System.GC.Collect();
        // Repopulation is always synchronous here, whatever LoadDefaultAsync says.
        if (m_currentSettings.Enabled)
        {
            Populate();
        }
    }

    private void Populate()
    {
        EntityPoolModel[] pools = m_currentSettings.Pools;
        for (int i = 0; i < pools.Length; i++)
        {
            PopulatePool(pools[i]);
        }
    }

    private IEnumerator PopulateAsync()
    {
        EntityPoolModel[] pools = m_currentSettings.Pools;
        for (int i = 0; i < pools.Length; i++)
        {
            yield return StartCoroutine(PopulatePoolAsync(pools[i]));
        }
    }

    private void LoadPrefabs(EntityPoolModel model)
    {
        for (int index = 0; index < model.Length; index++)
        {
            EntityPoolModel.EntityPoolItem item = model.Prefabs[index];
            if (item != null && item.PrefabResource != null)
            {
                item.PrefabResource.Load();
            }
        }
    }

    /// <summary>
    /// Creates a "&lt;model&gt; Pool" node and allocates each item with positive capacity under it.
    /// The items are hidden according to the model and flagged as preallocated, then linked to
    /// their resource Id. If a pool already exists for a prefab, that pool only grows and its group
    /// stays where it was.
    /// </summary>
    private void PopulatePool(EntityPoolModel model)
    {
        Transform poolNode = new GameObject(string.Format("{0} Pool", model.name)).transform;
        poolNode.parent = m_objectsPool;

        for (int index = 0; index < model.Length; index++)
        {
            EntityPoolModel.EntityPoolItem item = model.Prefabs[index];
            if (item.Capacity > 0 && item.PrefabResource != null)
            {
                GameObject prefab = item.PrefabResource.LoadedResource;

                if (prefab != null)
                {
                    int capacity = item.Capacity;
                    // The item's ResizeStep becomes the pool's auto-grow step. A step of 0 makes
                    // the pool return null once it is exhausted.
                    EntityPoolController controller = AllocateInternal(prefab, capacity, item.ResizeStep, model.HideInHierarchy, true, poolNode);
                    LinkControllerToPrefabResource(item.PrefabResource, controller);
                }
                else
                {
                    Debug.LogError(string.Format("Entity Manager : can't find prefab resource {0}", item.PrefabResource.ResourcePath));
                }
            }
        }
    }

    /// <summary>
    /// Same result as PopulatePool, but each instance is created separately with pauses. It yields
    /// whenever the frame budget is used up and waits while BlockAsync is set. State machines are
    /// generated here, one per budget check, because PopulateSingleAtIndex does not generate them.
    /// </summary>
    private IEnumerator PopulatePoolAsync(EntityPoolModel model)
    {
        Transform poolNode = new GameObject(string.Format("{0} Pool", model.name)).transform;
        poolNode.parent = m_objectsPool;

        float startTime = Time.realtimeSinceStartup;
        for (int index = 0; index < model.Length; index++)
        {
            EntityPoolModel.EntityPoolItem item = model.Prefabs[index];
            if (item.Capacity > 0 && item.PrefabResource != null)
            {
                GameObject prefab = item.PrefabResource.LoadedResource;

                if (prefab != null)
                {
                    int capacity = item.Capacity;

                    EntityPoolController controller = null;

                    // An existing pool is grown synchronously in one call, without time slicing.
                    if (m_pools.ContainsKey(prefab))
                    {
                        m_pools[prefab].Increment(capacity);
                        controller = m_pools[prefab];
                    }
                    else
                    {
                        // Create Container
                        Transform groupNode = new GameObject(string.Format("{0} Group", prefab.name)).transform;
                        groupNode.parent = (poolNode ? poolNode : m_objectsPool);
                        groupNode.hideFlags = (model.HideInHierarchy ? HideFlags.HideInHierarchy : HideFlags.None);

                        // Create Controller
                        EntityPoolController pool = new EntityPoolController(prefab, groupNode, capacity, item.ResizeStep);
                        // This only enlarges the controller's array with empty slots and counts
                        // them as available. The loop below fills slot i for each i from 0 to
                        // capacity - 1.
                        pool.InitializeAsync(true);

                        // Populate item by item
                        for (int i = 0; i < capacity; i++)
                        {
                            while (BlockAsync)
                            {
                                yield return new WaitForSeconds(0.1f);
                            }

                            pool.PopulateSingleAtIndex(i);

                            // For example, if 40 ms have passed since startTime, the coroutine
                            // waits one frame and starts a new 33 ms budget.
                            if (Time.realtimeSinceStartup - startTime >= c_maxTimeAllocating)
                            {
                                yield return null;
                                startTime = Time.realtimeSinceStartup;
                            }

                            // Generate HSMs for all components
                            HSMStateMachine[] stateMachines = pool.ObjectPool[i].GetComponentsInChildren<HSMStateMachine>(true);
                            foreach (HSMStateMachine sm in stateMachines)
                            {
                                sm.GenerateActualHSM();

                                if (Time.realtimeSinceStartup - startTime >= c_maxTimeAllocating)
                                {
                                    yield return null;
                                    startTime = Time.realtimeSinceStartup;
                                }
                            }
                        }

                        // The pool is registered only after every slot is filled, so spawns of
                        // this prefab can't reach the half-filled null slots. If a spawn made a
                        // pool for it meanwhile, that pool is grown instead, as above.
                        if (m_pools.TryGetValue(prefab, out controller))
                        {
                            controller.Increment(capacity);
                            // The merged-away controller's group, with the instances just created,
                            // is destroyed.
                            pool.DeallocateAll();
                        }
                        else
                        {
                            m_pools.Add(prefab, pool);
                            controller = pool;
                        }
                    }

                    // Keep reference of pool with resource id
                    LinkControllerToPrefabResource(item.PrefabResource, controller);
                }
                else
                {
                    Debug.LogError(string.Format("Entity Manager : can't find prefab resource {0}", item.PrefabResource.ResourcePath));
                }
            }
        }
    }

    /// <summary>
    /// Also stores the resource on the controller so that deallocation can remove the matching Id
    /// entry. An Id that is already linked keeps its first controller.
    /// </summary>
    private void LinkControllerToPrefabResource(PrefabResource resource, EntityPoolController controller)
    {
        controller.PrefabResource = resource;
        if (!m_resourcePools.ContainsKey(resource.Id))
        {
            m_resourcePools.Add(resource.Id, controller);
        }
    }

    /// <summary>
    /// Returns the pool for prefab, creating it if needed. For an existing pool, only quantity is
    /// used, and hidden, fromInitialPool and parent are ignored.
    /// </summary>
    private EntityPoolController AllocateInternal(GameObject prefab, int quantity, int incrementStep, bool hidden = false, bool fromInitialPool = false, Transform parent = null)
    {
        if (m_pools.ContainsKey(prefab))            // if controller already exists, simply proceed to populate it
        {
            m_pools[prefab].Increment(quantity);
            return m_pools[prefab];
        }
        else
        {
                                                    // Create Container for the soon to be created pool of Entities
            Transform groupNode = new GameObject(string.Format("{0} Group", prefab.name)).transform;
            // Unity's bool conversion of Transform treats a missing or destroyed parent as false,
            // so such groups go straight under the pool root.
            groupNode.parent = (parent? parent : m_objectsPool);
            groupNode.hideFlags = (hidden ? HideFlags.HideInHierarchy : HideFlags.None);
           
            // Create Pool Controller for population
            EntityPoolController pool = new EntityPoolController(prefab, groupNode, quantity, incrementStep);
            // Instantiates the full capacity immediately, in this frame.
            pool.Initialize(fromInitialPool);

            m_pools.Add(prefab, pool);
            return pool;
        }
    }

    private bool DeallocateInternal(GameObject prefab, bool disableSafety)
    {
        bool deallocate = true;
        if (m_pools.ContainsKey(prefab))
        {
            // By default, a pool with spawned entities is kept and the call reports false.
            if (disableSafety || m_pools[prefab].ActiveEntityCount == 0)
            {
                // The pool's own group, also where it is nested under a model's "Pool" node.
                Transform group = m_pools[prefab].GroupTransform;

                EntityPoolController poolController = m_pools[prefab];
                if (poolController != null && poolController.PrefabResource != null && m_resourcePools.ContainsKey(poolController.PrefabResource.Id))
                {
                    m_resourcePools.Remove(poolController.PrefabResource.Id);
                }

                m_pools.Remove(prefab);
                if (group != null)
                {
                    // Destroying the group destroys every pooled instance under it, including any
                    // still spawned when the safety check was skipped.
                    Destroy(group.gameObject);
                }
            }
            else
            {
                deallocate = false;
            }
        }

        return deallocate;
    }

    private GameObject SpawnInternal(int resourceId, Vector3 desiredPosition, Quaternion desiredRotation)
    {
        EntityPoolController controller = null;

        if (!m_resourcePools.TryGetValue(resourceId, out controller))
        {
            // The lookup failure still falls through, and the null controller makes the spawn
            // return null.
            Debug.LogError("EntityManager : Unable to spawn resource Id " + resourceId);
        }

        return SpawnInternal(controller, desiredPosition, desiredRotation);
    }

    private GameObject SpawnInternal(PrefabResource resource, Vector3 desiredPosition, Quaternion desiredRotation)
    {
        EntityPoolController controller = null;

        if (!m_resourcePools.TryGetValue(resource.Id, out controller))
        {
            if (resource.LoadedResource == null)
                resource.Load(false);

            // A resource that still fails to load leaves LoadedResource null. AllocateInternal is
            // then reached with a null prefab key.
            controller = AllocateInternal(resource.LoadedResource, m_currentSettings.Capacity, m_currentSettings.Increment);
            LinkControllerToPrefabResource(resource, controller);
        }

        return SpawnInternal(controller, desiredPosition, desiredRotation);
    }

    private GameObject SpawnInternal(GameObject prefab, Vector3 desiredPosition, Quaternion desiredRotation)
    {
        EntityPoolController controller = null;

        if (!m_pools.TryGetValue(prefab, out controller))
        {
            controller = AllocateInternal(prefab, m_currentSettings.Capacity, m_currentSettings.Increment);
        }

        return SpawnInternal(controller, desiredPosition, desiredRotation);
    }

    private GameObject SpawnInternal(EntityPoolController controller, Vector3 desiredPosition, Quaternion desiredRotation)
    {
        if (controller != null)
        {
            // RequestEntity may grow the pool or return null when it is exhausted and has no
            // growth step. In that case the position and rotation are left alone.
            GameObject newEntity = controller.RequestEntity();
            if (newEntity != null)
            {
                newEntity.transform.position = desiredPosition;
                newEntity.transform.rotation = desiredRotation;
            }

            return newEntity;
        }

        return null;
    }

    private void RecycleInternal(GameObject instance)
    {
        if (instance == null) { Debug.Log("Ciemna dupa"); return; }

        // Objects that were never pooled have no EntityController and are destroyed instead of
        // being returned.
        EntityController ec = instance.GetComponent<EntityController>();

        if (ec == null)
        {
            Destroy(instance);
        }
        else
        {
            ec.Recycle();
        }
    }

    private void InternalRecursiveRecycle(GameObject instance)
    {
        Transform t = instance.transform;
        // Children are copied first so that the second loop does not depend on the child list
        // staying the same while children are recycled.
        Transform[] children = new Transform[t.childCount];

        for (int index = 0; index < t.childCount; index++)
        {
            children[index] = t.GetChild(index);
        }

        for (int index = 0; index < children.Length; index++)
        {
            InternalRecursiveRecycle(children[index].gameObject);
        }

        // Objects without an EntityController are left for RecursiveRecycle's active check.
        if (instance.GetComponent<EntityController>() != null)
        {
            RecycleInternal(instance);
        }
    }

    /// <summary>
    /// Gets the amount of currently active (spawned) entities of the desired prefab type.
    /// </summary>
    /// <param name="desiredPrefab">The desired prefab type to look for.</param>
    private int GetActiveCountInternal(GameObject desiredPrefab)
    {
        // A prefab without a pool reports 0.
        return m_pools.ContainsKey(desiredPrefab) ? m_pools[desiredPrefab].ActiveEntityCount : 0;
    }
}
