using UnityEngine;
using System;

/// <summary>
/// Base class for checking a prerequisite in the player's actions for quest completion. For example, killing enough ships, or achieving a certain level.
/// Works by being subscribed to a data source and being updated when the data source triggered Updated(). Also should update the quest data it's passed in
/// on activation.
/// 
/// NOTE: Quests MUST work offline. For this reason, we should notify the quest mananger of any changes it needs to know about and have them committed using a
/// single interface method call. This way, when we have connection to the cloud, we have a single point we can check differences, and we know what we're putting in
/// </summary>
[Serializable]
public abstract class QuestCompletionRequirement : QuestElement
{
    /// <summary>
    /// The quest completion requirement can have any number of filters. Filters observe the value of other elements and determine whether or not these elements should check for progress this frame.
    /// 
    /// Example: If required kills is 10, but the filter is 'Nighttime' we should only increment the kill count if our nighttime counter is up to at least 1.
    /// In this case, it is the responsibility for the QuestFilter element to listen to DateTime callbacks, or probe periodically, etc...
    /// 
    /// These are set in run when the quest is activated, based on what's in the scriptable object memory. This ensures there are a specific set of elements per quest
    /// (in contrast to how we can reference existing elements and duplicate them for different specific quests)
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private QuestFilter[] m_requirementFilter;

    /// <summary>
    /// Returns true when the requirement is complete. Since updating lazily is appropriate, we'd like to know when the quest will complete.
    /// </summary>
    /// <param name='dataSource'>The source which notified us being update() was called</param>
    /// <param name='questData'>The concrete quest instance's data for this run</param>
    public abstract bool UpdateQuestProgress(IQuestDataSource dataSource, UserQuest questData);

    /// <summary>
    /// Returns whether the quest this element was created for is complete or not.
    /// </summary>
    /// <param name="dataSource">The source which notified us being update() was called</param>
    /// <param name="questData">The concrete quest instance's data for this run</param>
    public abstract bool GetCompleted(IQuestDataSource dataSource, IConstUserQuest questData);

    /// <summary>
    /// Mostly for debugging pusposes. Returns an XValue for the quest's component which it should return, for the current save
    /// </summary>
    public virtual object XValue
    {
        get { return null; }
    }

    /// <summary>
    /// Mostly for debugging pusposes. Returns a YValue for the quest's component which it should return, for the current save
    /// </summary>
    public virtual object YValue
    {
        get { return null; }
    }

    /// <summary>
    /// Whether or not we should force an update from user quests that are activating
    /// </summary>
    public virtual bool GetCanUpdateOnActivationFrame()
    {
        // Returning false leaves this requirement out of the forced update when its quest is
        // activating.
        return true;
    }

    /// <summary>
    /// Returns the progress towards this quest component as a double.
    /// If the elements state is complete, will return 100
    /// If the elements state is not complete, will return 0
    /// Overridden to return the UserQuest's progress by elements without a progress value (fallback)
    /// </summary>
    public virtual double GetPercentageProgress(UserQuest questData)
    {
        // A completed quest reports full progress for every element, whatever the element's own
        // state.
        if(questData.State == QuestState.Complete)
        {
            return 100.0;
        }

        // Only a fully Complete element counts; any partial state gives 0.
        UserQuest.ElementState state = questData.GetElementState(ElementID);

        if(state == UserQuest.ElementState.Complete)
        {
            return 100.0;
        }
        else
        {
            return 0.0;
        }
    }

    /// <summary>
    /// Updates the parameters required to display element info in the UI.
    /// If there are no params to update, it should return false.
    /// </summary>
    public virtual bool UpdateDescriptionParameters(UserQuest questData, ref object[] parameters)
    {
        // Overrides that have parameters should fill them in and return true.
        parameters = null;
        return false;
    }
}
