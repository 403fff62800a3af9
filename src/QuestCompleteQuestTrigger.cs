/*
 * Trigger that fires from the recorded state of another quest.
 */
using System;using UnityEngine;
/// <summary>
/// The data source must implement IQuestProgressDataSource. m_triggeredByAnyQuestState takes
/// precedence over m_triggeredByFailedQuest; with neither flag set, only a Complete state fires.
/// </summary>
[Serializable]public class QuestCompleteQuestTrigger:QuestTrigger{public Quest QuestToComplete{get{return m_questToComplete;}set{m_questToComplete=value;}}[SerializeField]private Quest m_questToComplete;[SerializeField]private bool m_triggeredByFailedQuest;[SerializeField]private bool m_triggeredByAnyQuestState;public override bool GetCompleted(IQuestDataSource dataSource,IConstUserQuest questData){IQuestProgressDataSource source=dataSource as IQuestProgressDataSource;bool complete=source.GetQuestState(m_questToComplete)==QuestState.Complete;bool failed=source.GetQuestState(m_questToComplete)==QuestState.Failed;if(m_triggeredByAnyQuestState){return complete||failed;}if(m_triggeredByFailedQuest){return failed;}return complete;}}
