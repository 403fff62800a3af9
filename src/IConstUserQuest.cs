/// <summary>
/// Getter-only quest view: ID, state, progress, plus element and quest progress lookups.
/// </summary>
public interface IConstUserQuest
{
    string QuestID { get; }
    QuestState State { get; }
    double Progress { get; }

    int GetElementProgress(int elementID);
    int GetQuestProgress(Quest sourceQuest);
}
