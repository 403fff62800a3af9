using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Quest progress sent by a QuestManager in GameHost mode and read by one in GameClient mode. Both ends run in this
// process one after the other: quest ids go on the wire as string hashes, which agree within one process.
public class QuestNetworkTests : PlayerTest
{
    private readonly List<string> m_changes = new List<string>();

    public QuestNetworkTests()
    {
        DemoQuestFundsDataSource.Instance.SpendFunds(DemoQuestFundsDataSource.Instance.Funds);
    }

    private static Quest Quest(string name)
    {
        return QuestManager.Instance.LoadedQuests.Find(q => q.name == name);
    }

    private static QuestManager LoadScene(QuestManagerMode mode, string networkQuests = "Quests/Shared")
    {
        Object.Instantiate(Resources.Load("Quests/Scene"));
        QuestManager manager = QuestManager.Instance;
        manager.SetNetworkMode(mode, QuestList.CreateFromResources(networkQuests));
        // Connected through the scene's network view: the host owns it.
        manager.gameObject.AddComponent<NetworkView>().isMine = mode == QuestManagerMode.GameHost;
        manager.OnConnectedAction();
        return manager;
    }

    // A host whose Gather quest has 40 funds of progress and the focus.
    private static QuestManager HostWithGatherFocused()
    {
        QuestManager host = LoadScene(QuestManagerMode.GameHost);
        host.NewPlayerJoined();
        Frames(10);
        DemoQuestFundsDataSource.Instance.GiveFunds(40);
        Frames(10);
        host.RequestQuestFocus(Quest("Gather"));
        return host;
    }

    private static BitStream Write(QuestManager host)
    {
        BitStream stream = new BitStream();
        host.OnSerializeNetworkView(stream, new NetworkMessageInfo());
        return stream;
    }

    private static void Read(QuestManager client, BitStream written)
    {
        client.OnSerializeNetworkView(new BitStream(written), new NetworkMessageInfo());
    }

    // The network hands an RPC sent to the server to the host's quest manager.
    private static void Deliver(QuestManager host, string rpc, params object[] args)
    {
        typeof(QuestManager).GetMethod(rpc, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, args);
    }

    private void OnChange(Quest quest, QuestState state)
    {
        m_changes.Add(quest.name + " " + state);
    }

    [Fact]
    public void ClientFollowsTheHostsQuests()
    {
        QuestManager host = HostWithGatherFocused();
        BitStream first = Write(host);
        // With no players to echo the sync id, the next write ends the round, so a change starts the next one.
        Write(host);
        DemoQuestFundsDataSource.Instance.GiveFunds(60);
        host.Poll();
        Assert.Equal(QuestState.Complete, host.GetQuestState(Quest("Gather")));
        BitStream second = Write(host);

        Player.Reset();
        QuestManager client = LoadScene(QuestManagerMode.GameClient);
        QuestManager.DidChangeQuestStateEvent += OnChange;
        try
        {
            Read(client, first);
            Quest gather = Quest("Gather");
            Assert.True(client.NetworkSynced);
            Assert.Equal(1, client.SyncID);
            Assert.Equal(QuestState.Active, client.GetQuestState(gather));
            Assert.Equal(40, client.GetUserQuest(gather).GetElementProgress(2));
            Assert.Equal(40, client.GetUserQuest(gather).Progress);
            Assert.Equal(QuestState.Complete, client.GetQuestState(Quest("Greet")));
            Assert.Same(gather, client.FocusedQuest);
            Assert.Empty(m_changes);

            Frames(10);
            Assert.Equal(QuestState.Active, client.GetQuestState(Quest("Celebrate")));

            Read(client, second);
            Assert.Equal(2, client.SyncID);
            Assert.Equal(QuestState.Complete, client.GetQuestState(gather));
            Assert.Equal(new[] { "Gather Complete" }, m_changes);
        }
        finally
        {
            QuestManager.DidChangeQuestStateEvent -= OnChange;
        }
    }

    [Fact]
    public void ClientLeavesRemoteQuestsToTheHostAndStopsAtAQuestItDoesNotKnow()
    {
        QuestManager host = HostWithGatherFocused();
        BitStream written = Write(host);

        Player.Reset();
        // This client shares only Gather with the host, so its read stops at Greet.
        QuestManager client = LoadScene(QuestManagerMode.GameClient, "Quests/Shared/Gather");
        Read(client, written);
        Quest gather = Quest("Gather");
        Assert.Equal(QuestState.Active, client.GetQuestState(gather));
        Assert.False(client.NetworkSynced);
        Assert.Null(client.FocusedQuest);

        DemoQuestFundsDataSource.Instance.GiveFunds(100);
        client.SetQuestState(gather, QuestState.Complete);
        Frames(10);
        Assert.Equal(QuestState.Active, client.GetQuestState(gather));
        Assert.Equal(40, client.GetUserQuest(gather).GetElementProgress(2));
    }

    [Fact]
    public void ClientAsksToBeSyncedAndEchoesEachSyncId()
    {
        NetworkPlayer player = new NetworkPlayer(7);
        QuestManager host = LoadScene(QuestManagerMode.GameHost);
        Frames(10);
        Deliver(host, "RequestHostStartSync", player);
        Assert.Contains("NetworkView.SetScope(7, True)", Recorder.Calls);
        BitStream packet = Write(host);
        host.NewPlayerJoined();
        Write(host);
        Write(host);
        // The round stays open until the player echoes its sync id; then the next one starts.
        Assert.Equal(1, host.SyncID);
        Deliver(host, "UpdateNetworkSyncID", player, 1);
        Write(host);
        Write(host);
        Assert.Equal(2, host.SyncID);

        Player.Reset();
        Network.player = player;
        QuestManager client = LoadScene(QuestManagerMode.GameClient);
        Read(client, packet);
        Assert.Equal(new[] { "NetworkView.RPC(RequestHostStartSync, Server, 7)", "NetworkView.RPC(UpdateNetworkSyncID, Server, 7, 1)" }, Recorder.Calls);
    }
}
