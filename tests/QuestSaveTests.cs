/*
 * Saves quest progress through StoreQuestUserData into a dictionary-backed storage and reads it
 * back with RestoreQuestsUserData after Player.Reset. The storage belongs to the test object, so
 * it outlives the reset that discards the world and its QuestManager. LoadScene hands that storage
 * to each new manager. The purse is emptied in the constructor and again after each reset because
 * the funds source is a game static.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Quest progress saved through the game's storage interface and restored in a fresh world.
public class QuestSaveTests : PlayerTest
{
    /// <summary>
    /// Missing keys read as the given default, writes overwrite, and deleting an absent key does
    /// nothing.
    /// </summary>
    private class DictionaryStorage : IKeyStorageInterface
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetString(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public void DeleteKey(string key)
        {
            Values.Remove(key);
        }
    }

    private readonly DictionaryStorage m_storage = new DictionaryStorage();

    public QuestSaveTests()
    {
        EmptyPurse();
    }

    private static void EmptyPurse()
    {
        DemoQuestFundsDataSource.Instance.SpendFunds(DemoQuestFundsDataSource.Instance.Funds);
    }

    private static Quest Quest(string name)
    {
        return QuestManager.Instance.LoadedQuests.Find(q => q.name == name);
    }

    // Saves a scene whose Gather quest has 40 funds of progress and the focus.
    private QuestManager SaveWithGatherFocused()
    {
        QuestManager manager = LoadScene();
        // The frames before and after giving funds let the scene start its quests and then count
        // the 40 as Gather progress before the save.
        Frames(10);
        DemoQuestFundsDataSource.Instance.GiveFunds(40);
        Frames(10);
        manager.RequestQuestFocus(Quest("Gather"));
        manager.StoreQuestUserData();
        return manager;
    }

    private QuestManager LoadScene()
    {
        Object.Instantiate(Resources.Load("Quests/Scene"));
        QuestManager manager = QuestManager.Instance;
        manager.StorageInterface = m_storage;
        return manager;
    }

    [Fact]
    public void SavedProgressComesBackInAFreshWorld()
    {
        QuestManager manager = SaveWithGatherFocused();

        Player.Reset();
        // With the purse empty again, any Gather progress seen below can only come from the save.
        EmptyPurse();
        manager = LoadScene();
        manager.RestoreQuestsUserData(true);

        Quest gather = Quest("Gather");
        Assert.Equal(QuestState.Active, manager.GetQuestState(gather));
        Assert.Equal(40, manager.GetUserQuest(gather).GetElementProgress(2));
        Assert.Equal(40, manager.GetUserQuest(gather).Progress);
        Assert.Equal(QuestState.Complete, manager.GetQuestState(Quest("Greet")));
        Assert.Equal(QuestState.Complete, manager.GetQuestStoredState(Quest("Greet")));
        Assert.Equal(QuestState.Active, manager.GetQuestState(Quest("Celebrate")));
        Assert.Same(gather, manager.FocusedQuest);

        Frames(10);
        // The 40 restored plus 60 new funds is enough to complete Gather, while Celebrate stays
        // Active.
        DemoQuestFundsDataSource.Instance.GiveFunds(60);
        Frames(10);
        Assert.Equal(QuestState.Complete, manager.GetQuestState(gather));
        Assert.Equal(QuestState.Active, manager.GetQuestState(Quest("Celebrate")));
    }

    [Fact]
    public void ClearedQuestsAndRemoteQuestsDoNotComeBackFromTheSave()
    {
        QuestManager manager = SaveWithGatherFocused();
        // Gather is removed after the save. The restore below is expected to give it Unknown state
        // and zero progress, so the removal reaches the stored data.
        manager.RemoveQuest(Quest("Gather"), true);

        Player.Reset();
        EmptyPurse();
        manager = LoadScene();
        // As a GameClient with Greet in its network list, the saved Complete state of Greet is not
        // restored and no focus comes back. The local Celebrate is still restored as Active.
        manager.SetNetworkMode(QuestManagerMode.GameClient, QuestList.CreateFromResources("Quests/Shared/Greet"));
        manager.RestoreQuestsUserData(false);

        Assert.Equal(QuestState.Unknown, manager.GetQuestState(Quest("Gather")));
        Assert.Equal(0, manager.GetUserQuest(Quest("Gather")).GetElementProgress(2));
        Assert.Equal(QuestState.Unknown, manager.GetQuestState(Quest("Greet")));
        Assert.Equal(QuestState.Active, manager.GetQuestState(Quest("Celebrate")));
        Assert.Null(manager.FocusedQuest);
    }
}
