/*
 * Per-instance handle for a pooled GameObject that tracks whether it is spawned. A pool calls
 * Initialize once and Spawn hands the object out once per cycle. Recycle deactivates the object,
 * parents it back under the pool and raises events before and after so attached components can
 * react.
 */
using System;
using UnityEngine;

public class EntityController : MonoBehaviour
{
    public event Action<EntityController> EntityResetEvent;			//	ResetController
	public event Action<EntityController> AboutToRecycleEvent;		//	Recycle
	public event Action<EntityController> DidRecycleEvent;			//	Recycle (Post)
	
	private Transform	m_transform;
	public Transform CachedTransform
	{
		get { return m_transform; }
	}
	
	private EntityPoolController		m_parentPool;
	public GameObject Prefab
	{
		// Requires Initialize to have run; before that m_parentPool is null and this throws.
		get { return m_parentPool.Prefab; }
	}
	
	private bool	m_spawned	= false;
	public bool Spawned
	{
		get { return m_spawned; }
	}

	private void Awake()
	{
		m_transform = transform;
	}

	private void Start()
	{
		ResetController();
	}

    public void Initialize(EntityPoolController pool)
    {
        // Only the first call takes effect; later calls, even with another pool, are ignored.
        if (m_parentPool != null)
            return;

        m_parentPool = pool;
        m_spawned = false;

        BroadcastMessage("EntityInit", this, SendMessageOptions.DontRequireReceiver);
    }

	public void ResetController()
	{
        if (EntityResetEvent != null)
        {
        	EntityResetEvent(this);
        }
	}
	
	public GameObject Spawn()
	{
		GameObject result = null;
		
		// A second Spawn with no Recycle in between returns null. The object is not activated
		// here.
		if(m_spawned == false)
		{
			m_spawned = true;
            result = this.gameObject;
        }

        return result;
	}
	
	public void Recycle()
	{
		if(m_spawned == false)
		{
			return;
		}

        if (AboutToRecycleEvent != null)
	    {
		    AboutToRecycleEvent(this);
	    }
		
        // AboutToRecycleEvent has already fired by this point.
        if (gameObject == null)
        {
            Debug.LogError("Attempting to recycle null gameobject");
            return;
        }
        
        // Exceptions from SetActive are swallowed, so reparenting and the spawned flag still
        // update.
        try
        {
            gameObject.SetActive(false);
        }
        catch
        {}

		m_transform.parent = m_parentPool.GroupTransform;			
		m_spawned = false;
		
		if(DidRecycleEvent != null)
		{
			DidRecycleEvent(this);
		}
	}
}
