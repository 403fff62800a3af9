using UnityEngine;
using System;

public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private const string c_prefabResourcePathFormat = "Prefabs/Managers/{0}";
    private static T      m_Instance = null;
    private bool          m_initialised = false;
    public static bool Initialized { get { return m_Instance != null; } }
    public static T SimpleInstance
    {
        get
        {
            return m_Instance;
        }
    }
    public static T Instance
    {
        get
        {            
            if (m_Instance == null)
            {
                // We need to search because our singletons can be created mid play
                // Think ServiceLocator singletons which are services
                m_Instance = FindObjectOfType(typeof(T)) as T;

                if (m_Instance == null)
                {
					UnityEngine.Object prefab = Resources.Load(string.Format(c_prefabResourcePathFormat, typeof (T).Name), typeof(GameObject));
					if(prefab != null)
					{
						GameObject go = Instantiate(prefab) as GameObject;
						go.name = typeof(T).Name;
						m_Instance = go.GetComponent<T>();
					}

					if(m_Instance == null)
					{
	                    // Can't find it
	                    m_Instance = new GameObject ("Temp Instance of " + typeof(T).ToString(), typeof(T)).GetComponent<T> ();
	                    if (m_Instance == null)
	                    {
	                        Debug.LogError("Problem during the creation of " + typeof(T).ToString());
	                    }
	                }
                }
                // One made here and woken has already run Init in its Awake.
                if (m_Instance != null && !m_Instance.m_initialised)
                {
                    m_Instance.Init();
                }
            }
            return m_Instance;
        }
    }

    void Awake()
    {
        if (m_Instance == null)
        {
            m_Instance = this as T;
            m_Instance.Init();
            m_initialised = true;
        }
        else if(m_Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public virtual void Init() {}

    void OnApplicationQuit()
    {
#if UNITY_EDITOR
        // release reference on exit
        m_Instance = null;
#endif
    }
}
