/*
 * Holds the project's state groups in a settings asset loaded lazily from Resources and cached in
 * a static field, with the load retried on each access while the asset is missing. Group lookups
 * fall back to an in-memory "UnAssigned" group that is not serialized. Before each save, every
 * group with a repeated id or id -1 gets a new one.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HSMSettings : ScriptableObject, ISerializationCallbackReceiver
{
    private static HSMSettings m_instance = null;
    public static HSMSettings Instance {
        get 
        {
            if (m_instance == null)
            {
                // Returns null if the asset is absent or is not an HSMSettings.
                m_instance = Resources.Load("HSM/HSMSettings") as HSMSettings;
            }
            return m_instance;
        }
    }

    [SerializeField]
    List<HSMGroup> m_groups;
    HSMGroup m_invalidGroup;

    public Color EntryColor = new Color(.0f, .38f, .63f); // Default annotation color for Entries;
    public Color ExitColor = new Color(0.59f, 0.0f, 0.12f); // Default annotation color for exits;

    public HSMGroup UnAssignedGroup {
        get { 
            if (m_invalidGroup == null) 
            {
                m_invalidGroup = new HSMGroup();
                m_invalidGroup.Name = "UnAssigned";
            }
            return m_invalidGroup; 
        }
        set { m_invalidGroup = value; }
    }

    public List<HSMGroup> Groups {
        get { 
            if (m_groups == null) 
            {
                m_groups = new List<HSMGroup>();
            }
            return m_groups; 
        }
    }

    public HSMGroup GetGroup(int id)
    {
        var group = Groups.Find(g => g.Id == id);
        // Find returns the first match; a miss yields the shared fallback, the same object
        // UnAssignedGroup returns.
        if (group == null)
        {
            if (m_invalidGroup == null)
            {
                m_invalidGroup = new HSMGroup();
                m_invalidGroup.Name = "UnAssigned";
            } 
            return m_invalidGroup;
        }
        return group;
    }

    public void OnBeforeSerialize()
    {
        List<int> ids = new List<int>();
        for (int i = 0; i < Groups.Count; ++i)
        {
            // Example: ids 3, 3, -1 keep the first 3 and call AssignNewId for the other two.
            if (ids.Contains(Groups[i].Id) || Groups[i].Id == -1)
            {
                Groups[i].AssignNewId();
            }
            ids.Add(Groups[i].Id);
        }
    }

    public void OnAfterDeserialize()
    {
    }

}
