/*
 * Tests that keep achievement quests in step with Social.Active, which here holds achievement
 * descriptions, stored progress and an offline switch. Each test spends its funds to zero, loads
 * the Quests/Scene prefab and calls SynchronizeToSocialPlatform, whose Synced flag shows whether
 * the sync ran. Progress is read back from the platform as percentCompleted for each achievement
 * id.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Achievement quests kept in step with the local social platform.
public class QuestSocialTests : PlayerTest
{
    public QuestSocialTests()
    {
        DemoQuestFundsDataSource.Instance.SpendFunds(DemoQuestFundsDataSource.Instance.Funds);
    }

    private static Quest Quest(string name)
    {
        return QuestManager.Instance.LoadedQuests.Find(q => q.name == name);
    }

    private static Dictionary<string, double> PlatformProgress()
    {
        Dictionary<string, double> progress = new Dictionary<string, double>();
        // The dictionary is filled only if LoadAchievements calls back before returning; otherwise
        // it comes back empty.
        Social.Active.LoadAchievements(achievements =>
        {
            foreach (UnityEngine.SocialPlatforms.IAchievement a in achievements)
            {
                progress[a.id] = a.percentCompleted;
            }
        });
        return progress;
    }

    private static QuestManager LoadScene()
    {
        Object.Instantiate(Resources.Load("Quests/Scene"));
        Frames(10);
        return QuestManager.Instance;
    }

    [Fact]
    public void QuestProgressIsReportedAsAchievementProgress()
    {
        Social.Active.AddAchievementDescription("ach.gather");
        Social.localUser.Authenticate(null);
        QuestManager manager = LoadScene();
        manager.SynchronizeToSocialPlatform();
        // Synced is set because the local user authenticated before the sync.
        Assert.True(manager.Synced);

        DemoQuestFundsDataSource.Instance.GiveFunds(40);
        Frames(10);
        // Giving 40 funds shows as 40 percent on ach.gather.
        Assert.Equal(40, PlatformProgress()["ach.gather"]);

        // A report that fails while the platform is offline is sent again on a later poll that reports.
        Social.Active.offline = true;
        DemoQuestFundsDataSource.Instance.GiveFunds(20);
        Frames(10);
        Social.Active.offline = false;
        // Resetting Greet makes the manager report again, and the 20 funds given while offline now
        // show, for a total of 60.
        manager.ResetQuestProgress(Quest("Greet"));
        Frames(10);
        Assert.Equal(60, PlatformProgress()["ach.gather"]);

        DemoQuestFundsDataSource.Instance.GiveFunds(40);
        Frames(10);
        Assert.Equal(QuestState.Complete, manager.GetQuestState(Quest("Gather")));
        // A further 40 funds complete Gather, and the platform shows 100.
        Assert.Equal(100, PlatformProgress()["ach.gather"]);
    }

    [Fact]
    public void SyncCompletesQuestsThePlatformHasAndReportsProgressItLacks()
    {
        Social.Active.AddAchievementDescription("ach.gather");
        Social.Active.AddAchievementDescription("ach.celebrate");
        Social.Active.ReportProgress("ach.gather", 10, result => { });
        Social.Active.ReportProgress("ach.celebrate", 100, result => { });
        QuestManager manager = LoadScene();
        DemoQuestFundsDataSource.Instance.GiveFunds(40);
        Frames(10);

        manager.SynchronizeToSocialPlatform();
        // Without an authenticated user the sync does not run, and the platform keeps its 10.
        Assert.False(manager.Synced);
        Assert.Equal(10, PlatformProgress()["ach.gather"]);

        Social.localUser.Authenticate(null);
        manager.SynchronizeToSocialPlatform();
        Assert.True(manager.Synced);
        // Once synced, the higher local 40 is reported, and Celebrate, already at 100 on the
        // platform, is completed locally.
        Assert.Equal(40, PlatformProgress()["ach.gather"]);
        Assert.Equal(QuestState.Complete, manager.GetQuestState(Quest("Celebrate")));
    }

    [Fact]
    public void AnAchievementWithoutASocialIdIsPolledOnceSynced()
    {
        Social.localUser.Authenticate(null);
        QuestManager manager = LoadScene();
        // Badge is added before the sync and has no social id.
        manager.AddQuest((Quest)Resources.Load("Quests/Badge"));
        manager.SynchronizeToSocialPlatform();
        DemoQuestFundsDataSource.Instance.GiveFunds(40);
        Frames(10);
        // The poll after syncing must not throw for the quest without a social id.
        Assert.DoesNotContain(Log, l => l.Contains("Exception"));
    }
}
