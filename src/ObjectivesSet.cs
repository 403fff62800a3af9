using UnityEngine;
using Newtonsoft.Json;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;

public class ObjectivesSet : ScriptableObject
{
    /// <summary>
    /// Array containing all required objectives for this objective set
    /// </summary>
    [SerializeField]
    private Objective[] m_objectives;

    /// <summary>
    /// Guaranteed unique id for the given objectives set. Saved and preserved through revision updates
    /// </summary>
    [SerializeField]
    public string UniqueID = Guid.NewGuid().ToString();

    /// <summary>
    /// Sets are matched by UniqueID only, not by reference, so an instance restored from a save
    /// still belongs to its set.
    /// </summary>
    private bool Owns(ObjectivesSet.Instance target)
    {
        return target.UniqueID == this.UniqueID;
    }

    /// <summary>
    /// Takes a provided ObjectivesSet Instance and stores all parameters necessary to JSON
    /// </summary>
    /// <param name="objectiveInstance">Instance to process</param>
    /// <param name="sb">string to append the gathered parameters to</param>
    public void StoreToJSON(ObjectivesSet.Instance objectiveInstance, System.Text.StringBuilder sb)
    {
        sb.Append("[");

        // Indexes follow the instance's list and assume it lines up with m_objectives; a longer
        // instance list would run past the array.
        for (int headerIdx = 0; headerIdx < objectiveInstance.m_objectives.Count; ++headerIdx)
        {
            m_objectives[headerIdx].StoreToJSON(objectiveInstance.m_objectives[headerIdx], sb);
            if (headerIdx < objectiveInstance.m_objectives.Count - 1)
            {
                sb.Append(", ");
            }
        }

        sb.Append(']');
    }

    /// <summary>
    /// Re-creates an ObjectivesInstance from the provided JSON string
    /// </summary>
    /// <param name="guid">The guid string</param>
    /// <param name="archive"></param>
    /// <returns></returns>
    public Instance RestoreFromJSON(string guid, string archive)
    {
        Instance instance = new Instance();
        instance.UniqueID = guid;

        string stringStack = archive;

        stringStack = stringStack.Trim();
        // Trim removes every leading '[' and trailing ']', not only the outermost pair.
        stringStack = stringStack.Trim('[', ']');

        List<string> archivedProperties = new List<string>();
        if (stringStack.Length > 0)
        {
            Stack<char> serviceCharacters = new Stack<char>();

            int subStringIndex = 0;
            string previousProperty;

            // Splits at top-level commas only; the stack keeps commas inside braces, brackets or
            // quoted strings from splitting.
            for (int i = 0; i < stringStack.Length; ++i)
            {
                var chr = stringStack[i];

                // JSON allows quotes to use single quote usually only when used inside the quotes...
                // Let's be a bit tolerant and allow any type of braces.
                if (serviceCharacters.Count > 0 && serviceCharacters.Peek() == '"')
                {
                    // A quote preceded by a backslash is escaped and does not close the string;
                    // only i-1 is checked, so i is at least 1 here.
                    if (chr == '"' && stringStack[i - 1] != '\\')
                    {
                        serviceCharacters.Pop();
                    }
                }

                else if (chr == '[' || chr == '{' || chr == '"')
                {
                    serviceCharacters.Push(chr);
                }

                else if (serviceCharacters.Count > 0)
                {
                    if ((chr == ']' && serviceCharacters.Peek() == '[') ||
                        (chr == '}' && serviceCharacters.Peek() == '{'))
                    {
                        serviceCharacters.Pop();
                    }
                }

                else if (chr == ',')
                {
                    // Empty pieces, such as those between doubled commas, are skipped.
                    previousProperty = stringStack.Substring(subStringIndex, i - subStringIndex);
                    subStringIndex = (i + 1);
                    
                    if (!string.IsNullOrEmpty(previousProperty))
                    {
                        archivedProperties.Add(previousProperty);
                    }
                }
            }

            // The text after the last top-level comma is the final objective.
            int endIndex = stringStack.Length;
            previousProperty = stringStack.Substring(subStringIndex, endIndex - subStringIndex);
            
            if (!string.IsNullOrEmpty(previousProperty))
            {
                archivedProperties.Add(previousProperty);
            }

            // If the stored objective count does not match this set, the stale save under the
            // set's guid is erased and the set restores with no objectives.
            if (archivedProperties.Count != m_objectives.Length)
            {
                UnityEngine.PlayerPrefs.DeleteKey(guid);

                archivedProperties.Clear();
            }

            for (int headerIdx = 0; headerIdx < archivedProperties.Count; ++headerIdx)
            {
                instance.m_objectives.Add(m_objectives[headerIdx].RestoreFromJSON(archivedProperties[headerIdx]));
            }
        }
        
        return instance;
    }

    /// <summary>
    /// Returns an instance of this objective set with the appropriate difficulty and completion counts for it's n objectives
    /// </summary>
    public ObjectivesSet.Instance GetInstance(int requiredLevel, int requiredCount)
    {
        ObjectivesSet.Instance instance = new ObjectivesSet.Instance();
        instance.UniqueID = this.UniqueID;

        for (int headerIdx = 0; headerIdx < m_objectives.Length; headerIdx++ )
        {
            instance.m_objectives.Add(m_objectives[headerIdx].GetNewInstance(requiredLevel, requiredCount));
        }
 
        return instance;
    }

    [Serializable]
    public class Instance
    {
        public string UniqueID;
        /// <summary>
        /// Order matches m_objectives in the owning ObjectivesSet; StoreToJSON and RestoreFromJSON
        /// pair entries by index.
        /// </summary>
        public List<Objective.Instance> m_objectives = new List<Objective.Instance>();

        public bool IsCompleted(QuestManager questManagerInstance)
        {
            // An empty list counts as completed, since TrueForAll returns true when there are no
            // items.
            return m_objectives.TrueForAll(q => (q.IsCompleted(questManagerInstance)));
        }
    }
}
