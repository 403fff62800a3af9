/*
 * Serialized configuration for EntityManager: whether pooling is on, whether the initial fill is
 * async, default pool size and growth step, and the pool models to preallocate.
 */
using UnityEngine;

public class EntityManagerSettings : ScriptableObject
{
    public const int DefaultCapacity = 10;      // Default entities to spawn
    public const int DefaultIncrement = 5;      // amount to increment if entity pool is full

    [SerializeField]
    private bool   m_enabled;
    [SerializeField]
    private bool   m_loadDefaultAsync;
    [SerializeField]
    private int    m_capacity;
    [SerializeField]
    private int    m_increment;
    [SerializeField]
    private EntityPoolModel[] m_pools;

    public bool Enabled { get { return m_enabled; } }
    public bool LoadDefaultAsync { get { return m_loadDefaultAsync; } }
    public int  Capacity { get { return m_capacity; } }
    public int  Increment { get { return m_increment; } }
    public EntityPoolModel[]  Pools { get { return m_pools; } }

    /// <summary>
    /// These defaults apply to assets created in code, such as EntityManager's fallback. Serialized
    /// values in an asset replace them when it loads.
    /// </summary>
    public EntityManagerSettings()
    {
        m_enabled = true;
        m_capacity = DefaultCapacity;
        m_increment = DefaultIncrement;
        m_pools = new EntityPoolModel[0];
    }
}
