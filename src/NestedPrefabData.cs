/*
 * Serializable description of one nested prefab: its source, either a resource path or a direct
 * prefab reference with the resource taking precedence, its target parent and local transform, and
 * its recorded overrides. Instantiate spawns the prefab only in play mode, through EntityManager
 * when that is requested and the prefab is managed there, and places it under the chosen parent.
 */
using UnityEngine;
using System;

[Serializable]
public class NestedPrefabData
{
    public string name;
    public PrefabResource m_resource;
    public GameObject m_prefab;
    public Transform m_parentNode;
    public Vector3 m_targetLocalPosition;
    public Quaternion m_targetLocalRotation;
    public Vector3 m_targetLocalScale;
    public PrefabModification[] m_modifications;

    private NestedPrefabChild m_prefabComponent;

    public NestedPrefabData(GameObject instance) { }

    public bool IsValid
    {
        get
        {
            // Valid when either source is set.
            if (m_prefab != null || (m_resource != null && !string.IsNullOrEmpty(m_resource.ResourcePath)))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Cached after the first successful lookup; stays null, and is looked up again on the next
    /// call, if no source is set or the prefab has no NestedPrefabChild.
    /// </summary>
    public NestedPrefabChild PrefabComponent
    {
        get
        {
            if (m_prefabComponent == null)
            {
                if (m_resource != null && !string.IsNullOrEmpty(m_resource.ResourcePath))
                {
                    m_prefabComponent = m_resource.LoadedResource.GetComponent<NestedPrefabChild>();
                }
                // When both sources are set, the resource wins, as in Instantiate.
                else if (m_prefab != null)
                {
                    m_prefabComponent = m_prefab.GetComponent<NestedPrefabChild>();
                }
            }
            return m_prefabComponent;
        }
    }

    public GameObject Instantiate(Transform parent, bool useEntityManager)
    {
        GameObject instance = null;

        GameObject prefab = null;
        if (m_resource != null && !string.IsNullOrEmpty(m_resource.ResourcePath))
        {
            prefab = m_resource.LoadedResource;
        }
        else if (m_prefab != null)
        {
            prefab = m_prefab;
        }

        if (prefab == null)
        {
            return null;
        }

        // Fills the same cache PrefabComponent uses, so it need not look the prefab up again.
        if (m_prefabComponent == null)
        {
            m_prefabComponent = prefab.GetComponent<NestedPrefabChild>();
        }

        if (Application.isPlaying)
        {
            // Falls back to plain instantiation when the caller did not ask for the EntityManager
            // or the prefab is not managed by it.
            if (useEntityManager && EntityManager.ManagesEntity(prefab))
            {
                instance = EntityManager.Spawn(prefab);
            }
            else
            {
                if (useEntityManager)
                {
                    useEntityManager = false;
                }

                instance = GameObject.Instantiate(prefab) as GameObject;
            }
        }

        if (instance != null)
        {
            // The instance takes the entry's name.
            instance.name = this.name;

            Transform t = instance.transform;
            // m_parentNode, when set, overrides the parent passed in.
            t.parent = (m_parentNode != null) ? m_parentNode : parent;

            // workaround for Unity bug, this fixes the problem with 
            // the prefabs being flipped but the scaling is off.  
            if (t.localPosition != m_targetLocalPosition)
            {
                t.localPosition = m_targetLocalPosition;
            }
            if (t.localRotation != m_targetLocalRotation)
            {
                t.localRotation = m_targetLocalRotation;
            }
            if (t.localScale != m_targetLocalScale)
            {
                t.localScale = m_targetLocalScale;
            }
        }

        return instance;
    }
}
