using System;
using UnityEngine;

/// <summary>
/// Something on which a quest may depend. Most concrete subtypes have to respond to various notifications and update the quest accordingly
/// 
/// NOTE: ANy quest element MUST return a reference to itself from the provided dataSource if possible, or may be inactive.
/// </summary>
[Serializable]
public abstract class QuestElement : ScriptableObject
{
    public enum Comparison
    {
        Equal = 0,
        Less = 1,
        LessEqual = 2,
        Greater = 3,
        GreaterEqual = 4,
        NotEqual = 5
    }

    /// <summary>
    /// Unique ID for this quest element. Stored in some containers to aid lookup/filtering.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int m_uniqueID = -1;

    /// <summary>
    /// Cache the quest instance which owns this element for some formatting operations.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Quest m_quest;

    /// <summary>
    /// Unique identifier for this element within a quest
    /// </summary>
    public int ElementID
    {
        get
        {
            return m_uniqueID;
        }
    }

    /// <summary>
    /// The quest which owns this element. Whenever we have implementations, we can .Parent == this to test them as owned.
    /// </summary>
    public Quest OwningQuest
    {
        get
        {
            return m_quest;
        }
    }

    /// <summary>
    /// Duplicates this quest element. Can optionally assign the duplicate to a new owning quest.
    /// </summary>
    /// <param name="newOwner">Concrete quest instance which will own this element.</param>
    /// <returns></returns>
    public virtual QuestElement Duplicate(Quest newOwner = null)
    {
        // Instantiate copies serialized fields, so the clone keeps m_uniqueID and, when no new
        // owner is given, the old owning quest.
        QuestElement result = Instantiate(this) as QuestElement;

        if (newOwner != null)
        {
            // The owner is set only when one is given; passing null never clears it.
            result.m_quest = newOwner;
        }

        return result;
    }
}
