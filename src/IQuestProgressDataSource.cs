/// <summary>
/// Allows custom quest progress data source creation, simply wire this up and implement all members of the
/// interface. Wire it into a quest scene config object. Flag did changed on events you see fit, but try not to
/// spam and use timed caches
/// </summary>
public interface IQuestProgressDataSource : IQuestDataSource
{
	// Quest state gathering
	QuestState GetQuestState(Quest quest);
	QuestState GetQuestStoredState(Quest quest);
	/// <summary>
	/// Works on the read-only IConstUserQuest view, which exposes only getters and progress
	/// queries.
	/// </summary>
	bool DidChangeState(IConstUserQuest quest);
}
