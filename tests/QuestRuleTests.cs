/*
 * Tests of the quest element rules run by the QuestManager: prerequisite quests, focus, failure,
 * duplicates, disablers, removal, cleared progress and per-frame counters. Each test starts from
 * zero funds with the Quests/Rules prefab loaded, and runs frames after each change so the manager
 * can update. Funds come from DemoQuestFundsDataSource. KillsSource and KillsRequirement show how
 * a game feeds its own per-frame counter to a requirement.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The element rules quests rest on, run by the QuestManager over the quests of Resources/Quests/Rules and its loose quests.
public class QuestRuleTests : PlayerTest
{
    // A game's kill counter, updated every frame, and a per-frame counter of its kills.
    private class KillsSource : IQuestDataSource
    {
        public int Kills;

        /// <summary>
        /// Always reports an update, so the manager reads this source on every frame.
        /// </summary>
        public bool HasUpdated { get { return true; } }

        /// <summary>
        /// Zeroing here means a count that is set once is seen only until the per-frame data is
        /// next cleared.
        /// </summary>
        public void ClearPerFrameData()
        {
            Kills = 0;
        }
    }

    private class KillsRequirement : BaseCounterRequirement
    {
        public override bool UpdateQuestProgress(IQuestDataSource dataSource, UserQuest questData)
        {
            // Loads this frame's kills into m_updateCache before the base counter update runs on
            // it.
            m_updateCache = ((KillsSource)dataSource).Kills;
            return base.UpdateQuestProgress(dataSource, questData);
        }

        public override void DebugChangeCounter(UserQuest questData, int quantity)
        {
        }
    }

    private readonly QuestManager m_manager;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with funds spent to zero and
    /// a freshly loaded Rules prefab.
    /// </summary>
    public QuestRuleTests()
    {
        DemoQuestFundsDataSource.Instance.SpendFunds(DemoQuestFundsDataSource.Instance.Funds);
        Object.Instantiate(Resources.Load("Quests/Rules"));
        // Ten frames let the manager load the quests and settle their states before any test reads
        // them.
        Frames(10);
        m_manager = QuestManager.Instance;
    }

    private Quest Quest(string name)
    {
        // Looks up a quest by its asset name among the loaded quests, giving null when none
        // matches.
        return m_manager.LoadedQuests.Find(q => q.name == name);
    }

    private QuestState State(string name)
    {
        return m_manager.GetQuestState(Quest(name));
    }

    private static void GiveFunds(int amount)
    {
        DemoQuestFundsDataSource.Instance.GiveFunds(amount);
        // The frames let the manager see the new funds before the caller checks any state.
        Frames(10);
    }

    [Fact]
    public void CompletingAQuestStartsAndCompletesTheQuestsWaitingOnIt()
    {
        Assert.Equal(QuestState.Inactive, State("AfterLead"));
        Assert.Equal(QuestState.Active, State("NeedsLead"));

        // 100 funds complete Lead, which starts AfterLead and completes NeedsLead.
        GiveFunds(100);

        Assert.Equal(QuestState.Complete, State("Lead"));
        Assert.Equal(QuestState.Active, State("AfterLead"));
        Assert.Equal(QuestState.Complete, State("NeedsLead"));
    }

    [Fact]
    public void FocusStartsAQuestAndEachActivationStartsAfresh()
    {
        Quest errand = Quest("Errand");
        Assert.Equal(QuestState.Inactive, State("Errand"));

        m_manager.RequestQuestFocus(errand);
        Frames(10);
        GiveFunds(40);
        Assert.Equal(QuestState.Active, State("Errand"));
        // Errand's element 3 tracks the funds given since it started, which is 40 here.
        Assert.Equal(40, m_manager.GetUserQuest(errand).GetElementProgress(3));

        // Sent back to Inactive through its disabler, it is started again by the focus, with its progress reset.
        m_manager.SetQuestState(errand, QuestState.Inactive);
        Frames(10);
        Assert.Equal(QuestState.Active, State("Errand"));
        Assert.Equal(0, m_manager.GetUserQuest(errand).GetElementProgress(3));
    }

    [Fact]
    public void DebugFailingAQuestFailsIt()
    {
        // The second argument true makes the debug call fail the quest rather than complete it.
        m_manager.DebugCompleQuest(Quest("Lead"), true);
        Frames(10);

        Assert.Equal(QuestState.Failed, State("Lead"));
        // A failed Lead does not complete NeedsLead, which stays Active.
        Assert.Equal(QuestState.Active, State("NeedsLead"));
    }

    [Fact]
    public void ADuplicatedQuestProgressesOnItsOwn()
    {
        // The copy gets its own id, so its progress and state are kept apart from Lead's.
        Quest copy = Quest("Lead").Duplicate("c3d2f1e0-0000-4000-8000-000000000099");
        m_manager.AddQuest(copy);
        Frames(10);
        Assert.Equal(QuestState.Active, m_manager.GetQuestState(copy));

        m_manager.DebugCompleQuest(Quest("Lead"), true);
        GiveFunds(100);

        Assert.Equal(QuestState.Failed, State("Lead"));
        Assert.Equal(QuestState.Complete, m_manager.GetQuestState(copy));
    }

    [Fact]
    public void AnActiveQuestWhoseDisablersAreMetGoesBackToInactive()
    {
        Assert.Equal(QuestState.Active, State("WhileLead"));

        m_manager.DebugCompleQuest(Quest("Lead"), true);
        Frames(10);

        Assert.Equal(QuestState.Inactive, State("WhileLead"));
    }

    [Fact]
    public void LooseQuestsAreLoadedOnce()
    {
        Assert.NotNull(Quest("Kills"));
        Assert.DoesNotContain(Log, line => line.StartsWith("Quest ID"));
    }

    [Fact]
    public void AQuestIdIsNotEqualToOtherElements()
    {
        QuestTrigger trigger = Quest("Lead").Triggers[0];
        // The fresh QuestId is listed first, so IndexOf must not treat it as equal to the trigger,
        // which is found at index 1.
        List<QuestElement> elements = new List<QuestElement> { ScriptableObject.CreateInstance<QuestId>(), trigger };

        Assert.Equal(1, elements.IndexOf(trigger));
    }

    [Fact]
    public void ClearedProgressStartsEveryQuestAfresh()
    {
        GiveFunds(100);
        // After clearing, Lead is Active again and AfterLead Inactive, even though 100 funds were
        // given before.
        m_manager.ClearProgress();
        Frames(10);

        Assert.Equal(QuestState.Active, State("Lead"));
        Assert.Equal(QuestState.Inactive, State("AfterLead"));
        Assert.Equal(QuestState.Active, State("Kills"));
    }

    [Fact]
    public void ARemovedQuestIsNoLongerEvaluated()
    {
        Quest lead = Quest("Lead");
        Quest whileLead = Quest("WhileLead");
        m_manager.RemoveQuest(whileLead);
        Frames(10);
        // Resetting its parent leaves the removed child out.
        m_manager.ResetQuestProgress(lead);
        Assert.False(m_manager.UserQuests.ContainsKey(whileLead.UniqueID));

        m_manager.RemoveQuest(lead);
        Frames(10);

        Assert.False(m_manager.UserQuests.ContainsKey(lead.UniqueID));
    }

    [Fact]
    public void AFrameCounterKeepsItsProgressOverQuietFrames()
    {
        KillsSource kills = new KillsSource();
        // Ties the source to requirements of type KillsRequirement, so the manager hands it to
        // their updates.
        m_manager.RegisterDataSource(kills, typeof(KillsRequirement));
        for (int i = 0; i < 3; i++)
        {
            // Each of three rounds sets two kills and then runs three frames, and the per-frame
            // clear leaves the later frames of each round quiet.
            kills.Kills = 2;
            Frames(3);
        }

        // Element 2 reads 5 and the quest is complete; the quiet frames did not drop the progress
        // back.
        Assert.Equal(5, m_manager.GetUserQuest(Quest("Kills")).GetElementProgress(2));
        Assert.Equal(QuestState.Complete, State("Kills"));
    }
}
