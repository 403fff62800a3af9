using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A bundle of quests, mostly for use in the level editor, since FI doesn't allow inheritance we can only inspect one type
/// Can instantiate a list from a resource path or from an array of quest instances
/// </summary>
[Serializable]
[AssetCreator("QuestList", "Quest list container", "Data/Quests" )]
public class QuestList : ScriptableObject
{
    [SerializeField]
    private List<Quest> m_list;

    [SerializeField]
    private bool m_enabled = true;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public List<Quest> List
    {
        get
        {
            return m_list;
        }
    }

    public bool Enabled
    {
        get
        {
            return m_enabled;
        }
    }

    /// <summary>
    /// Create a quest list from a given resources folder path
    /// </summary>
    public static QuestList CreateFromResources(string resourcePath)
    {
        // Quests are loaded from a Resources folder at runtime; an empty or unknown path gives an
        // empty list.
        Quest[] quests = Resources.LoadAll<Quest>(resourcePath);
        QuestList list = ScriptableObject.CreateInstance<QuestList>();

        // The list's name is the resource path, which makes it easy to tell apart from named
        // lists.
        list.name = resourcePath;
        list.m_enabled = true;
        list.m_list = new List<Quest>(quests);
        return list;
    }

    /// <summary>
    /// Create a quest list from a given array of quest instances
    /// </summary>
    public static QuestList CreateFromInstances(Quest[] quests, string desiredName)
    {
        QuestList list = ScriptableObject.CreateInstance<QuestList>();
        list.name = desiredName;
        list.m_enabled = true;
        // The array is copied into a new list, so later changes to the array do not reach the
        // QuestList; the quests themselves are shared.
        list.m_list = new List<Quest>(quests);
        return list;
    }
}
