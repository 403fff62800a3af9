/*
 * Coin-count objective whose target grows with completed objective sets and difficulty, and whose
 * percentage is clamped to the 0–100 range.
 */
using System;using UnityEngine;
/// <summary>
/// TotalRequired is floor((base + CompletedObjectivesSets × tierScale) × levelScale ×
/// DifficultyLevel). For example, with base 5, 2 completed sets, both scales 10 and difficulty 1,
/// it is floor((5+20)×10×1) = 250. Completion compares stored progress against that value.
/// Percentage returns 100 outright for a completed quest; otherwise 100 of 250 gives 40.
/// </summary>
public class ObjectiveElementDemo:ObjectiveCompletionRequirement{public override string ObjectiveDescription{get{return m_objectiveDescription;}}[SerializeField]private int m_baseRequiredCoinsValue;[SerializeField]private float m_levelScaleFactor=10;[SerializeField]private float m_tierScaleFactor=10;public override int TotalRequired{get{return Mathf.FloorToInt((this.m_baseRequiredCoinsValue+(this.CompletedObjectivesSets*this.m_tierScaleFactor))*this.m_levelScaleFactor*DifficultyLevel);}}public override bool UpdateQuestProgress(IQuestDataSource dataSource,UserQuest questData){int numCoinsCollected=0;questData.AddElementProgress(ElementID,numCoinsCollected);return numCoinsCollected!=0;}public override bool GetCompleted(IQuestDataSource dataSource,IConstUserQuest questData){return((questData.GetElementProgress(ElementID))>=TotalRequired);}public override double GetPercentageProgress(UserQuest questData){return(questData.State==QuestState.Complete)?100:Mathf.Clamp((float)questData.GetElementProgress(ElementID)/(float)TotalRequired*100,0,100);}}
