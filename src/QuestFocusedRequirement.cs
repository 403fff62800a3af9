/*
 * Requirement that tracks whether a given quest is focused, or not focused, in QuestManager.
 */
using System;using UnityEngine;
/// <summary>
/// XOR with m_notFocused inverts the test. For example, with m_notFocused true and another quest
/// focused, false ^ true is true, so progress becomes 1. Progress is rewritten only when it
/// disagrees with the current focus, and the true return reports that change. Losing focus resets
/// progress to 0, so completion is not latched.
/// </summary>
public class QuestFocusedRequirement:QuestCompletionRequirement{public Quest TargetQuest{get{return this.m_targetQuest;}}[SerializeField]private Quest m_targetQuest;public bool NotFocused{get{return this.m_notFocused;}}[SerializeField]private bool m_notFocused;public override bool UpdateQuestProgress(IQuestDataSource dataSource,UserQuest questData){bool targetComplete=questData.GetElementProgress(ElementID)>0;bool questFocused=(MonoSingleton<QuestManager>.Instance.FocusedQuest==m_targetQuest)^m_notFocused;if(questFocused!=targetComplete){if(questFocused){questData.SetElementProgress(ElementID,1);}else{questData.SetElementProgress(ElementID,0);}return true;}return false;}public override bool GetCompleted(IQuestDataSource dataSource,IConstUserQuest questData){int pos=questData.GetElementProgress(ElementID);return pos>0;}}
