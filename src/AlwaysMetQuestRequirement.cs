/// <summary>
/// Quest requirement that records progress 1 on every update and counts as complete whenever its
/// stored progress for ElementID is above zero.
/// </summary>
public class AlwaysMetQuestRequirement:QuestCompletionRequirement{public override bool UpdateQuestProgress(IQuestDataSource dataSource,UserQuest questData){questData.SetElementProgress(ElementID,1);return true;}public override bool GetCompleted(IQuestDataSource dataSource,IConstUserQuest questData){int progress=questData.GetElementProgress(ElementID);return progress>0;}}
