/*
 * Owns a list of nested prefab entries and creates, tracks and removes their instances beneath
 * this object, in edit mode as well as play mode. InstantiateChildren either creates every entry
 * at once, binds each instance to its prefab, applies the overrides and raises
 * DidInstantiateEvent, or, when the static async flag is set, queues each entry with the serial
 * instantiater, which later fills ChildInstances by index. ClearChildren destroys instances found
 * in the hierarchy. When an EntityController is present, its recycle event returns the children to
 * the EntityManager instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class NestedPrefabController : MonoBehaviour
{
    [SerializeField]
    private List<NestedPrefabData> m_childItems;

    [SerializeField]
    private bool m_useEntityManager = true;

    [SerializeField]
    private bool m_useModifications = true;

    private Transform m_transform;
    private bool m_initialized;
    private NestedPrefabChild[] m_childInstances;
    private EntityController m_entityController;

    public event System.Action<NestedPrefabController> AboutToClearEvent;
    public event System.Action<NestedPrefabController> DidInstantiateEvent;

    public NestedPrefabChild[] ChildInstances { get { return m_childInstances; } }
    /// <summary>
    /// Shared by every controller; while it is true, InstantiateChildren only queues work and skips
    /// both the overrides and DidInstantiateEvent.
    /// </summary>
    public static bool m_asyncMode= false; //Set to true if async spawning has been initiated.

    public bool UseEntityManager
    {
        get { return m_useEntityManager; }
        set { m_useEntityManager = value; }
    }

    public bool UseModifications
    {
        get { return m_useModifications; }
        set { m_useModifications = value; }
    }

    void Awake()
    {
        m_transform = this.transform;
        
        NestedPrefabChild[] nestedChildren = GetComponentsInChildren<NestedPrefabChild>();
        // Instances already under this object are destroyed so that OnEnable can rebuild them from
        // the entries; a NestedPrefabChild on this object alone does not trigger this.
        if (nestedChildren.Length > 1 || (nestedChildren.Length == 1 && nestedChildren[0].gameObject != gameObject))
        {
            ClearChildren();
        }

        if (!m_useEntityManager)
        {
            m_initialized = true;
        }
    }

    void Start()
    {
        m_entityController = gameObject.GetComponent<EntityController>();
        if (m_entityController != null)
        {
            m_entityController.AboutToRecycleEvent += OnEntityControllerAboutToRecycle;
        }
    }

    void OnEnable()
    {
        if (m_useEntityManager && !m_initialized)
        {
            m_initialized = true;
        }
        // Rebuilds when there are no instances or their count no longer matches the entries, so
        // after ClearChildren or a recycle the next enable spawns them again.
        if (m_childInstances == null || m_childInstances.Length != m_childItems.Count)
        {
            InstantiateChildren();
        }
    }

    void OnDestroy()
    {
        if (m_entityController != null)
        {
            m_entityController.AboutToRecycleEvent -= OnEntityControllerAboutToRecycle;
            m_childInstances = null;
        }

    }

    public void ResetController()
    {
        // ClearChildren nulls m_childInstances before InstantiateChildren makes a fresh array.
        ClearChildren();
        InstantiateChildren();
    }

    public void ClearChildren()
    {
        if (AboutToClearEvent != null)
        {
            AboutToClearEvent(this);
        }

        // Includes inactive objects and keeps only children whose nearest controller is this one
        // or that have none, so instances under a nested controller are left to that controller.
        NestedPrefabChild[] instances = Array.FindAll<NestedPrefabChild>(m_transform.GetComponentsInChildren<NestedPrefabChild>(true),
                                                    delegate(NestedPrefabChild item) { return item.ParentController == this || item.ParentController == null; });

        foreach (NestedPrefabChild instance in instances)
        {
            if (instance != null)
            {
                if (instance.gameObject == gameObject)
                {
                    continue;
                }
                // DestroyImmediate, unlike Destroy, also works in edit mode, where this class
                // runs.
                instance.transform.parent = null;
                DestroyImmediate(instance.gameObject);
            }
        }

        m_childInstances = null;
    }

    public void InstantiateChildren()
    {
        if (m_childItems == null)
        {
            return;
        }
        
        // The array is sized before any spawning so the async path can fill slots by index.
        m_childInstances = new NestedPrefabChild[m_childItems.Count];
        for (int i = 0; i < m_childItems.Count; ++i)
        {
            if(m_asyncMode){
                NestedPrefabSerialInstantiater.Instance.AddToQueue(m_childItems[i], this, i);
            }else{
                // Outside play mode this returns null and the slot stays empty.
                GameObject child = m_childItems[i].Instantiate(this.transform, m_useEntityManager);
                if (child != null)
                {
                    m_childInstances[i] = child.GetComponent<NestedPrefabChild>();
                    if(m_childInstances[i] != null)
                        m_childInstances[i].BindPrefab(m_childItems[i].PrefabComponent);
                }
            }
        }

        // In async mode the serial instantiater applies the overrides once the last child arrives,
        // and the event is not raised.
        if(!m_asyncMode)
        {
            if (m_useModifications)
            {
                // Overrides are applied only after every child exists, because sibling references
                // resolve through ChildInstances.
                for (int i = 0; i < m_childItems.Count; ++i)
                {
                    if(m_childInstances[i] != null) 
                        m_childInstances[i].RestoreModification(m_childItems[i].m_modifications);
                }
            }

            if (DidInstantiateEvent != null)
            {
                DidInstantiateEvent(this);
            }
        }
    }

    private void OnEntityControllerAboutToRecycle(EntityController entity)
    {
        if (m_childInstances == null)
        {
            return;
        }

        for (int i = 0; i < m_childInstances.Length; ++i)
        {
            if (m_childInstances[i] != null)
            {
                m_childInstances[i].transform.parent = null;
                // Children go back to the pool instead of being destroyed; nulling the array
                // afterwards makes OnEnable spawn them again.
                EntityManager.Recycle(m_childInstances[i].gameObject);
            }
        }
        m_childInstances = null;
    }
}
