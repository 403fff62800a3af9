using UnityEngine;
using Xunit;

// The element rules quests rest on, run by the QuestManager over the quests of Resources/Quests/Rules.
public class QuestRuleTests : PlayerTest
{
    private readonly QuestManager m_manager;

    public QuestRuleTests()
    {
        DemoQuestFundsDataSource.Instance.SpendFunds(DemoQuestFundsDataSource.Instance.Funds);
        Object.Instantiate(Resources.Load("Quests/Rules"));
        Frames(10);
        m_manager = QuestManager.Instance;
    }

    private Quest Quest(string name)
    {
        return m_manager.LoadedQuests.Find(q => q.name == name);
    }

    private QuestState State(string name)
    {
        return m_manager.GetQuestState(Quest(name));
    }

    private static void GiveFunds(int amount)
    {
        DemoQuestFundsDataSource.Instance.GiveFunds(amount);
        Frames(10);
    }

    [Fact]
    public void CompletingAQuestStartsAndCompletesTheQuestsWaitingOnIt()
    {
        Assert.Equal(QuestState.Inactive, State("AfterLead"));
        Assert.Equal(QuestState.Active, State("NeedsLead"));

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
        m_manager.DebugCompleQuest(Quest("Lead"), true);
        Frames(10);

        Assert.Equal(QuestState.Failed, State("Lead"));
        Assert.Equal(QuestState.Active, State("NeedsLead"));
    }

    [Fact]
    public void ADuplicatedQuestProgressesOnItsOwn()
    {
        Quest copy = Quest("Lead").Duplicate("c3d2f1e0-0000-4000-8000-000000000099");
        m_manager.AddQuest(copy);
        Frames(10);
        Assert.Equal(QuestState.Active, m_manager.GetQuestState(copy));

        m_manager.DebugCompleQuest(Quest("Lead"), true);
        GiveFunds(100);

        Assert.Equal(QuestState.Failed, State("Lead"));
        Assert.Equal(QuestState.Complete, m_manager.GetQuestState(copy));
    }
}
