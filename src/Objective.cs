using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Uses Quest class to encapsulate the definition and evaluation of completing an objective. 
/// </summary>
[Serializable]
public class Objective
{
    /// <summary>
    /// Quest used for evaluating the completion of this objective
    /// </summary>
    [SerializeField]
    private Quest m_quest;

    /// <summary>
    /// Creates a copy of this objective and updates the difficulty and completion counts to those provided
    /// </summary>
    public static Quest InstantiateNewQuestForSet(Quest newInstance, int difficulty, int completedCount, string objectiveSetGUID)
    {
        // The duplicate takes the set's GUID as its own id, so the copy and the set instance can
        // be matched later; the original asset is left untouched.
        Quest questInstance = newInstance.Duplicate(objectiveSetGUID);
        // Only requirements that are ObjectiveCompletionRequirement get the difficulty and count;
        // other requirement types keep their authored values.
        UpdateObjectiveElements(difficulty, completedCount, questInstance.CompletionRequirements);
        return questInstance;
    }

    /// <summary>
    /// Takes a provided ObjectiveInstance and stores all parameters necessary to JSON
    /// </summary>
    /// <param name="objectiveInstance">Instance to process</param>
    /// <param name="sb">string to append the gathered parameters to</param>
    public void StoreToJSON(Objective.Instance objectiveInstance, System.Text.StringBuilder sb)
    {
        // Output looks like {skipped:False, level:2, count:3, GUID:"..."}; bool formats as True or
        // False, which bool.TryParse reads back regardless of case.
        sb.Append('{');
        sb.AppendFormat("skipped:{0}, ", objectiveInstance.MarkedAsSkipped);
        sb.AppendFormat("level:{0}, ", objectiveInstance.DifficultyLevel);
        sb.AppendFormat("count:{0}, ", objectiveInstance.CompletedObjectivesSets);
        // GUID is written last and quoted, so RestoreFromJSON strips the quotes; a null GUID is
        // written as an empty pair of quotes.
        sb.AppendFormat("GUID:\"{0}\"", objectiveInstance.m_GUID);
        sb.Append('}');
    }

    /// <summary>
    /// Re-creates an ObjectiveInstance from the provided JSON string
    /// </summary>
    /// <param name="archive"></param>
    /// <returns></returns>
    public Objective.Instance RestoreFromJSON(string archive)
    {
        // Outer whitespace has to go first, otherwise the braces would not be at the ends and Trim
        // would leave them in place.
        archive = archive.Trim();
        archive = archive.Trim(new Char[] { '{', '}' });

        // Splitting on every comma assumes no value holds a comma, which holds for the bools, ints
        // and GUIDs written by StoreToJSON.
        string[] archivedProperties = archive.Split(',');
        Dictionary<string, string> properties = new Dictionary<string, string>();
        for (int i = 0; i < archivedProperties.Length; ++i)
        {
            // Splitting into at most two parts keeps any later colons inside the value.
            string[] thisProperty = archivedProperties[i].Split(m_propertySeparator, 2);
            // Fragments with no colon are dropped silently.
            if (thisProperty.Length == 2)
            {
                // Add throws if the same key appears twice in one archive.
                properties.Add(thisProperty[0].Trim(), thisProperty[1].Trim());
            }
        }
        
        // A missing GUID gives null, so GetNewInstance creates a fresh one and earlier progress
        // tied to the old GUID is not found again.
        string storedGUID = properties.ContainsKey("GUID") ? properties["GUID"].Trim('"') : null;

        int level = 0;
        // A missing or unreadable level falls back to 0, and so does count below; old or damaged
        // saves restore with defaults instead of throwing.
        if (!int.TryParse(properties.ContainsKey("level") ? properties["level"] : "0", out level))
        {
            level = 0;
        }

        int count = 0;
        if (!int.TryParse(properties.ContainsKey("count") ? properties["count"] : "0", out count))
        {
            count = 0;
        }

        bool markedSkipped = false;
        if (!bool.TryParse(properties.ContainsKey("skipped") ? properties["skipped"] : "false", out markedSkipped))
        {
            markedSkipped = false;
        }

        return GetNewInstance(level, count, markedSkipped, storedGUID);
    }


    /// <summary>
    /// Returns an instance of this objective with the appropriate difficulty and completion counts
    /// </summary>
    public Objective.Instance GetNewInstance(int difficultyLevel, int completedCount, bool markedSkipped)
    {
        return GetNewInstance(difficultyLevel, completedCount, markedSkipped, null);
    }

    public Objective.Instance GetNewInstance(int difficultyLevel, int completedCount)
    {
        return GetNewInstance(difficultyLevel, completedCount, false, null);
    }

	/// <summary>
	/// Returns an instance of this objective with the appropriate difficulty and completion counts
	/// </summary>
	private Objective.Instance GetNewInstance(int difficultyLevel, int completedCount, bool markedSkipped, string guid)
	{
        Objective.Instance instance = new Objective.Instance();
        // The GUID is set before the quest is duplicated, because the duplicate takes this GUID as
        // its id.
        instance.m_GUID = guid ?? Guid.NewGuid().ToString();
        instance.DifficultyLevel = difficultyLevel;
        instance.MarkedAsSkipped = markedSkipped;
        instance.CompletedObjectivesSets = completedCount;
        // Each instance works on its own copy of the quest, so progress never touches the shared
        // asset.
        instance.m_questInstance = m_quest.Duplicate(instance.m_GUID);

        UpdateObjectiveElements(difficultyLevel, completedCount, instance.m_questInstance.CompletionRequirements);
        return instance;
	}

    /// <summary>
    /// Iterates over this objective's requirements and update those that are objective elements
    /// to have the appropriate count and difficulty
    /// </summary>
    private static void UpdateObjectiveElements(int difficultyLevel, int completedCount, IEnumerable<QuestCompletionRequirement> collection)
    {
        foreach (QuestCompletionRequirement req in collection)
        {
            ObjectiveCompletionRequirement objQuest = req as ObjectiveCompletionRequirement;
            if (objQuest != null)
            {
                objQuest.DifficultyLevel = difficultyLevel;
                objQuest.CompletedObjectivesSets = completedCount;
            }
        }
    }

    private static char[] m_propertySeparator = new char[] { ':' };

    [Serializable]
    public class Instance
    {
        /// <summary>
        /// Unique GUID for this instance, maintained in multi-instance variables
        /// May be null if form an un-serialized asset (ie. in BALevelInfo or objectives tooltip)
        /// </summary>
        public string m_GUID = null;

        /// <summary>
        /// The difficulty level associated with this objective instance
        /// </summary>
        public int DifficultyLevel;

        /// <summary>
        /// The number of objectives of this set that have been completed
        /// </summary>
        public int CompletedObjectivesSets;

        /// <summary>
        /// Whether or not this objective was marked as skipped by player or server
        /// Only used when quests were being skipped on multiple devices - BA40.
        /// Kept in to remain backwards compatible with PlayerPrefs serialization
        /// </summary>
        public bool MarkedAsSkipped;

        /// <summary>
        /// Operating instance of the quest - retains all completion progress information
        /// </summary>
        public Quest m_questInstance;

        /// <summary>
        /// Progress through this quest, valid only when queried from the active usr quest
        /// </summary>
        public int GetProgress(QuestManager questManagerInstance)
        {
            // Throws if the manager returns no user quest for this instance.
            return questManagerInstance.GetUserQuest(m_questInstance).GetQuestProgress(m_questInstance);
        }

        /// <summary>
        /// Whether or not this instance has been completed
        /// </summary>
        public bool IsCompleted(QuestManager questManagerInstance)
        {
            // A skipped objective counts as complete without asking the manager.
            return MarkedAsSkipped || questManagerInstance.GetUserQuest(m_questInstance).State == QuestState.Complete;
        }

        public IList<ObjectiveCompletionRequirement> GetObjectiveCompletionRequirements()
        {
            List<ObjectiveCompletionRequirement> objectiveRequirements = new List<ObjectiveCompletionRequirement>();
            foreach (var req in m_questInstance.CompletionRequirements)
            {
                ObjectiveCompletionRequirement questReq = req as ObjectiveCompletionRequirement;
                if (questReq != null)
                {
                    objectiveRequirements.Add(questReq);
                }
            }
            // Callers get a read-only view; changing the list throws, but the requirement objects
            // in it can still be changed.
            return objectiveRequirements.AsReadOnly();
        }
    }
}
