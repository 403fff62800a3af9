/*
 * Trigger that holds while a given quest is, or with NotFocused is not, the focused quest.
 */
using System;using UnityEngine;
/// <summary>
/// Comparing with != acts as XOR, and the result is recomputed on each call rather than stored.
/// </summary>
public class QuestFocusedTrigger:QuestTrigger{public Quest TargetQuest{get{return this.m_targetQuest;}}[SerializeField]private Quest m_targetQuest;public bool NotFocused{get{return this.m_notFocused;}}[SerializeField]private bool m_notFocused;public override bool GetCompleted(IQuestDataSource dataSource,IConstUserQuest questData){bool questFocused=(MonoSingleton<QuestManager>.Instance.FocusedQuest==m_targetQuest);return (questFocused!=m_notFocused);}}
