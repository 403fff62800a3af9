/*
 * Instantiates the demo prefab, runs ten frames and takes the console it spawned. Each test then
 * executes command strings. Where the game has to react, it runs ten more frames before checking
 * the funds source, the quest states and the captured log lines.
 */
using UnityEngine;
using Xunit;

// The quest demo of example/Assets, run through the player loop with typed console commands.
public class QuestDemoTests : PlayerTest
{
    public QuestDemoTests()
    {
        // The funds source is a static of the game, so it outlives Player.Reset: start each test from an empty purse.
        DemoQuestFundsDataSource.Instance.SpendFunds(DemoQuestFundsDataSource.Instance.Funds);
    }

    private static QuestState State(string questName)
    {
        // List.Find gives null when no loaded quest has that name.
        Quest quest = QuestManager.Instance.LoadedQuests.Find(q => q.name == questName);
        return QuestManager.Instance.GetQuestState(quest);
    }

    private static ConsoleScript LoadDemo()
    {
        UnityEngine.Object.Instantiate(Resources.Load("Demo/QuestDemo"));
        // These frames let the spawned objects run before FindObjectOfType looks for the console.
        Frames(10);
        return UnityEngine.Object.FindObjectOfType<ConsoleScript>();
    }

    [Fact]
    public void TypedCommandsMoveFundsAndQuestsFollowTheirTriggers()
    {
        ConsoleScript console = LoadDemo();
        Assert.Equal(QuestState.Active, State("EarnFunds"));
        Assert.Equal(QuestState.Inactive, State("FollowUp"));

        console.Execute("GiveFunds 60");
        Frames(10);
        Assert.Equal(60, DemoQuestFundsDataSource.Instance.Funds);
        Assert.Equal(QuestState.Active, State("EarnFunds"));
        Assert.Equal(QuestState.Inactive, State("HoldFunds"));

        // The two commands give 60 + 50 = 110, yet 160 is expected. Completing EarnFunds is
        // expected to add 50 more, complete HoldFunds and activate FollowUp.
        console.Execute("GiveFunds 50");
        Frames(10);
        Assert.Equal(QuestState.Complete, State("EarnFunds"));
        Assert.Contains("Quest EarnFunds completed", Log);
        Assert.Equal(160, DemoQuestFundsDataSource.Instance.Funds);
        Assert.Equal(QuestState.Complete, State("HoldFunds"));
        Assert.Equal(QuestState.Active, State("FollowUp"));

        // 160 − 20 leaves 140, and EarnFunds stays Complete after the funds drop.
        console.Execute("SpendFunds 20");
        Frames(10);
        Assert.Equal(140, DemoQuestFundsDataSource.Instance.Funds);
        Assert.Equal(QuestState.Complete, State("EarnFunds"));
    }

    [Fact]
    public void ConsoleReportsUnknownCommandsAndBadArgumentsAndGoesOn()
    {
        ConsoleScript console = LoadDemo();

        // No frames are run here. Each failing command only logs its error and the console goes
        // on, so the last, valid command alone sets the purse to 5.
        console.Execute("Dance");
        console.Execute("GiveFunds abc");
        console.Execute("GiveFunds 1 2");
        console.Execute("GiveFunds 5");

        Assert.Contains("Unknown command 'Dance'", Log);
        Assert.Contains("GiveFunds: 'abc' is not a valid Int32", Log);
        Assert.Contains("GiveFunds takes 1 argument(s)", Log);
        Assert.Equal(5, DemoQuestFundsDataSource.Instance.Funds);
    }
}
