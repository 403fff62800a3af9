/*
 * Base for quest triggers, each deciding completion from a data source and quest data.
 */
using System;


[Serializable]
public abstract class QuestTrigger : QuestElement
{
    public abstract bool GetCompleted(IQuestDataSource dataSource, IConstUserQuest questData);
}
