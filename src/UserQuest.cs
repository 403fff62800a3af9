/*
 * Tracks one player's state on one quest: per-element progress and state, the quest's lifecycle
 * state, its overall percentage and its reporting status with the social platform.
 * CheckTriggersAndUpdate moves the quest between inactive and active from trigger and disabler
 * elements, and CheckRequirementsAndUpdate then fails or completes an active quest and raises the
 * percentage. Mutators set m_unsaved, which makes StoreUserData write a compact string that
 * RestoreUserData parses back, and mark progress as not reported so ReportToSocialPlatform sends
 * it. Only one platform report is in flight at a time, and its callback settles the reported
 * state.
 */
using UnityEngine.SocialPlatforms;
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;


public class UserQuest : IConstUserQuest
{
    /// <summary>
    /// Null when built with the parameterless constructor, in which case both check methods return
    /// false without changing anything.
    /// </summary>
    private Quest m_quest;
    private QuestState m_state;
    private double m_progress;
    /// <summary>
    /// Last percentage the platform accepted or reported back; ReportToSocialPlatform sends only
    /// progress above it.
    /// </summary>
    private double m_reportedProgress;
    private ProgressReportedState m_reportedState;
    /// <summary>
    /// True while a ReportProgress call is outstanding, which blocks further reports until its
    /// callback runs.
    /// </summary>
    private bool m_reportingInProgress;
    /// <summary>
    /// Set by each change that should be persisted; StoreUserData writes only when it is set and
    /// clears it afterwards.
    /// </summary>
    private bool m_unsaved;
    /// <summary>
    /// Must be true before any progress is reported; both constructors start it false.
    /// </summary>
    private bool m_validAchievement;

    public enum ProgressReportedState
    {
        /// <summary>
        /// Unknown also marks a report in flight, so a change to NotReported during that time
        /// survives the callback.
        /// </summary>
        Unknown = -1, 
        NotReported = 0, 
        Reported = 1
    }

    public enum ElementState
    {
        Unknown = -1, 
        Inactive = 0, 
        Active = 1, 
        Complete = 2
    }

    [Serializable]
    private class InternalElement
    {
        public int ID;
        public ElementState State;
        public int Progress;
    }

    // String that identifies the quest. Used to get the quest definition.
    string m_questID = string.Empty;
    /// <summary>
    /// Keyed by element ID; entries are created on demand by the setters, so a missing key means
    /// nothing recorded.
    /// </summary>
    Dictionary<int, InternalElement> m_elements = new Dictionary<int, InternalElement>();

    /// <summary>
    /// Split points of the StoreUserData format: "},{" separates the header from the element group
    /// and "],[" separates element entries.
    /// </summary>
    readonly string[] questDataSeparator = {"},{", "],["};

    public UserQuest()
    {
        ValidAchievement = false;
    }

    public UserQuest(Quest sourceQuest)
    {
        // The quest's UniqueID becomes the identifier written by StoreUserData and checked by
        // RestoreUserData.
        m_questID = sourceQuest.UniqueID;
        m_quest = sourceQuest;
        m_state = QuestState.Unknown;
        ValidAchievement = false;
    }

    public string QuestID
    {
        get { return m_questID; }
    }

    public Quest Quest
    {
        get
        {
            return m_quest;
        }
    }

    public bool IsQuestLoaded
    {
        get
        {
            return m_quest != null;
        }
    }

    public QuestState State
    {
        get { return m_state; }
    }

    public ProgressReportedState ReportedState
    {
        get { return m_reportedState; }
    }

    public bool ValidAchievement
    {
        get { return m_validAchievement; }
        set { m_validAchievement = value; }
    }

    public  double Progress { get { return m_progress; }}

    // Creates a shallow copy of this user quests element state and progress.
    public UserQuest Duplicate()
    {
        // Shares the Quest definition but copies each element into new objects, so changes to the
        // duplicate's elements leave this one untouched; ValidAchievement is not copied and starts
        // false.
        UserQuest duplicate = new UserQuest(m_quest);
        duplicate.m_state = m_state;
        duplicate.m_progress = m_progress;
        duplicate.m_elements = new Dictionary<int, InternalElement>();
        foreach (KeyValuePair<int,InternalElement> elementPair in m_elements)
        {
            InternalElement dupElem = new InternalElement
            {
                ID = elementPair.Value.ID,
                State = elementPair.Value.State,
                Progress = elementPair.Value.Progress,
            };
            duplicate.m_elements[elementPair.Key] = dupElem;
        }
        duplicate.m_progress = m_progress;
        duplicate.m_reportedProgress = m_reportedProgress;
        duplicate.m_reportedState = m_reportedState;
        duplicate.m_reportingInProgress = m_reportingInProgress;
        // Marked unsaved so the duplicate's first StoreUserData call writes it.
        duplicate.m_unsaved = true;

        return duplicate;
    }

    // Clear progress so the achievement can begin again
    public void ClearProgress()
    {
        // Removes the elements rather than zeroing them, so they read as missing: Inactive from
        // GetElementState, still evaluatable from ShouldEvaluateElement.
        m_elements.Clear();
        m_state = QuestState.Unknown;
        m_progress = 0.0;
        m_reportedProgress = 0.0;
        m_reportedState = ProgressReportedState.Unknown;
        m_reportingInProgress = false;
        m_unsaved = true;
    }

    // set the amount of progress made on an element
    public void SetElementProgress(int elementID, int val)
    {
        InternalElement elem;

        // Find the element
        if (!m_elements.TryGetValue(elementID, out elem))
        {
            // A missing element is created as Active here; SetElementState and
            // ResetElementProgress create theirs with other states.
            elem = new InternalElement();
            elem.ID = elementID;
            elem.State = ElementState.Active;
            m_elements[elementID] = elem;
        }

        // Change the value
        elem.Progress = val;

        // Set the hasChanged flag to update server data
        m_reportedState = ProgressReportedState.NotReported;
        // Marked for saving and reporting even when val equals the old progress.
        m_unsaved = true;
    }

    public void AddElementProgress(int elementID, int increase)
    {
        InternalElement elem;

        // Find the element
        if (!m_elements.TryGetValue(elementID, out elem))
        {
            elem = new InternalElement();
            elem.ID = elementID;
            elem.State = ElementState.Active;
            m_elements[elementID] = elem;
        }
        
        // Change the value
        elem.Progress += increase;

        // Set the hasChanged flag to update server data
        if (increase != 0)
        {
            // A zero increase may still create a missing element above but leaves both flags
            // alone; negative values lower progress and do set them.
            m_reportedState = ProgressReportedState.NotReported;
            m_unsaved = true;
        }
    }

    // Get the amount of progress made on an element
    public int GetElementProgress(int elementID)
    {
        InternalElement elem;
        if (m_elements.TryGetValue(elementID, out elem))
        {
            return elem.Progress;
        }

        // An element never recorded counts as zero progress.
        return 0;
    }

    public bool IsElementComplete(int elementID)
    {
        InternalElement elem;
        if (m_elements.TryGetValue(elementID, out elem))
        {
            return elem.State == ElementState.Complete;
        }

        return false;
    }

    public bool ShouldEvaluateElement(int elementID)
    {
        InternalElement elem;
        if (m_elements.TryGetValue(elementID, out elem))
        {
            return elem.State == ElementState.Active || elem.State == ElementState.Unknown;
        }

        // Missing, Active and Unknown elements still need evaluation; Inactive and Complete ones
        // are skipped.
        return true;
    }

    public ElementState GetElementState(int elementID)
    {
        InternalElement elem;
        if (m_elements.TryGetValue(elementID, out elem))
        {
            return elem.State;
        }

        // Missing elements read as Inactive, while InitializeElements and ResetElementProgress
        // create theirs as Unknown.
        return ElementState.Inactive;
    }
    
    public void SetElementState(int elementID, ElementState state)
    {
        InternalElement elem;
        if (!m_elements.TryGetValue(elementID, out elem))
        {
            // A new element starts with the enum default, Inactive (value 0), so requesting
            // Inactive for a missing element adds it without setting m_unsaved.
            elem = new InternalElement();
            elem.ID = elementID;
            m_elements[elementID] = elem;
        }

        if (elem.State != state)
        {
            elem.State = state;
            m_unsaved = true;
        }
    }

    public void ResetElementProgress(int elementID)
    {
        InternalElement elem;
        if (!m_elements.TryGetValue(elementID, out elem))
        {
            elem = new InternalElement();
            elem.ID = elementID;
            m_elements[elementID] = elem;
        }

        elem.Progress = 0;
        // Unknown rather than Active, so ShouldEvaluateElement picks the element up again but it
        // no longer counts as complete.
        elem.State = ElementState.Unknown;
        m_unsaved = true;

    }

    // Make sure the individual elements of the quest are present.
    public void InitializeElements(QuestElement[] elements)
    {
        InternalElement elem;
        for (int i = 0; i < elements.Length; ++i)
        {
            // Existing entries, such as restored ones, are kept as they are, and adding missing
            // ones does not set m_unsaved.
            if (!m_elements.TryGetValue(elements[i].ElementID, out elem))
            {
                elem = new InternalElement { ID = elements[i].ElementID, State = ElementState.Unknown };
                m_elements[elements[i].ElementID] = elem;
            }
        }
    }

    public bool CheckTriggersAndUpdate()
    {
        if (m_quest == null)
        {
            return false;
        }

        // Only states ordered at or below Inactive in QuestState can activate here; with no
        // triggers this branch is skipped, and an inactive quest falls through to return false.
        if (m_state <= QuestState.Inactive && m_quest.Triggers.Length > 0)
        {
            InternalElement elem;

            // Check if we've met all the triggers for the quest
            for (int i = 0; i < m_quest.Triggers.Length; i++)
            {
                // The first trigger that is missing or not Complete ends the check. Example:
                // triggers 1 and 2 with 1 Complete and 2 Active; an Unknown quest becomes Inactive
                // and returns true, and later calls return false until element 2 is Complete.
                if (m_elements.TryGetValue(m_quest.Triggers[i].ElementID,out elem))
                {
                    if (elem.State != ElementState.Complete)
                    {
                        // Not all triggers are met yet; an unknown quest becomes inactive
                        if (m_state == QuestState.Unknown)
                        {
                            m_state = QuestState.Inactive;
                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // All triggers are met so we're now active
            m_state = QuestState.Active;

            // Only clear the disable states, not the complete and fail requirements
            for (int i = 0; i < m_quest.Disabler.Length; i++)
            {
                // Disablers go back to Unknown, so the branch below cannot send the quest straight
                // back to Inactive on the next call.
                ResetElementProgress(m_quest.Disabler[i].ElementID);
            }
            if (m_quest.ResetOnActivation)
            {
                for (int i = 0; i < m_quest.CompletionRequirements.Length; i++)
                {
                    ResetElementProgress(m_quest.CompletionRequirements[i].ElementID);
                }
                for (int i = 0; i < m_quest.FailRequirements.Length; i++)
                {
                    ResetElementProgress(m_quest.FailRequirements[i].ElementID);
                }
            }

            // A true return means the quest's state changed on this call.
            return true;
        }
        else if (m_state == QuestState.Active && m_quest.Disabler.Length > 0)
        {
            InternalElement elem;

            // Check if we've met all the disable conditions for the quest
            for (int i = 0; i < m_quest.Disabler.Length; i++)
            {
                // Every disabler must be Complete; one missing or incomplete disabler keeps the
                // quest Active and returns false.
                if (m_elements.TryGetValue(m_quest.Disabler[i].ElementID, out elem))
                {
                    if (elem.State != ElementState.Complete)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // All disabler are met so we're now back to being inactive
            m_state = QuestState.Inactive;

            // Reset triggers so the user must meet the conditions again to re-activate
            // Reset only the triggers so the conditions for completion/failure are maintained.
            for (int i = 0; i < m_quest.Triggers.Length; i++)
            {
                // Only triggers with entries are reset; missing ones already count as unmet.
                if (m_elements.TryGetValue(m_quest.Triggers[i].ElementID, out elem))
                {
                    ResetElementProgress(m_quest.Triggers[i].ElementID);
                }
            }
        
            return true;
        }

        return false;
    }

    public bool CheckRequirementsAndUpdate()
    {
        if (m_quest == null)
        {
            return false;
        }

        // Only check completion requirments if the quest is active
        if (m_state == QuestState.Active)
        {
            InternalElement elem = null;
            double progress = 0;
            bool atLeastOneConditionMet = false;
            // Starts true only when fail requirements exist, so with none both fail flags stay
            // false and the quest cannot fail.
            bool satisfiesAllConditions = m_quest.FailRequirements != null && m_quest.FailRequirements.Length > 0;
            bool requirementSatisfied = false;
            int length = m_quest.FailRequirements.Length;

            // Check for fail conditions
            if (satisfiesAllConditions)
            {
                for (int i = 0; i < length; ++i)
                {
                    requirementSatisfied = false;
                    if (m_elements.TryGetValue(m_quest.FailRequirements[i].ElementID, out elem))
                    {
                        requirementSatisfied = (elem.State == ElementState.Complete);
                    }

                    // One pass gives both answers: OR for AnyElement, AND for AllElements.
                    // Example: fail elements Complete and Active give atLeastOneConditionMet true
                    // and satisfiesAllConditions false.
                    atLeastOneConditionMet |= requirementSatisfied;
                    satisfiesAllConditions &= requirementSatisfied;
                }
            }

            // fail the quest if the evaluation mode is of fail conditions
            bool failQuest = false;
            // Modes other than AllElements and AnyElement leave failQuest false.
            if (m_quest.FailEvaluateMode == Quest.EvaluateMode.AllElements)
            {
                failQuest = satisfiesAllConditions;
            }
            else if (m_quest.FailEvaluateMode == Quest.EvaluateMode.AnyElement)
            {
                failQuest = atLeastOneConditionMet;
            }

            if (failQuest)
            {
                m_state = QuestState.Failed;
                m_unsaved = true;
                m_reportedState = ProgressReportedState.NotReported;
                // Failure wins over completion and returns at once without updating progress, so
                // true from this method means the quest failed or completed.
                return true;
            }

            atLeastOneConditionMet = false;
            // Same evaluation as the fail check; with no completion requirements neither flag can
            // become true, so the quest does not complete here.
            satisfiesAllConditions = m_quest.CompletionRequirements != null && m_quest.CompletionRequirements.Length > 0;
            length = m_quest.CompletionRequirements.Length;

            // Check for completion conditions
            if (satisfiesAllConditions)
            {
                for (int i = 0; i < length; ++i)
                {
                    requirementSatisfied = false;
                    if (m_elements.TryGetValue(m_quest.CompletionRequirements[i].ElementID, out elem))
                    {
                        requirementSatisfied = (elem.State == ElementState.Complete);
                    }
                    
                    atLeastOneConditionMet |= requirementSatisfied;
                    satisfiesAllConditions &= requirementSatisfied;
                }
            }

            // Complete the quest if the evaluation mode the quest uses is on completion conditions
            bool completeQuest = false;
            if (m_quest.CompletionEvaluateMode == Quest.EvaluateMode.AllElements)
            {
                completeQuest = satisfiesAllConditions;
            }
            else if (m_quest.CompletionEvaluateMode == Quest.EvaluateMode.AnyElement)
            {
                completeQuest = atLeastOneConditionMet;
            }

            if (completeQuest)
            {
                m_state = QuestState.Complete;
                m_unsaved = true;
                m_reportedState = ProgressReportedState.NotReported;
            }

            if( length > 0)
            {
                // Make overall progress the average of all completion requirement progress
                if (m_quest.CompletionEvaluateMode == Quest.EvaluateMode.AllElements)
                {
                    for (int i = 0; i < length; ++i)
                    {
                        if (m_elements.TryGetValue(m_quest.CompletionRequirements[i].ElementID, out elem))
                        {
                            // Divides by the full requirement count, so missing elements count as
                            // zero. Example: three requirements at 100 and 50 with the third
                            // missing give (100 + 50) / 3 = 50.
                            progress += (m_quest.CompletionRequirements[i].GetPercentageProgress(this) / (double)length);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < length; ++i)
                    {
                        // Other modes take the highest percentage among requirements already
                        // Complete; incomplete ones add nothing.
                        if (m_elements.TryGetValue(m_quest.CompletionRequirements[i].ElementID, out elem) && elem.State == ElementState.Complete)
                        {
                            progress = Mathf.Max((float)progress, (float)m_quest.CompletionRequirements[i].GetPercentageProgress(this));
                        }
                    }
                }
            }
            else
            {
                progress = 100;
                // The quest has no completion requirements and is implicitly complete.
            }

            // Update progress is higher than the previous progress
            if(progress > m_progress)
            {
                // Progress only rises here; a lower result, for instance after element resets,
                // keeps the earlier percentage.
                m_progress = progress;
                m_unsaved = true;
                m_reportedState = ProgressReportedState.NotReported;
            }

            // The quest entered as Active, so true here means it completed on this call.
            return m_state == QuestState.Complete;
        }
        
        return false;
    }

    // Get overall progress towards quest completion. Returns percentage score to completion.
    [Obsolete("Please use Progress property.")]
    public double QuestProgress(Quest sourceQuest)
    {
        // Ignores the argument and returns the cached percentage.
        return m_progress;
    }

    // Get overall progress towards quest completion. Returns individual elemnt progress to completion.
    public int GetQuestProgress(Quest sourceQuest)
    {
        int questProgress = 0;
        int n = sourceQuest.CompletionRequirements.Length;
        InternalElement currentElement = null;

        for (int i = 0; i < n; ++i)
        {
            if (m_elements.TryGetValue(sourceQuest.CompletionRequirements[i].ElementID, out currentElement))
            {
                // Sums raw element progress, not percentages, regardless of evaluate mode.
                // Example: requirement elements at 3 and 5 with a third missing give 8.
                questProgress += currentElement.Progress;
            }
        }
        return questProgress;
    }

    // returns true if status has changed
    public bool UpdateRemoteProgress(QuestState state, double progress)
    {
        bool statusHasChanged = false;

        // Only update data for quests in game client mode
        if (QuestManager.Instance.IsQuestRemote(m_quest) && QuestManager.Instance.NetworkMode == QuestManagerMode.GameClient)
        {
            // Check if state has changed
            if (m_state != state)
            {
                // A change away from Unknown, as on the first sync, does not count as a status
                // change.
                statusHasChanged = !(m_state == QuestState.Unknown);
                m_state = state;
            }

            // The remote value is taken even when lower than the local one.
            m_progress = progress;
        }

        return statusHasChanged;
    }

    public void StoreUserData(StringBuilder dataBuilder)
    {
        // Clearing first means an unchanged quest leaves the builder empty.
        dataBuilder.Length = 0;

        if (!m_unsaved)
        {
            return;
        }

        // e.g. "{QUESTID,STATE},{[ID,VALUE],...,[ID,VALUE]}"
        dataBuilder.AppendFormat("{{{0},{1}}},{{", m_questID, m_state);
        if (m_elements.Count > 0)
        {
            foreach (InternalElement element in m_elements.Values)
            {
                // Enums are written by name. Example: quest Q1, Active, with elements 3 (10,
                // Complete) and 4 (0, Active) gives "{Q1,Active},{[3,10,Complete],[4,0,Active]}";
                // with no elements it is "{Q1,Active},{}".
                dataBuilder.AppendFormat("[{0},{1},{2}],", element.ID, element.Progress, element.State);
            }

            // Drops the comma after the last element entry.
            dataBuilder.Remove(dataBuilder.Length - 1, 1);
        }

        dataBuilder.Append("}");
        m_unsaved = false;
    }

    public void RestoreUserData(string archiveString)
    {
        // Strips the outer braces and splits: the example above gives "Q1,Active",
        // "[3,10,Complete" and "4,0,Active]"; with no elements the empty tail is removed and only
        // the header remains.
        string[] questData = archiveString.Substring(1, archiveString.Length - 2).Split(questDataSeparator, StringSplitOptions.RemoveEmptyEntries);
        // Set before the identifier check, so even an archive for another quest marks progress as
        // not reported.
        m_reportedState = ProgressReportedState.NotReported;

        string[] questInfo = questData[0].Split(new[] { ',' });
        // An archive for another quest leaves state and elements untouched.
        if (m_questID != questInfo[0])
        {
            return;
        }

        try
        {
            m_state = (QuestState)Enum.Parse(typeof(QuestState), questInfo[1]);
        }
        catch (ArgumentException)
        {
            // An unparsable state name logs and keeps the existing state and elements.
            Debug.LogError(string.Format("[QUEST MANAGER] Corrupt archiveString=\"{0}\".", archiveString));
            return;            
        }

        m_elements = new Dictionary<int, InternalElement>();
        int beginIndex = 0;
        int endOffset = 0;
        for (int i = 1; i < questData.Length; ++i)
        {
            // First element has 1 less opening character
            beginIndex = (i == 1) ? 1 : 0;

            // last element has 1 less closing character
            endOffset = questData[i].Length - ((i == questData.Length - 1) ? 1 : 0) - beginIndex;
            
            // The first entry still carries "[" and the last "]"; a lone entry loses both, so
            // "[3,10,Complete]" becomes "3,10,Complete".
            string[] elementData = questData[i].Substring(beginIndex, endOffset).Split(new[] { ',' });
            InternalElement element = new InternalElement
            {
                ID = int.Parse(elementData[0]),
                Progress = int.Parse(elementData[1]),
                State = (ElementState) Enum.Parse(typeof(ElementState), elementData[2])
            };

            // Add throws on a repeated element ID, unlike the indexer used by the setters.
            m_elements.Add(element.ID, element);
        }

        // Recomputes progress as CheckRequirementsAndUpdate does but may also lower it; it reads
        // m_quest, so the definition must be loaded, and m_unsaved is left as it was.
        m_progress = 0;
        int n = m_quest.CompletionRequirements.Length;

        // Only re-calculate progress if it can change state
        if(n > 0)
        {
            InternalElement elem = null;
            
            if(m_quest.CompletionEvaluateMode == Quest.EvaluateMode.AllElements)
            {
                for (int i = 0; i < n; ++i)
                {
                    if (m_elements.TryGetValue(m_quest.CompletionRequirements[i].ElementID, out elem))
                    {
                        m_progress += (m_quest.CompletionRequirements[i].GetPercentageProgress(this) / (double)n);
                    }
                }
            }
            else
            {
                for (int i = 0; i < n; ++i)
                {
                    if (m_elements.TryGetValue(m_quest.CompletionRequirements[i].ElementID, out elem) && elem.State == ElementState.Complete)
                    {
                        m_progress = Mathf.Max((float)m_progress, (float)m_quest.CompletionRequirements[i].GetPercentageProgress(this));
                    }
                }
            }
        }
    }

    // synchronise achievement from server
    public void SyncWithSocialPlatform(IAchievement ach, Quest sourceQuest)
    {
        // Records the platform's own percentage as reported, so later reports send only progress
        // above it.
        m_reportedState = ProgressReportedState.Reported;
        m_reportedProgress = ach.percentCompleted;
      
        // When an achievement is completed by any platform mark the state as completed
        if( ach.completed )
        {
            // Only update if not completed already
            if(m_state != QuestState.Complete)
            {
                // Platform completion overrides any local state, including Failed.
                m_state = QuestState.Complete;
                m_unsaved = true;
            }
        }
        else
        {
            // On PS4, if achievements are not complete we should reset them
            if(UnityEngine.Application.platform == RuntimePlatform.PS4)
            {
                // A locally Complete quest the platform calls incomplete is wiped: elements, state
                // and both progress values.
                if(m_state == QuestState.Complete)
                {
                    ClearProgress();
                }
            }
            else
            {
                // Local progress ahead of the platform is re-sent at once, still subject to
                // ValidAchievement and an authenticated user.
                if(m_progress > m_reportedProgress)
                {
                    m_reportedState = ProgressReportedState.NotReported;
                    ReportToSocialPlatform();
                }
            }
        }
    }
    
    // Report progress to any social platform
    public void ReportToSocialPlatform()
    {
        if(m_quest == null)
        {
            return;
        }

        // Report progress to platform if
        //  reported flag not set
        //  authenticated (so local user can record achievements)
        //  and Social active present
        //  and only if the reporting is successful so the player may try again
        if( m_reportedState == ProgressReportedState.NotReported && 
            Social.localUser.authenticated && 
            null != Social.Active && 
            m_reportingInProgress == false && 
            ValidAchievement)
        {
            // Captured so the value recorded on success is the one sent, even if m_progress
            // changes before the callback.
            double prog = m_progress;

            // Only report if progress is new
            if(m_reportedProgress < prog)
            {
                // Marks the report as in flight; a change during that time sets NotReported, which
                // the callback then preserves.
                m_reportedState = ProgressReportedState.Unknown;
                m_reportingInProgress = true;

                // Report progress asynchronously, the callback function indicates pass or fail
                Social.Active.ReportProgress(m_quest.SocialIdentifier, m_progress, 
                                             ( result )=>{
                                                if (result)
                                                {
                                                    m_reportedProgress = prog;
                                                }
                                                ReportingToSocialPlatformCompleted(result);
                                             });
            }
            else
            {
                // The platform already holds this progress or more, so no call is made.
                m_reportedState = ProgressReportedState.Reported;
            }
        }
    }
    
    void ReportingToSocialPlatformCompleted(bool result)
    {
        // Only the in-flight state is settled; if progress changed meanwhile, NotReported stays so
        // the newer value is sent next time.
        if (m_reportedState == ProgressReportedState.Unknown)
        {
            m_reportedState = result ? ProgressReportedState.Reported : ProgressReportedState.NotReported;
        }

        // Allow new progress to be reported
        m_reportingInProgress = false;
    }
}
