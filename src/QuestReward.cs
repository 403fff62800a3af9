/*
 * Base for quest rewards: subclasses grant them from user quest data, and by default a reward is
 * due only once the quest is Complete.
 */
using System;


[Serializable]
public abstract class QuestReward : QuestElement
{
    public abstract void GrantRewards(IConstUserQuest userData);

    public virtual bool ShouldAwardReward(UserQuest usrQuest)
    {
        if (usrQuest.State == QuestState.Complete)
        {
            return true;
        }

        return false;
    }

    public virtual void InitialiseRewards(){}
}
