/*
 * Describes a set of prefab pools as a ScriptableObject asset: a serialized array of entries, each
 * pairing a prefab resource with a starting capacity and a resize step, plus a flag for hiding
 * pooled objects in the hierarchy. The properties only read these values, and an entry's capacity
 * is the one setting with a setter.
 */
using UnityEngine;
using System;

public class EntityPoolModel : ScriptableObject {
    [SerializeField]
    private bool m_hidden;

    [SerializeField]
    private EntityPoolItem[] m_itemList;
    /// <summary>
    /// This field is not serialized and is never assigned here, so Autoresize reads true on every
    /// instance.
    /// </summary>
    private bool m_autoResize = true;

    public EntityPoolModel() {
    }

    public EntityPoolItem[] Prefabs
    {
        get { return m_itemList; }
    }

    public bool Autoresize
    {
        get { return m_autoResize; }
    }

    public bool HideInHierarchy
    {
        get { return m_hidden; }
    }

    public int Length
    {
        // Counts the same array that Prefabs returns.
        get { return m_itemList.Length; }
    }

    [Serializable]
    public class EntityPoolItem {

        [SerializeField]
        private PrefabResource m_prefabResource;

        [SerializeField]
        private int m_capacity;

        [SerializeField]
        private int m_increment;

        public EntityPoolItem(PrefabResource prefabResource) {
            m_prefabResource = prefabResource;
            // Capacity and step come from the project-wide defaults.
            m_capacity = EntityManagerSettings.DefaultCapacity;
            m_increment = EntityManagerSettings.DefaultIncrement;
        }

        public EntityPoolItem(PrefabResource prefabResource, int capacity, int increment) {
            m_prefabResource = prefabResource;
            m_capacity = capacity;
            m_increment = increment;
        }

        public PrefabResource PrefabResource
        {
            get { return m_prefabResource; }
        }

        public int ResizeStep
        {
            get { return m_increment; }
        }

        public int Capacity
        {
            get { return m_capacity; }
            set { m_capacity = value; }
        }
    }
}
