using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The central looping behaviour quest. Contains start triggers, completion triggers, the failure condition.
/// Provides some convenient methods as well as general behaviour.
/// 
/// NOTE : This quest does not try to imitate a state machine - completion and failures are not mutually
/// exclusive, it's all up to the data. There is no internal logic per quest type - we just need to
/// write a new element type to expand the logic. This lets us have some clever ways of updating things
/// and reduced book-keeping requirements.
/// </summary>
[Serializable]
[AssetCreator("Quest", "Quest data", "Data/Quests")]
public class Quest : ScriptableObject, ISerializationCallbackReceiver
{
    /// <summary>
    /// Triggers - When the quest is inactive, these are checked. When these complete, the quest activates.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    [Tooltip("Triggers are checked when a quest is inactive. If all completes, the quest activates.")]
    private QuestTrigger[] m_triggers;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public QuestTrigger[] Triggers
    {
        get
        {
            return m_triggers;
        }
    }

    [SerializeField]
    [HideInInspector]
    private EvaluateMode m_triggerEvaluateMode;

    /// <summary>
    /// Defers - If any of these quests complete during the completion frame, this quest does not activate.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private QuestTrigger[] m_disablers;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public QuestTrigger[] Disabler
    {
        get
        {
            return m_disablers;
        }
    }

    /// <summary>
    /// TriggerRewards - When the quest is inactive, and these trigger, do these.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private QuestReward[] m_triggerRewards;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public QuestReward[] TriggerRewards
    {
        get
        {
            return m_triggerRewards;
        }
    }
    /// <summary>
    /// Completion requirements - Probably the bulk of quest logic. When all these are Completed, the quest completes.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("m_requirements")]
    [HideInInspector]
    private QuestCompletionRequirement[] m_completeRequirements;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public QuestCompletionRequirement[] CompletionRequirements
    {
        get
        {
            return m_completeRequirements;
        }
    }

    [SerializeField]
    [HideInInspector]
    private EvaluateMode m_completeEvaluateMode;

    /// <summary>
    /// Fail requirements - When a quest is completing, if these all become complete, the quest fails instead.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private QuestCompletionRequirement[] m_failRequirements;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public QuestCompletionRequirement[] FailRequirements
    {
        get
        {
            return m_failRequirements;
        }
    }

    [SerializeField]
    [HideInInspector]
    private EvaluateMode m_failEvaluateMode;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public EvaluateMode FailEvaluateMode
    {
        get
        {
            return m_failEvaluateMode;
        }
    }

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public EvaluateMode CompletionEvaluateMode 
    { 
        get 
        {
            return m_completeEvaluateMode;
        }
    }

    /// <summary>
    /// Rewards - When the quest completes.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private QuestReward[] m_rewards;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public QuestReward[] Rewards
    {
        get
        {
            return m_rewards;
        }
    }

    /// <summary>
    /// Identifiers for this quest.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private QuestId[] m_identifiers;

    [SerializeField]
    [HideInInspector]
    private int m_progressElementCount;

    [SerializeField]
    [HideInInspector]
    private string m_guid = Guid.NewGuid().ToString();

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public string UniqueID
    {
        get
        {
            return m_guid;
        }
    }

    /// <summary>
    /// Illegal beyond int.MaxValue! Ensure this does not happen.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int m_nextElementID = 1;

    /// <summary>
    /// This prop should only be used by FI - it will ignore the editor and serialize whatever we want here...
    /// </summary>
    public int NextElementID
    {
        get
        {
            return m_nextElementID;
        }
    }

    /// <summary>
    /// Used for some caching optimisations... for now.
    /// </summary>
    public int ProgressElementCount 
    {
        get
        {
            return m_progressElementCount;
        }
    }

    [SerializeField]
    private string m_metaId;

    public string MetaId 
    {
        get
        {
            return m_metaId;
        }    
    }

    /// <summary>
    /// Should reset on activation.
    /// </summary>
    [SerializeField]
    private bool m_resetOnActivation;

    public bool ResetOnActivation
    {
        get
        {
            return m_resetOnActivation;
        }
    }

    /// <summary>
    /// Returns the Identifier used by Social API.
    /// Uses a virtual function isntead of a regular property to enable sharing between Quest and Achievement
    /// </summary>
    public virtual string SocialIdentifier
    {
        get
        {
            return String.Empty;
        }
    }


    // Allows for the use of 0 allocation statics when duplicating.
    private static List<QuestElement> s_elementCache;

    /// <summary>
    /// Create a quest instance, so we can keep the unmodified original. Unity's instantiate function has its problems so we're
    /// not using it.
    /// </summary>
    /// <param name="guid">Specify a determined GUID for serialization purpose - if left at default, a new GUID will be assigned for this object</param>
    public Quest Duplicate(string guid = null)
    {
        Quest newQuest = ScriptableObject.CreateInstance<Quest>();

        // Duplicate copies every element and reward array, the identifiers, the evaluate modes,
        // ResetOnActivation and the progress count.
        newQuest.m_triggers = InstantiateElements(m_triggers, newQuest);
        newQuest.m_disablers = InstantiateElements(m_disablers, newQuest);
        newQuest.m_triggerRewards = InstantiateElements(m_triggerRewards, newQuest);
        newQuest.m_completeRequirements = InstantiateElements(m_completeRequirements, newQuest);
        newQuest.m_failRequirements = InstantiateElements(m_failRequirements, newQuest);
        newQuest.m_rewards = InstantiateElements(m_rewards, newQuest);
        newQuest.m_identifiers = m_identifiers.Clone() as QuestId[];

        newQuest.m_triggerEvaluateMode = m_triggerEvaluateMode;
        newQuest.m_completeEvaluateMode = m_completeEvaluateMode;
        newQuest.m_failEvaluateMode = m_failEvaluateMode;
        newQuest.m_resetOnActivation = m_resetOnActivation;
        newQuest.m_progressElementCount = m_progressElementCount;
        newQuest.m_metaId = m_metaId;
        // The next element id is copied so later elements added to the copy do not clash with ids
        // of copied elements.
        newQuest.m_nextElementID = m_nextElementID;
        // CreateInstance ran OnEnable before the copied rewards were set, so they are initialised now.
        newQuest.OnEnable();

        // With a null or empty GUID the copy keeps the fresh GUID made by its field initialiser.
        if(!String.IsNullOrEmpty(guid))
        {
            newQuest.m_guid = guid;
        }

        return newQuest;
    }

    /// <summary>
    /// Avoid using Instantiate, because it's iffy. Note: Create an instance of the quest as well, in case of deep (and unlucky) execution tree.
    /// QuestElements are ScriptableObjects, so instantiating them this way is fine.
    /// </summary>
    /// <param name="elements">Original source elements to instantiate</param>
    private static T[] InstantiateElements<T>(T[] elements, Quest owner) where T : QuestElement
    {
        // One shared static buffer is reused to avoid allocations, so this method is not reentrant
        // and not safe to call from several threads at once.
        if(s_elementCache == null)
        {
            s_elementCache = new List<QuestElement>();
        }
        else
        {
            s_elementCache.Clear();
        }

        // Throws on a null array; each element is cloned and handed to the new owning quest.
        for(int i = 0; i < elements.Length; i ++)
        {
            s_elementCache.Add(elements[i].Duplicate(owner));
        }

        // Instantiate returns the base type, and the cache holds QuestElement, so the copy into
        // T[] checks each element's type at runtime.
        T[] result = new T[s_elementCache.Count];
        s_elementCache.CopyTo(result);
        return result;
    }

    /// <summary>
    /// Two main evaluate modes encapsulate some useful behaviours for logic akin to a big 'and' or 'or' argument.
    /// </summary>
    public enum EvaluateMode
    {
        AllElements,
        AnyElement
    }

    public enum QuestGameObjectState
    {
        None,
        Disabled,
        Enabled,
        DialogEnabled,
        DialogDisabled
    }

    /// <summary>
    /// Handmade! Actions to perform on activation go here.
    /// </summary>
    public virtual void OnActivate()
    {
        // Nothing! Polymorph behaviour.
    }
#region Unity specific interface methods

    /// <summary>
    /// Re-register the instantiated reward objects on enable
    /// </summary>
    public void OnEnable()
    {
        // Duplicate uses CreateInstance, which calls OnEnable before m_rewards is assigned, so
        // Duplicate calls it again once the copied rewards are set.
        for (int i = 0; i < m_rewards.Length; i++ )
        {
            m_rewards[i].InitialiseRewards();
        }
    }

    /// <summary>
    /// Whether or not this quest should focus a focusable object. (Multi-quest setups only)
    /// </summary>
    /// <returns></returns>
    public virtual bool GetShouldFocus()
    {
        return false;
    }

    /// <summary>
    /// For unity interface.
    /// </summary>
    public void OnBeforeSerialize()
    {
        // FI will do its own thing anyway.
    }

    /// <summary>
    /// For unity interface. Ensures not too much happens in the OnAfterDeserialize.
    /// </summary>
    public void OnAfterDeserialize()
    {
        // 0 is read as not yet computed; a quest with no elements at all is counted again on every
        // deserialize.
        if (m_progressElementCount == 0)
        {
            // Rewards are not part of the count, and a null element array throws here.
            m_progressElementCount = m_triggers.Length + m_disablers.Length + m_completeRequirements.Length + m_failRequirements.Length;
        }
    }
#endregion // Unity specific interface methods

}
