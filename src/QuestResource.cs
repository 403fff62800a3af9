/*
 * Serializes a quest identifier and resolves it lazily to a Quest through QuestManager. The Quest
 * getter loads on first access; while QuestManager is not initialised the lookup is skipped, the
 * getter returns null and retries next time. Unload drops the cached reference so the next access
 * looks it up again.
 */
using System;
using UnityEngine;


[Serializable]
public class QuestResource
{
    [SerializeField]
    private string m_questID = null;

    protected Quest m_loadedResource = null;

    public bool IsEmpty
    {
        get
        {
            // Null and empty identifiers both count as empty.
            return String.IsNullOrEmpty(m_questID);
        }
    }

    public string QuestID
    {
        get
        {
            return m_questID;
        }
    }

    public Quest Quest
    {
        get
        {
            if (m_loadedResource == null)
            {
                Load();
            }

            return m_loadedResource;
        }
    }

    public void Load()
    {
        if (null == m_loadedResource && QuestManager.Initialized)
        {
            m_loadedResource = QuestManager.Instance.GetQuestFromId(m_questID);
        }
    }

    public void Unload()
    {
        if (null != m_loadedResource)
        {
            m_loadedResource = null;
        }
    }
}
