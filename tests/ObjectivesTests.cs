/*
 * Tests for ObjectivesSet, the Prefs/Objectives asset that hands out a set of objectives, each
 * wrapping a quest instance scaled by difficulty level and by completed-set count. Tests create an
 * instance and archive it through StoreToJSON into PlayerPrefs. They then restore it after
 * Player.Reset and check set completion against a QuestManager. PreparedReward records whether its
 * InitialiseRewards has run.
 */
using System.Text;
using UnityEngine;
using Xunit;

public class ObjectivesTests : PlayerTest
{
    // A game's reward, set up when its quest is enabled.
    private class PreparedReward : QuestReward
    {
        /// <summary>
        /// Set only by InitialiseRewards; the test reads it to see that creating an instance
        /// initialised its quest's rewards.
        /// </summary>
        public bool Ready { get; private set; }

        public override void InitialiseRewards()
        {
            Ready = true;
        }

        public override void GrantRewards(IConstUserQuest userData)
        {
        }
    }

    private static ObjectivesSet LoadSet()
    {
        return (ObjectivesSet)Resources.Load("Prefs/Objectives");
    }

    /// <summary>
    /// Reads the total of the objective's first completion requirement, which is the value the
    /// scaling formula in the test is checked against.
    /// </summary>
    private static int TotalRequired(Objective.Instance objective)
    {
        return objective.GetObjectiveCompletionRequirements()[0].TotalRequired;
    }

    [Fact]
    public void ObjectivesInstanceScalesItsQuestsAndSurvivesASave()
    {
        ObjectivesSet set = LoadSet();
        // The arguments are the difficulty level (2) and the completed sets (3), as the restored
        // DifficultyLevel and CompletedObjectivesSets assertions show.
        ObjectivesSet.Instance instance = set.GetInstance(2, 3);
        instance.m_objectives[1].MarkedAsSkipped = true;

        Assert.Equal(2, instance.m_objectives.Count);
        // (base 5 + 3 sets * tier 1) * level scale 2 * difficulty 2
        Assert.Equal(32, TotalRequired(instance.m_objectives[0]));
        // Each objective's GUID is also its quest instance's UniqueID, and the two objectives get
        // different GUIDs.
        Assert.Equal(instance.m_objectives[0].m_GUID, instance.m_objectives[0].m_questInstance.UniqueID);
        Assert.NotEqual(instance.m_objectives[0].m_GUID, instance.m_objectives[1].m_GUID);
        Assert.True(((PreparedReward)instance.m_objectives[0].m_questInstance.Rewards[0]).Ready);

        StringBuilder archive = new StringBuilder();
        set.StoreToJSON(instance, archive);
        PlayerPrefs.SetString(set.UniqueID, archive.ToString());
        PlayerPrefs.Save();
        // Player.Reset models a new run, so the restore below can only use what PlayerPrefs.Save
        // wrote.
        Player.Reset();

        set = LoadSet();
        ObjectivesSet.Instance restored = set.RestoreFromJSON(set.UniqueID, PlayerPrefs.GetString(set.UniqueID, ""));
        Assert.Equal("daily-set", restored.UniqueID);
        Assert.Equal(2, restored.m_objectives.Count);
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(instance.m_objectives[i].m_GUID, restored.m_objectives[i].m_GUID);
            Assert.Equal(instance.m_objectives[i].m_GUID, restored.m_objectives[i].m_questInstance.UniqueID);
            Assert.Equal(2, restored.m_objectives[i].DifficultyLevel);
            Assert.Equal(3, restored.m_objectives[i].CompletedObjectivesSets);
            Assert.Equal(i == 1, restored.m_objectives[i].MarkedAsSkipped);
        }
        // The restored objective is rescaled from the saved level and count, giving the same 32.
        Assert.Equal(32, TotalRequired(restored.m_objectives[0]));
    }

    [Fact]
    public void OnlySkippedOrCompletedObjectivesCompleteASetAndAStaleSaveIsDropped()
    {
        QuestManager quests = new GameObject("Quests").AddComponent<QuestManager>();
        ObjectivesSet.Instance instance = LoadSet().GetInstance(1, 0);
        instance.m_objectives.ForEach(o => quests.AddQuest(o.m_questInstance));
        // The frames let the QuestManager take up the added quests before completion is checked.
        Frames(3);
        instance.m_objectives[0].MarkedAsSkipped = true;
        // With one of the two objectives skipped and the other's quest not complete, the set is
        // not complete.
        Assert.False(instance.IsCompleted(quests));
        instance.m_objectives[1].MarkedAsSkipped = true;
        Assert.True(instance.IsCompleted(quests));

        // A save of a set that had one objective restores nothing and leaves the other prefs alone.
        PlayerPrefs.SetInt("coins", 5);
        // The set has two objectives, so a one-element save does not match it and restores an
        // empty list.
        Assert.Empty(LoadSet().RestoreFromJSON("daily-set", "[{skipped:False, level:1, count:0, GUID:\"old\"}]").m_objectives);
        Assert.Equal(5, PlayerPrefs.GetInt("coins", 0));
    }

    [Fact]
    public void AnObjectiveCompletesAsItsQuestDoes()
    {
        Object.Instantiate(Resources.Load("Quests/Scene"));
        QuestManager quests = QuestManager.Instance;
        ObjectivesSet.Instance instance = LoadSet().GetInstance(1, 0);
        instance.m_objectives.ForEach(o => quests.AddQuest(o.m_questInstance));
        // Ten frames let the scene's manager evaluate the added quests.
        Frames(10);

        // CoinQuest completes on any one requirement, and only its always-met one can be met.
        Assert.True(instance.IsCompleted(quests));
    }
}
