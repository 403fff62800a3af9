/*
 * Keeps the loaded quests and each quest's progress, and drives quests through activation and
 * completion by polling registered data sources, storing progress through a key-value storage
 * interface and mirroring host-owned quests to clients over Unity's NetworkView RPC and
 * serialization. Quests enter through AddQuest, from resource folders, quest lists or bundles,
 * which indexes their triggers and requirements by runtime type; RegisterDataSource maps each
 * source to the element types it feeds. Poll evaluates sources that report HasUpdated, gathers
 * candidate quests into the possibly-triggered and possibly-completed sets, checks them, raises
 * state events and clears per-frame flags. On the host, OnSerializeNetworkView writes remote quest
 * state whenever something changed or a player joined, and keeps writing until every synced client
 * acknowledges the sync ID; clients read it, apply it and poll. Nested HSM states run social sync,
 * pausing, session reset and network mode selection.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.SocialPlatforms;


public class QuestManager : MonoSingleton<QuestManager>, IQuestProgressDataSource, IQuestDataSource
{
	/// <summary>
	/// Maps string.GetHashCode of each remote quest ID back to the ID, so the stream carries an int
	/// rather than a string. Both ends fill it from the same quest list in SetNetworkMode, and
	/// Dictionary.Add throws if two IDs hash alike.
	/// </summary>
	private Dictionary<int, string> m_identifiersIndex = new Dictionary<int, string>();
	/// <summary>
	/// IDs of quests whose state the host owns: on a client these skip local evaluation and
	/// storage, and on the host they are the quests WriteNetworkData sends.
	/// </summary>
	private List<string> m_remoteQuestList = new List<string>();
	/// <summary>
	/// Client-side progress for remote quests, created fresh by SetNetworkMode and AddRemoteQuest;
	/// in GameClient mode GetUserDataForQuest reads remote quests from here instead of
	/// m_currentProgressData.
	/// </summary>
	private Dictionary<string, UserQuest> m_remoteQuestProgress = new Dictionary<string, UserQuest>();
	/// <summary>
	/// Keys take the form QuestManager/group/questID, where group is one of the two constants
	/// below, so quest "abc" stores its live progress under QuestManager/CurrentProgress/abc.
	/// </summary>
	private const string c_storageKeyFormat = "QuestManager/{0}/{1}";
	private const string c_currentProgressKey = "CurrentProgress";
	private const string c_storedProgressKey = "PreviousProgress";
	/// <summary>
	/// Reused for every storage key, and each use sets Length to 0 before formatting, so a key
	/// string must be taken with ToString before the next use.
	/// </summary>
	private StringBuilder m_keyBuilder = new StringBuilder(70); // 36 + QuestManager/CurrentProgress --> 36 + 33 + \0
	/// <summary>
	/// Buffer handed to UserQuest.StoreUserData; its Length after that call decides whether an
	/// entry is written at all.
	/// </summary>
	private StringBuilder m_dataBuilder = new StringBuilder();

	[SerializeField]
	private float m_autoPollTime;
	[SerializeField]
	private bool m_autopollEnabledOnStart;

	[SerializeField]
	[Header("Initial load")]
	private string[] m_loadResourcePaths;
	[SerializeField]
	private QuestList[] m_loadQuestLists;
	[SerializeField]
	private Quest[] m_loadQuests;

	/// <summary>
	/// Load order and membership by object reference; AddQuest tests Contains here to reject
	/// repeats.
	/// </summary>
	private List<Quest> m_questList = new List<Quest>();
	private Dictionary<string, Quest> m_questIndex = new Dictionary<string, Quest>();
	/// <summary>
	/// Maps a quest ID to the IDs of quests that have a QuestStateQuestTrigger waiting for it to be
	/// Active; rebuilt by ResolveQuestChildren and used by ResetQuestProgress to reset dependents.
	/// </summary>
	private Dictionary<string, List<string>> m_questChildIndex = new Dictionary<string, List<string>>();
	/// <summary>
	/// Records the first list that supplied each quest ID; a later list with the same ID only logs
	/// a warning.
	/// </summary>
	private Dictionary<string, QuestList> m_questLists = new Dictionary<string, QuestList>();

	/// <summary>
	/// Every trigger and disabler of every loaded quest, grouped by concrete runtime type, so a
	/// data source only touches elements of the types it registered.
	/// </summary>
	private Dictionary<Type, List<QuestTrigger>> m_triggerTypeIndex = new Dictionary<Type, List<QuestTrigger>>();
	/// <summary>
	/// Completion and fail requirements share this index, so both progress through the same
	/// UpdateDataSourceRequirements pass.
	/// </summary>
	private Dictionary<Type, List<QuestCompletionRequirement>> m_completionTypeIndex = new Dictionary<Type, List<QuestCompletionRequirement>>();

	private List<IQuestDataSource> m_dataSources = new List<IQuestDataSource>();
	/// <summary>
	/// Trigger types, and on the next line requirement types, fed by each source; a source with no
	/// types of a kind has no entry in that map.
	/// </summary>
	private Dictionary<IQuestDataSource, List<Type>> m_dataSourceToTriggerMap = new Dictionary<IQuestDataSource, List<Type>>();
	private Dictionary<IQuestDataSource, List<Type>> m_dataSourceToRequirementMap = new Dictionary<IQuestDataSource, List<Type>>();

	/// <summary>
	/// Live progress per quest ID; previous progress holds the best snapshot StoreProgressData has
	/// kept and is stored under the PreviousProgress group.
	/// </summary>
	private Dictionary<string, UserQuest> m_currentProgressData = new Dictionary<string, UserQuest>();
	private Dictionary<string, UserQuest> m_previousProgressData = new Dictionary<string, UserQuest>();

	/// <summary>
	/// Social achievement ID to quest, filled only for quests with a non-empty SocialIdentifier.
	/// </summary>
	private Dictionary<string, Quest> m_achievementsIndex = new Dictionary<string, Quest>();

	private Quest m_focusedQuest;
	private UserQuest m_emptyUserQuest = new UserQuest();

	/// <summary>
	/// Scratch sets for one Poll, both cleared at its end; SetQuestState adds to them so the next
	/// Poll evaluates a forced state.
	/// </summary>
	private HashSet<UserQuest> m_possiblyTriggeredQuestSet = new HashSet<UserQuest>();
	private HashSet<UserQuest> m_possiblyCompletedQuestSet = new HashSet<UserQuest>();
	/// <summary>
	/// Progress entries whose state changed since the last ClearPerFrameData; DidChangeState
	/// answers from this set.
	/// </summary>
	private HashSet<UserQuest> m_changedQuestState = new HashSet<UserQuest>();

	public static event Action<Quest, QuestState> DidChangeQuestStateEvent;
	public static event Action<Quest> DidChangeFocusedQuestEvent;
	public static event Action<Quest> DidResetQuestProgress;

	/// <summary>
	/// The manager is registered as its own data source in ResetController, so quest-on-quest and
	/// focus elements re-evaluate whenever m_hasUpdated is set by focus changes, resets or state
	/// changes.
	/// </summary>
	bool IQuestDataSource.HasUpdated { get { return m_hasUpdated; } }

	/// <summary>
	/// Poll calls this for every source after its requirement pass; RestoreQuestsUserData and the
	/// first successful network read call it directly so stale flags are dropped.
	/// </summary>
	void IQuestDataSource.ClearPerFrameData()
	{
		m_changedQuestState.Clear();
		m_hasUpdated = false;
	}

	/// <summary>
	/// Compares by QuestID rather than by instance, so a caller holding an older UserQuest for the
	/// same quest still sees the change; a null argument returns false.
	/// </summary>
	bool IQuestProgressDataSource.DidChangeState(IConstUserQuest questProgress)
	{
		if (questProgress!= null)
		{
			foreach (UserQuest quest in m_changedQuestState)
			{
				if (questProgress.QuestID == quest.QuestID)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Looked up once in OnConnectedAction, which makes this component the view's observed object.
	/// </summary>
	private UnityEngine.NetworkView m_networkView;
	/// <summary>
	/// True on the host as soon as it connects, and on a client only after its first successful
	/// ReadNetworkData; until then state changes read from the host raise no events.
	/// </summary>
	private bool m_networkSynced = false;
	public bool NetworkSynced { get { return m_networkSynced; } }

	private bool m_pauseAutoPoll = false;
	private Timer m_pollTimer;

	/// <summary>
	/// On the writing side a round starts when something updated or a player joined and no round is
	/// running: the sync ID increments and the data is written on every call until each entry in
	/// m_syncedPlayerList has acknowledged that ID. For example, with two clients in round 5, once
	/// both report 5 the count is 2 and writing stops until the next change. On the reading side
	/// only GameClient mode acts.
	/// </summary>
	public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		if (stream.isWriting)
		{
			// A player who joins while a round is running leaves m_newPlayer set, so another round
			// starts on the call after the current one ends.
			if ((m_hasUpdated || m_newPlayer) && !m_syncInProgress)
			{
				m_syncID++;
				m_syncInProgress = true;
				m_newPlayer = false;
			}
			else if (m_syncInProgress)
			{
				// With no synced players the count is 0, which equals the list size, so a round
				// ends on the call after it starts, having been written once.
				int playerSyncCount = 0;
				foreach (KeyValuePair<NetworkPlayer, int> entry in m_syncedPlayerList) {
					if (entry.Value == m_syncID)
					{
						playerSyncCount++;
					}
				}

				if (playerSyncCount == m_syncedPlayerList.Count)
				{
					m_syncInProgress = false;
				}
			}

			// do this incase we set it true above
			if (m_syncInProgress)
			{
				WriteNetworkData(ref stream, ref info);
			}

		}
		else if (stream.isReading && m_networkMode == QuestManagerMode.GameClient)
		{
			ReadNetworkData(ref stream, ref info);
			// Acknowledges the sync ID just read; the host stores it per player in
			// UpdateNetworkSyncID and counts it toward ending the round.
			m_networkView.RPC("UpdateNetworkSyncID", RPCMode.Server, Network.player, m_syncID);
		}
		else
		{
			// shouldn't be called on host
		}
	}
	
	/// <summary>
	/// Calling with the current mode does nothing, so a different quest list is not applied until
	/// the mode changes. Switching drops all remote bookkeeping and rebuilds it from networkQuests:
	/// Local uses no list (state_SetNetworkMode passes null), the host records IDs and hashes, and
	/// a client also creates fresh remote progress and deletes local progress for those quests.
	/// </summary>
	public void SetNetworkMode(QuestManagerMode mode, QuestList networkQuests)
	{
		// bail if we're already in mode
		if  (mode == m_networkMode) 
		{
			return;
		}
		
		m_remoteQuestList.Clear();
		m_remoteQuestProgress.Clear();
		m_identifiersIndex.Clear();
		
		m_networkMode = mode;
		
		switch(mode)
		{
		case QuestManagerMode.Local:
			// clear out network quests
			break;
		case QuestManagerMode.GameHost:
			for (int i = 0; i < networkQuests.List.Count; ++i )
			{
				string uniqueID = networkQuests.List[i].UniqueID;
				m_remoteQuestList.Add(uniqueID);
				// The client indexes the same list in the same way, so every hash the host writes
				// resolves on the client.
				m_identifiersIndex.Add(uniqueID.GetHashCode(), uniqueID); 
			}

			break;
		case QuestManagerMode.GameClient:
			// load up network quests and their progress
			for (int i = 0; i < networkQuests.List.Count; ++i)
			{
				UserQuest userQuest = new UserQuest(networkQuests.List[i]);
				m_remoteQuestProgress.Add(userQuest.QuestID, userQuest);
				m_remoteQuestList.Add(userQuest.QuestID);

                m_identifiersIndex.Add(userQuest.QuestID.GetHashCode(), userQuest.QuestID); 

				// getting rid of this makes it harder to "guess" quest states
				// because there's no "complete" state stored for them. If we 
				// leave them in. the information for untriggered quests is 
	            // preserved
				m_currentProgressData.Remove(userQuest.QuestID);
				m_previousProgressData.Remove(userQuest.QuestID);
			}

			break;
		}
	}

	/// <summary>
	/// Linear search over the remote ID list; the list is empty right after switching to Local
	/// mode.
	/// </summary>
	public bool IsQuestRemote(Quest quest)
	{
		return m_remoteQuestList.Contains(quest.UniqueID);
	}

	public bool IsQuestRemote(string questID)
	{
		return m_remoteQuestList.Contains(questID);
	}

	/// <summary>
	/// Scratch fields for BitStream.Serialize, which takes ref arguments: values are copied in
	/// before writing and read out after reading. Each sync carries the sync ID, the focused quest
	/// hash (0 for none), the quest count, then for each quest its hash, state, progress, element
	/// count and that many ID/state/progress triples, and finally a success flag.
	/// </summary>
	struct SupportProgressData {
		public int totalCount;
		public int questHash;
		public int state;
		public float progress;
		public int elementCount;
		
		public int elementID;
		public int elementState;
		public int elementProgress;
	}

	/// <summary>
	/// Static scratch shared by every instance; the element list holds one quest's four element
	/// arrays at a time and is cleared after that quest is written.
	/// </summary>
	private static SupportProgressData s_networkSupportData = new SupportProgressData();
	private static List<QuestElement[]> s_networkSupportElements = new List<QuestElement[]>(4);

	/// <summary>
	/// Writes the layout described on SupportProgressData for every remote quest and returns
	/// whether at least one quest was written and the count matched. Progress is narrowed to float
	/// for the stream. The success flag is written last, so the reader only applies a batch whose
	/// writer reported success.
	/// </summary>
	private bool WriteNetworkData(ref BitStream stream, ref NetworkMessageInfo info)
	{	
		bool success = false;
		int writeCount = 0;

		stream.Serialize(ref m_syncID);

		// The focus hash reuses the questHash slot, which is overwritten per quest below.
		s_networkSupportData.questHash = m_focusedQuest != null ? m_focusedQuest.UniqueID.GetHashCode() : 0;
		stream.Serialize(ref s_networkSupportData.questHash);

		s_networkSupportData.totalCount = m_remoteQuestList.Count;
		stream.Serialize( ref s_networkSupportData.totalCount );
		for (int i = 0; i < m_remoteQuestList.Count; ++i)
		{
			UserQuest userQuest;
			if (!m_currentProgressData.TryGetValue(m_remoteQuestList[i], out userQuest))
			{
				// A remote quest with no local progress is sent as a fresh default entry built
				// from the looked-up quest.
				Quest findQuest = GetQuestFromId(m_remoteQuestList[i]);
				userQuest = new UserQuest(findQuest);
			}
			s_networkSupportData.questHash = userQuest.QuestID.GetHashCode();
			s_networkSupportData.state = (int)userQuest.State;
			s_networkSupportData.progress = (float)userQuest.Progress;
			// The reader trusts this count to know how many triples follow, so it has to equal the
			// number of elements the loop below writes across the four arrays.
			s_networkSupportData.elementCount = userQuest.Quest.ProgressElementCount;

			stream.Serialize( ref s_networkSupportData.questHash );
			stream.Serialize( ref s_networkSupportData.state );
			stream.Serialize( ref s_networkSupportData.progress );
			stream.Serialize( ref s_networkSupportData.elementCount );

			s_networkSupportElements.Add(userQuest.Quest.Triggers);
			s_networkSupportElements.Add(userQuest.Quest.Disabler);
			s_networkSupportElements.Add(userQuest.Quest.FailRequirements);
			s_networkSupportElements.Add(userQuest.Quest.CompletionRequirements);

			// The four arrays are written back to back without markers; the reader tells elements
			// apart only by element ID.
			for (int cacheIndex = 0; cacheIndex < 4; ++cacheIndex)
			{
				for(int quest_index = 0; quest_index < s_networkSupportElements[cacheIndex].Length; ++quest_index )
				{
					s_networkSupportData.elementID = s_networkSupportElements[cacheIndex][quest_index].ElementID;
					s_networkSupportData.elementState = (int)userQuest.GetElementState(s_networkSupportElements[cacheIndex][quest_index].ElementID);
					s_networkSupportData.elementProgress = userQuest.GetElementProgress(s_networkSupportElements[cacheIndex][quest_index].ElementID);

					stream.Serialize( ref s_networkSupportData.elementID );
					stream.Serialize( ref s_networkSupportData.elementState );
					stream.Serialize( ref s_networkSupportData.elementProgress);
				}
			}

			s_networkSupportElements.Clear();
			
			writeCount++;
		}

		// A round with zero remote quests counts as a failure, so the reader skips focus, the
		// synced flag and the poll for that batch.
		if (s_networkSupportData.totalCount > 0 && writeCount == s_networkSupportData.totalCount)
		{
			success = true;
		}
		else
		{
			if (s_networkSupportData.totalCount == 0)
			{
				Debug.LogError("Quest system sync write failed: total quests to sync was zero");
			}
			
			if (writeCount != s_networkSupportData.totalCount)
			{
				Debug.LogError("Quest system sync write failed: total quests written not equal to overall total");
			}
		}

		stream.Serialize(ref success);
		return success;
	}

	/// <summary>
	/// Reads fields in exactly the order WriteNetworkData writes them. A hash missing from
	/// m_identifiersIndex makes the method return at once, so focus, the synced flag and the poll
	/// are skipped for that batch. After a successful batch the host's focus is mirrored, the first
	/// success clears per-frame flags and marks the client synced, and a poll runs unless paused.
	/// </summary>
	private void ReadNetworkData(ref BitStream stream, ref NetworkMessageInfo info)
	{
		string remoteQuestID;
		Quest remoteQuest;

		bool success = false;
		int readCount = 0;
		int selectedQuest= 0 ;

		stream.Serialize(ref m_syncID );

		stream.Serialize(ref s_networkSupportData.questHash);
		// A zero hash means the host has no focus; selectedQuest stays 0 and ClearQuestFocus runs
		// below.
		if (s_networkSupportData.questHash != 0)
		{
			selectedQuest = s_networkSupportData.questHash;
		}

		stream.Serialize(ref s_networkSupportData.totalCount);

		if (s_networkSupportData.totalCount == 0)
		{
			Debug.LogError("Zero quests recieved");
		}
		for ( int i = 0; i < s_networkSupportData.totalCount; ++i )
		{
			stream.Serialize(ref s_networkSupportData.questHash);
			stream.Serialize(ref s_networkSupportData.state);
			stream.Serialize(ref s_networkSupportData.progress);
			stream.Serialize(ref s_networkSupportData.elementCount);

			if (!m_identifiersIndex.TryGetValue(s_networkSupportData.questHash, out remoteQuestID))
			{
				return;
			}

			UserQuest userQuest;
			// A quest missing from m_remoteQuestProgress gets a temporary entry that takes this
			// update but is not stored.
			if (!m_remoteQuestProgress.TryGetValue(remoteQuestID, out userQuest))
			{
				remoteQuest = GetQuestFromId(remoteQuestID);
				userQuest = new UserQuest(remoteQuest);
			}

			// The event and the change-set entry need both a reported change and a finished first
			// sync, so the first full snapshot does not fire a burst of events.
			if (userQuest.UpdateRemoteProgress((QuestState)s_networkSupportData.state, s_networkSupportData.progress) && m_networkSynced)
			{
				if (DidChangeQuestStateEvent != null)
				{
					DidChangeQuestStateEvent(userQuest.Quest, userQuest.State);
				}
				m_changedQuestState.Add(userQuest);
			}

			for (int quest_index = 0; quest_index < s_networkSupportData.elementCount; ++quest_index)
			{
				stream.Serialize(ref s_networkSupportData.elementID );
				stream.Serialize(ref s_networkSupportData.elementState);
				stream.Serialize(ref s_networkSupportData.elementProgress );

				userQuest.SetElementProgress(s_networkSupportData.elementID, s_networkSupportData.elementProgress);
				userQuest.SetElementState(s_networkSupportData.elementID, (UserQuest.ElementState)s_networkSupportData.elementState);
			}

			++readCount;
		}

		// Reset so that success comes only from the stream value.
		success = false;
		stream.Serialize(ref success);

		if (success && s_networkSupportData.totalCount > 0 && readCount == s_networkSupportData.totalCount)
		{
			if (selectedQuest == 0)
			{
				ClearQuestFocus();
			}
			else 
			{
				// A focus hash that is not in the index leaves the current focus unchanged.
				if (m_identifiersIndex.TryGetValue(selectedQuest, out remoteQuestID))
				{
					remoteQuest = GetQuestFromId(remoteQuestID);
					RequestQuestFocus(remoteQuest);
				}
			}

			if (!m_networkSynced)
			{
		        (this as IQuestDataSource).ClearPerFrameData();
				m_networkSynced = true;
			}

			m_hasUpdated = true;

            if (!m_pauseAutoPoll)
            {
                Poll(false);
            }
		}
		else
		{
			if (s_networkSupportData.totalCount == 0)
			{
				Debug.Log("Quest system sync read failed: Remote quest count was zero");
			}
			
			if (s_networkSupportData.totalCount != readCount)
			{
				Debug.Log("Quest system sync read failed: read quest amount not equal to remote total");
			}
		}
	}

	/// <summary>
	/// Returns the shared empty entry for IDs never registered as remote.
	/// </summary>
	private UserQuest GetRemoteQuestProgress(Quest quest)
	{
		return GetRemoteQuestProgress(quest.UniqueID);
	}

	private UserQuest GetRemoteQuestProgress(string questID)
	{
		UserQuest userQuest; 
		if (m_remoteQuestProgress.TryGetValue(questID, out userQuest))
		{
			return userQuest;
		}
		return m_emptyUserQuest;
	}
	
	/// <summary>
	/// Sends a remote quest's state change to clients as a buffered RPC, so clients that connect
	/// later also receive it; it only acts on a host with a view.
	/// </summary>
	private void OnHostDidChangeQuestState(Quest quest, QuestState state)
	{
		if  (m_networkView != null && m_networkMode == QuestManagerMode.GameHost && IsQuestRemote(quest))
		{
			m_networkView.RPC("DidChangeQuestStateRPC", RPCMode.OthersBuffered,  quest.UniqueID, (int)state);
		}
	}

	/// <summary>
	/// Advances the poll timer each frame and restarts it after it completes, unless paused; the
	/// poll itself runs from the timer's DidCompleteEvent through OnTimerDidComplete, once every
	/// m_autoPollTime.
	/// </summary>
	private void Update()
	{
		m_pollTimer.Update(Time.deltaTime);

		if ( !m_pauseAutoPoll && m_pollTimer.IsComplete) 
		{
			m_pollTimer.Reset();
			m_pollTimer.Start();
		}
	}

	private void OnTimerDidComplete()
	{
		Poll();
	}

	/// <summary>
	/// The manager's own data-source flag: set when focus, progress or state changes, read by Poll
	/// and by the host to start a sync round. m_synced is set only after a social platform sync
	/// completes.
	/// </summary>
	private bool m_hasUpdated = false;
	private bool m_synced = false;

	/// <summary>
	/// Set by NewPlayerJoined and cleared when the next sync round starts.
	/// </summary>
	private bool m_newPlayer = false;

	/// <summary>
	/// Incremented by the host once per round; a client overwrites it with the value read from the
	/// stream.
	/// </summary>
	private int m_syncID = 0;
	public int SyncID { get { return m_syncID; } }

	/// <summary>
	/// For each client that asked to sync, the last sync ID it acknowledged, starting at 0.
	/// </summary>
	private Dictionary<NetworkPlayer, int> m_syncedPlayerList = new Dictionary<NetworkPlayer, int>();
	
	private bool m_syncInProgress = false;

	/// <summary>
	/// Cleared whenever the quest set changes; Poll and AddQuestsFromList rebuild m_questChildIndex
	/// once while it is false.
	/// </summary>
	private bool m_childrenResolved = false;

	private QuestManagerMode m_networkMode;

	/// <summary>
	/// Key-value persistence; when null, every store, restore and delete call returns at once.
	/// </summary>
	public IKeyStorageInterface StorageInterface;
	public bool Synced { get { return m_synced; } }
	/// <summary>
	/// The setter stops or starts the timer only when the value changes; pausing also blocks the
	/// poll that follows a successful network read.
	/// </summary>
	public bool Paused{
		get { return m_pauseAutoPoll; }
		set { 
			if (value != m_pauseAutoPoll)
			{
				if (value)
				{
					m_pollTimer.Stop();
				} else {
					m_pollTimer.Start();
				}
				m_pauseAutoPoll = value;
			}
		}
	}

	/// <summary>
	/// The owner of the view (the host) counts as synced right away. Clients ask the host to start
	/// syncing them and wait for their first successful read.
	/// </summary>
	public void OnConnectedAction()
	{
		if ( m_networkView == null )
		{
			// Observing this component with group 1 is what makes Unity call
			// OnSerializeNetworkView for it.
			m_networkView = GetComponent<NetworkView>();
			m_networkView.observed = this;
			m_networkView.group = 1;
		}
		
		// client of course
		m_networkSynced = m_networkView.isMine;
		// Clients ask the server by RPC to be synced; the host then adds them to
		// m_syncedPlayerList in RequestHostStartSync.
		if (!m_networkSynced)
		{
			m_networkView.RPC("RequestHostStartSync", RPCMode.Server, Network.player);
		}
	}

	/// <summary>
	/// On the host, a new player starts out of this view's scope and receives no state stream until
	/// it asks to sync.
	/// </summary>
	public void OnPlayerConnectedAction(object remotePlayer)
	{
		if ( m_networkView.isMine)
		{
			m_networkView.SetScope((NetworkPlayer)remotePlayer, false);
		}
	}
	
	/// <summary>
	/// Dropping a disconnected player stops it from holding back the acknowledgement count that
	/// ends a round.
	/// </summary>
	public void OnPlayerDiconnectedAction(object remotePlayer)
	{
		if (m_networkView.isMine && m_syncedPlayerList.ContainsKey((NetworkPlayer)remotePlayer))
		{
			m_syncedPlayerList.Remove((NetworkPlayer)remotePlayer);
		}
	}
	
	/// <summary>
	/// Runs on the server: brings the client into scope, records it with acknowledged ID 0 (an
	/// existing entry keeps its value) and flags a new player, so the next serialize starts a round
	/// even when no quest changed.
	/// </summary>
	[RPC]
	private void RequestHostStartSync(NetworkPlayer clientPlayer)
	{
		m_networkView.SetScope(clientPlayer, true);
		
		if (!m_syncedPlayerList.ContainsKey(clientPlayer))
		{
			m_syncedPlayerList.Add(clientPlayer, 0);
		}

		NewPlayerJoined();
	}

	/// <summary>
	/// Players who never requested syncing are ignored, so their acknowledgements never count
	/// toward ending a round.
	/// </summary>
	[RPC]
	private void UpdateNetworkSyncID(NetworkPlayer clientPlayer, int syncID)
	{
		if (m_syncedPlayerList.ContainsKey(clientPlayer))
		{
			m_syncedPlayerList[clientPlayer] = syncID;
		}
	}
	
	/// <summary>
	/// Only changes scope; the player's entry in m_syncedPlayerList stays.
	/// </summary>
	[RPC]
	private void RequestHostStopSync(NetworkPlayer clientPlayer)
	{
		m_networkView.SetScope(clientPlayer, false);
	}

	/// <summary>
	/// Registers one more host-owned quest at runtime; Dictionary.Add throws if the ID is already
	/// remote. Local progress for it is dropped so that reads come from the remote entry.
	/// </summary>
	[RPC]
	private void AddRemoteQuest(string questIdentifier)
	{
		Quest quest = GetQuestFromId(questIdentifier);
		
		UserQuest userQuest = new UserQuest(quest);
		m_remoteQuestProgress.Add(questIdentifier, userQuest);

		m_remoteQuestList.Add(questIdentifier);
		
		// add a user quest in prior to recieving the rpc
		m_currentProgressData.Remove(questIdentifier);
		m_previousProgressData.Remove(questIdentifier);
	}

	/// <summary>
	/// Raises the state event on a client from the host's buffered RPC; the quest is looked up only
	/// when a listener exists, and it is null if the ID is not loaded here.
	/// </summary>
	[RPC]
	private void DidChangeQuestStateRPC(string questID, int stateIndex)
	{
		if (DidChangeQuestStateEvent != null)
		{
			Quest quest = GetQuestFromId(questID);
			QuestState state = (QuestState)stateIndex;

			DidChangeQuestStateEvent(quest, state);
		}
	}


	[RPC]
	private void DidChangeFocusedQuestRPC(string questID)
	{
		if (DidChangeFocusedQuestEvent != null)
		{
			Quest quest = GetQuestFromId(questID);

			DidChangeFocusedQuestEvent(quest);
		}
	}
	
	/// <summary>
	/// The quest is looked up before the listener check; an unknown ID is passed to listeners as
	/// null.
	/// </summary>
	[RPC]
	private void DidResetQuestProgressRPC(string questID)
	{
		Quest quest = GetQuestFromId(questID);

		if (DidResetQuestProgress != null)
		{
			DidResetQuestProgress(quest);
		}
	}

	// Adding quests
	public void StoreQuestUserData()
	{
		if (StorageInterface == null)
			return;

		foreach (var entry in m_currentProgressData.Values)
		{
			entry.StoreUserData(m_dataBuilder);
            if (m_dataBuilder.Length > 0)
            {
                m_keyBuilder.Length = 0;
                m_keyBuilder.AppendFormat(c_storageKeyFormat, c_currentProgressKey, entry.QuestID);
                StorageInterface.SetString(m_keyBuilder.ToString(), m_dataBuilder.ToString());
            }
		}

		foreach (var entry in m_previousProgressData.Values)
		{
			entry.StoreUserData(m_dataBuilder);
            if (m_dataBuilder.Length > 0)
            {
                m_keyBuilder.Length = 0;
                m_keyBuilder.AppendFormat(c_storageKeyFormat, c_storedProgressKey, entry.QuestID);
                StorageInterface.SetString(m_keyBuilder.ToString(), m_dataBuilder.ToString());
            }
		}

		// No focus is stored as an empty string, which RestoreQuestsUserData reads as leaving
		// focus unset.
		StorageInterface.SetString("QuestManager/Focused", m_focusedQuest != null ? m_focusedQuest.UniqueID : string.Empty);
	}

	/// <summary>
	/// For each loaded quest, stored progress is restored; when none is found, or the quest is
	/// remote on a client, a fresh entry with initialized triggers replaces it. Per-frame flags are
	/// then cleared and every source is polled so restored states feed dependent triggers. Only the
	/// server reapplies the stored focus; clients take focus from the host's sync.
	/// </summary>
	public void RestoreQuestsUserData(bool isServer)
	{
		if (StorageInterface == null)
			return;

		for (int i = 0; i < m_questList.Count; i++)
		{
			if (!RestoreProgressData (m_questList [i])) 
			{
				UserQuest user_data = new UserQuest(m_questList[i]);
				user_data.InitializeElements(m_questList[i].Triggers);
				m_currentProgressData[m_questList[i].UniqueID] = user_data;
			}
		}

        (this as IQuestDataSource).ClearPerFrameData();
		Poll(true);

		if (isServer)
		{
			string focused = StorageInterface.GetString("QuestManager/Focused", string.Empty);
			Quest focusedQuest;
			if (!string.IsNullOrEmpty(focused) && m_questIndex.TryGetValue(focused, out focusedQuest))
			{
                RequestQuestFocus(focusedQuest);
			}
		}
	}

	/// <summary>
	/// Stores one progress entry under the given group, skipping it when its serialized text is
	/// empty.
	/// </summary>
	private void SaveUserQuestData(UserQuest questData, string saveGroup)
	{
		if (StorageInterface == null)
			return;

		questData.StoreUserData(m_dataBuilder);
		if (m_dataBuilder.Length > 0)
		{
			m_keyBuilder.Length = 0;
			m_keyBuilder.AppendFormat(c_storageKeyFormat, saveGroup, questData.QuestID);
			StorageInterface.SetString(m_keyBuilder.ToString(), m_dataBuilder.ToString());
		}
	}

	/// <summary>
	/// Returns true only when current progress text was found. A missing current entry is created,
	/// and when no text is stored its trigger elements are initialized. Stored previous progress
	/// always replaces the in-memory snapshot, whatever the return value. m_hasUpdated is set to
	/// the same result.
	/// </summary>
	private bool RestoreProgressData(Quest quest)
	{
		if (StorageInterface == null)
			return false;

		// we want to get our "latest" progress off of our server, which will
		// have it stored in memory (this is pushed via sync), and we also want
		// no one to have access to change the quest locally
		if (m_networkMode == QuestManagerMode.GameClient && IsQuestRemote(quest))
		{
			return false;
		}

		bool ret = false;
		m_keyBuilder.Length = 0;
		m_keyBuilder.AppendFormat(c_storageKeyFormat, c_currentProgressKey, quest.UniqueID);

		UserQuest userData;
		string json = StorageInterface.GetString(m_keyBuilder.ToString(), string.Empty);
		if (!m_currentProgressData.TryGetValue(quest.UniqueID, out userData))
		{
			userData = new UserQuest(quest);
			m_currentProgressData[quest.UniqueID] = userData;
		}

        if (!string.IsNullOrEmpty(json))
		{
			userData.RestoreUserData(json);
			ret = true;
		}
		else
		{
			userData.InitializeElements(quest.Triggers);
		}

		m_keyBuilder.Length = 0;
		m_keyBuilder.AppendFormat(c_storageKeyFormat, c_storedProgressKey, quest.UniqueID);
		json = StorageInterface.GetString(m_keyBuilder.ToString(), string.Empty);
		if (!string.IsNullOrEmpty(json))
		{
			userData = new UserQuest(quest);
			userData.RestoreUserData(json);
			m_previousProgressData[quest.UniqueID] = userData;
		}

		m_hasUpdated = ret;
		return ret;
	}

	/// <summary>
	/// Deletes both stored keys for the quest; in-memory progress is removed by the caller, as
	/// RemoveQuest does.
	/// </summary>
	private void DeleteUserQuestData(Quest quest)
	{
		if (StorageInterface == null)
			return;

		m_keyBuilder.Length = 0;
		m_keyBuilder.AppendFormat(c_storageKeyFormat, c_currentProgressKey, quest.UniqueID);
		StorageInterface.DeleteKey(m_keyBuilder.ToString());

		m_keyBuilder.Length = 0;
		m_keyBuilder.AppendFormat(c_storageKeyFormat, c_storedProgressKey, quest.UniqueID);
		StorageInterface.DeleteKey(m_keyBuilder.ToString());
	}

	/// <summary>
	/// These properties return the live collections, so changes made through them change the
	/// manager's state directly.
	/// </summary>
	public Dictionary<string, UserQuest> UserQuests { get { return m_currentProgressData; } }

	// expose indices for road map
	public Dictionary<string, Quest> QuestsIdx { get { return m_questIndex; } }
	public Dictionary<string, List<string>> QuestsChildIdx { get { return m_questChildIndex; } }
	
	public List<Quest> LoadedQuests { get { return m_questList; } }

	public Quest FocusedQuest { get { return m_focusedQuest; } }

	public QuestManagerMode NetworkMode { get { return m_networkMode; } }

	/// <summary>
	/// The timer is created before ResetController runs, and the data sources are cleared first so
	/// the manager's own registration is the only one it starts with.
	/// </summary>
	public override void Init()
	{
		m_pollTimer = new Timer(m_autoPollTime);
		m_pollTimer.DidCompleteEvent += OnTimerDidComplete;

		ClearDataSources();
		ResetController();
		
		// Resetting the timer before starting it means a full interval passes before the first
		// automatic poll.
		m_pauseAutoPoll = !m_autopollEnabledOnStart;
		
		if (!m_pauseAutoPoll)
		{
			m_pollTimer.Reset();
			m_pollTimer.Start();
		}
	}

	[ContextMenu("Reset controller")]
	public void ResetController()
	{
		ClearQuestData();
		
		m_networkMode = QuestManagerMode.Local;

		//data sources will be added by client base
		RegisterDataSource(this, new Type[]{ typeof(QuestStateQuestTrigger), typeof(QuestStateQuestRequirement), typeof(QuestFocusedTrigger), typeof(QuestFocusedRequirement), typeof(QuestCompleteQuestTrigger), typeof(QuestCompleteQuestRequirement) });

		// load quests before networking is synced
		for (int i = 0; i < m_loadResourcePaths.Length; ++i)
		{
			AddQuestsFromFolder(m_loadResourcePaths[i]);
		}

		for (int i = 0; i < m_loadQuestLists.Length; ++i)
		{
			AddQuestsFromList(m_loadQuestLists[i]);
		}

		if (m_loadQuests.Length > 0)
		{
			AddQuestsFromList(m_loadQuests, "QuestManager");
		}

		m_hasUpdated = true;
	}

	private void ClearDataSources()
	{
		m_dataSources.Clear();
		m_dataSourceToTriggerMap.Clear();
		m_dataSourceToRequirementMap.Clear();
	}
	
	/// <summary>
	/// Data sources, m_questLists, focus and remote state are kept.
	/// </summary>
	public void ClearQuestData()
	{
		m_triggerTypeIndex.Clear();
		m_completionTypeIndex.Clear();
		m_currentProgressData.Clear();
		m_previousProgressData.Clear();
		m_questIndex.Clear();
		m_achievementsIndex.Clear();
		m_questChildIndex.Clear();
		m_possiblyTriggeredQuestSet.Clear();
		m_possiblyCompletedQuestSet.Clear();
		m_questList.Clear();
	}

    /// <summary>
    /// Drops focus and all progress without raising DidChangeFocusedQuestEvent; entries come back
    /// on demand because GetUpdateableUserDataForQuest creates them when missing.
    /// </summary>
    public void ClearProgress()
    {
        m_focusedQuest = null;
        m_currentProgressData.Clear();
        m_previousProgressData.Clear();
		m_hasUpdated = true;
    }

	/// <summary>
	/// Only sets a flag; the host's next OnSerializeNetworkView starts a round for it.
	/// </summary>
	public void NewPlayerJoined()
	{
		m_newPlayer = true;
	}

	public void Poll() { Poll(false); }
	
	/// <summary>
	/// Phases run in a fixed order: triggers from updated sources, trigger checks, requirements
	/// from updated sources with per-frame clearing, requirement checks, social reporting, child
	/// resolution, then focus. Requirements run after triggers so a quest activated in this poll
	/// can progress at once when its requirement allows it. forceUpdate evaluates every source
	/// whatever its HasUpdated. Afterwards m_hasUpdated is true if any quest activated or changed
	/// state, so quest-on-quest elements get another pass on the next poll.
	/// </summary>
	public void Poll(bool forceUpdate)
	{
		bool triggerChildren = false;
		bool requirementChildren = false;
		Quest focusedQuest = null;

		for (int i = 0; i < m_dataSources.Count; ++i )
		{
			if (m_dataSources[i] == null)
			{
				continue;
			}

			if (forceUpdate || m_dataSources[i].HasUpdated)
			{
				UpdateDataSourceTriggers(m_dataSources[i]);
			}
		}

		if (m_possiblyTriggeredQuestSet.Count > 0)
		{
			foreach (UserQuest userQuest in m_possiblyTriggeredQuestSet)
			{
				if (userQuest.CheckTriggersAndUpdate())
				{
					requirementChildren = true;
					// Only the first quest this poll that turns Active with GetShouldFocus becomes
					// the focus candidate.
					if (focusedQuest == null && userQuest.State == QuestState.Active && userQuest.Quest.GetShouldFocus())
					{
						focusedQuest = m_questIndex[userQuest.QuestID];
					}
				}
				else 
				{
					requirementChildren |= triggerChildren;
				}
			}
		}

		// if we just activated on this frame, allow the requirements to be updated
		for (int i = 0; i < m_dataSources.Count; ++i )
		{
			if (forceUpdate || m_dataSources[i].HasUpdated)
			{
				UpdateDataSourceRequirements(m_dataSources[i]);
			}
			// Every source is cleared, polled or not; the manager's own flag is cleared here and
			// recomputed at the end of Poll.
			m_dataSources[i].ClearPerFrameData();
		}
		
		if (m_possiblyCompletedQuestSet.Count > 0)
		{
			foreach (UserQuest userQuest in m_possiblyCompletedQuestSet)
			{
				// A true result means the state moved: rewards go only to Complete, while every
				// change, Failed included, raises the event, is recorded and updates the previous
				// snapshot.
				if (userQuest.CheckRequirementsAndUpdate())
				{
					if (userQuest.State == QuestState.Complete)
					{
	                    AwardRewards(userQuest.Quest, userQuest, false);
                	}

					if (DidChangeQuestStateEvent != null)
						DidChangeQuestStateEvent(userQuest.Quest, userQuest.State);
					m_changedQuestState.Add(userQuest);

					StoreProgressData(userQuest.Quest);

					requirementChildren = true;
				}
			}
		}

		// Achievements are reported only after a social sync has finished and only in polls where
		// some requirement progressed; every current entry tied to a known achievement is
		// reported, not just changed ones.
		if (m_synced && m_possiblyCompletedQuestSet.Count > 0)
		{
			foreach (UserQuest userQuest in m_currentProgressData.Values)
			{
				if (m_achievementsIndex.ContainsKey(userQuest.Quest.SocialIdentifier))
				{
					userQuest.ReportToSocialPlatform();
				}
			}
		}

		if (!m_childrenResolved)
		{
			ResolveQuestChildren();
			m_childrenResolved = true;
		}

		m_possiblyTriggeredQuestSet.Clear();
		m_possiblyCompletedQuestSet.Clear();
		m_hasUpdated = requirementChildren;

		// Passing null does nothing, so a poll with no new focusable quest keeps the current
		// focus.
		RequestQuestFocus(focusedQuest);
	}

	/// <summary>
	/// Types are sorted by IsSubclassOf, which excludes the base classes themselves; a type that
	/// derives from neither is ignored. Registering the same source again appends it to the list a
	/// second time and replaces its type maps.
	/// </summary>
	public void RegisterDataSource(IQuestDataSource source, params Type[] types)
	{
		m_dataSources.Add(source);

		List<Type> triggerList = new List<Type>();
		List<Type> requirementList = new List<Type>();

		foreach (Type type in types)
		{
			if (type.IsSubclassOf(typeof(QuestTrigger)))
			{
				triggerList.Add(type);
			}

			if (type.IsSubclassOf(typeof(QuestCompletionRequirement)))
			{
				requirementList.Add(type);
			}
		}

		if  (triggerList.Count > 0)
		{
			m_dataSourceToTriggerMap[source] = triggerList;
		}
		
		if  (requirementList.Count > 0)
		{
			m_dataSourceToRequirementMap[source] = requirementList;
		}
	}

	public T GetRequirementDataProvider<T>(QuestCompletionRequirement requirement) where T : IQuestDataSource
	{
		return GetRequirementDataProvider<T>(requirement.GetType());
	}

	/// <summary>
	/// Searches only the requirement map, so a source registered only for trigger types is never
	/// returned.
	/// </summary>
	public T GetRequirementDataProvider<T>(Type requirementType) where T : IQuestDataSource
	{
		Type sourceType = typeof(T);

		foreach (KeyValuePair<IQuestDataSource, List<Type>> entry in m_dataSourceToRequirementMap)
		{
			// Matches when the registered source's runtime type is T or derives from it. The first
			// match in dictionary order is returned, or the default if there is none.
			if (sourceType.IsAssignableFrom(entry.Key.GetType()) && entry.Value.Contains(requirementType))
			{
				return (T)entry.Key;
			}
		}

		return default(T);
	}

	/// <summary>
	/// List.Remove removes one occurrence, so a source registered twice stays in the list once.
	/// </summary>
	public void UnregisterDataSource(IQuestDataSource source)
	{
		if (m_dataSources.Contains(source))
		{
			m_dataSources.Remove(source);

		}

		if (m_dataSourceToTriggerMap.ContainsKey(source))
		{
			m_dataSourceToTriggerMap.Remove(source);
		}

		if (m_dataSourceToRequirementMap.ContainsKey(source))
		{
			m_dataSourceToRequirementMap.Remove(source);
		}
	}

	/// <summary>
	/// Resets the focused quest together with its dependent children; with no focus nothing
	/// happens.
	/// </summary>
	public void ResetSession()
	{
		if (m_focusedQuest != null)
		{
			ResetQuestProgress(m_focusedQuest, true);
		}
	}

	/// <summary>
	/// A null quest yields the shared empty entry; in client mode remote quests read from the
	/// remote progress.
	/// </summary>
	public IConstUserQuest GetUserQuest (Quest quest)
	{
		if (quest != null)
		{
			return GetUserDataForQuest(quest.UniqueID);
		}

		return m_emptyUserQuest;
	}

	/// <summary>
	/// When no snapshot exists a fresh one is created and stored, so the query itself adds to
	/// m_previousProgressData and the entry becomes eligible for StoreQuestUserData.
	/// </summary>
	public IConstUserQuest GetPreviousQuestProgress(Quest quest)
	{
		UserQuest user;
		if (!m_previousProgressData.TryGetValue(quest.UniqueID, out user))
		{
			user = new UserQuest(quest);
			user.InitializeElements(quest.Triggers);
			m_previousProgressData[quest.UniqueID] = user;
		}
		return user;
	}

	public IConstUserQuest GetUserQuest(string questID)
	{
		return GetUserDataForQuest(questID);
	}

	/// <summary>
	/// Null, empty or unknown IDs return null.
	/// </summary>
	public Quest GetQuestFromId (string questID)
	{
		if (string.IsNullOrEmpty(questID))
		{
			return null;
		}

		Quest quest = null;
		m_questIndex.TryGetValue(questID, out quest);
		return quest;
	}      

	public Quest[] QueryQuestsByStateTrigger(Quest triggerQuest)
	{
		return QueryQuestsByStateTrigger<Quest>(triggerQuest);
	}

	/// <summary>
	/// Finds the quests that own a QuestStateQuestTrigger aimed at triggerQuest, each listed once.
	/// The index lookup throws KeyNotFoundException when no loaded quest has such a trigger, since
	/// empty type lists are removed, and the cast throws when an owner is not a T.
	/// </summary>
	public T[] QueryQuestsByStateTrigger<T>(Quest triggerQuest) where T : Quest
	{
		List<T> retList = new List<T>();
		List<QuestTrigger> triggers = m_triggerTypeIndex[typeof(QuestStateQuestTrigger)];
		for (int i = 0; i < triggers.Count; ++i)
		{
			QuestStateQuestTrigger trigger = (QuestStateQuestTrigger)triggers[i];
			if (trigger.TargetQuest == triggerQuest )
			{
				T quest = (T)trigger.OwningQuest;
				if (quest != null && !retList.Contains(quest))
				{
					retList.Add(quest);
				}
			}
		}

		return retList.ToArray();
	}

	/// <summary>
	/// Filters by type and keeps load order.
	/// </summary>
	public T[] QueryQuests<T>() where T : Quest
	{
		List<T> retList = new List<T>();
		for (int i = 0; i < m_questList.Count; ++i )
		{
			if (m_questList[i] is T)
			{
				retList.Add((T)m_questList[i]);
			}
		}

		return retList.ToArray();
	}

	/// <summary>
	/// Null is ignored; ClearQuestFocus is the way to unfocus. Only a real change sets m_hasUpdated
	/// and raises the event, which lets focus elements re-evaluate on the next poll.
	/// </summary>
	public void RequestQuestFocus(Quest desiredQuest)
	{
		if (desiredQuest == null)
			return;

		if (m_focusedQuest != desiredQuest)
		{
			m_focusedQuest = desiredQuest;
			m_hasUpdated = true;

			if (DidChangeFocusedQuestEvent != null)
				DidChangeFocusedQuestEvent(m_focusedQuest);
		}
	}

	public void ClearQuestFocus()
	{
		if (m_focusedQuest != null)
		{
			m_focusedQuest = null;
			m_hasUpdated = true;
			
			if (DidChangeFocusedQuestEvent != null)
				DidChangeFocusedQuestEvent(null);
		}
	}

	public void ResetQuestProgress(Quest quest)
	{
		ResetQuestProgress(quest, true);
	}

	/// <summary>
	/// Replaces the quest's progress with a fresh instance and, when resetChildren is set, recurses
	/// into m_questChildIndex, so this depends on the child index having no cycles. Each quest
	/// reset in the recursion runs its own Poll at the end, so a quest with two children polls
	/// three times.
	/// </summary>
	public void ResetQuestProgress(Quest quest, bool resetChildren)
	{
		UserQuest userQuest = new UserQuest(quest);
		userQuest.ClearProgress();
		userQuest.InitializeElements(quest.Triggers);
		m_currentProgressData[quest.UniqueID] = userQuest;

		List<string> children;
		if (resetChildren && m_questChildIndex.TryGetValue(quest.UniqueID, out children))
		{
			for (int childIndex = 0; childIndex < children.Count; ++childIndex)
			{
				ResetQuestProgress(m_questIndex[children[childIndex]], resetChildren);
			}
		}
		
		// Recording the new instance makes DidChangeState report the quest and marks the manager
		// updated so quest-on-quest elements re-check.
		if (!m_changedQuestState.Contains(userQuest))
		{
			m_changedQuestState.Add(userQuest);
			m_hasUpdated = true; 
		}

		if (DidResetQuestProgress != null)
			DidResetQuestProgress(quest);
		
		Poll();
	}


	/// <summary>
	/// Keeps the best snapshot: the current entry is copied when no snapshot exists, or when it has
	/// more progress or a later state and is not Failed. For example, a previous Active at 0.5 is
	/// replaced by a current Active at 0.8 but kept against a Failed current. The first copy is
	/// taken whatever the state.
	/// </summary>
	public void StoreProgressData(Quest quest)
	{
		UserQuest current;
		if (m_currentProgressData.TryGetValue(quest.UniqueID, out current))
		{
			UserQuest previous;
			if (m_previousProgressData.TryGetValue(quest.UniqueID, out previous))
			{
				if (previous.Progress < current.Progress || previous.State < current.State)
				{
					if (current.State != QuestState.Failed)
					{
						m_previousProgressData[quest.UniqueID] = current.Duplicate();
					}
				}
			}
			else
			{
				m_previousProgressData[quest.UniqueID] = current.Duplicate();
			}
		}
	} 

	/// <summary>
	/// For each trigger type the source feeds, every indexed trigger of that type is evaluated
	/// against its owning quest's progress, and each evaluation sets the element to Complete or
	/// back to Unknown.
	/// </summary>
	private void UpdateDataSourceTriggers(IQuestDataSource source)
	{
		List<Type> triggerTypes;

		if (m_dataSourceToTriggerMap.TryGetValue(source, out triggerTypes))
		{
			for (int i = 0; i < triggerTypes.Count; ++i)
			{
				List<QuestTrigger> triggers;
				if (m_triggerTypeIndex.TryGetValue(triggerTypes[i], out triggers))
				{
					for (int triggerIndex = 0; triggerIndex < triggers.Count; ++triggerIndex)
					{
						QuestTrigger trigger = triggers[triggerIndex];
						
						// check to see if the trigger is owned by another library
						if (m_networkMode == QuestManagerMode.GameClient && IsQuestRemote(trigger.OwningQuest))
						{
							continue;
						}

						// Creates and stores a progress entry when the quest has none yet.
						UserQuest userInfo = GetUpdateableUserDataForQuest(trigger.OwningQuest);
						// Quests below Active evaluate triggers and disablers, Active quests only their
						// disablers, which relies on QuestState ordering. Remote quests on a client
						// are skipped because the host decides their state.
						if ((userInfo.State < QuestState.Active || (userInfo.State == QuestState.Active && Array.IndexOf(trigger.OwningQuest.Disabler, trigger) >= 0)) && userInfo.ShouldEvaluateElement(trigger.ElementID))
						{
							if (trigger.GetCompleted(source, userInfo))
							{
								userInfo.SetElementState(trigger.ElementID, UserQuest.ElementState.Complete);
							}
							else
							{
								userInfo.SetElementState(trigger.ElementID, UserQuest.ElementState.Unknown);
							}
							// An Active quest is checked only once a disabler is met, so its requirements
							// are not held back as on an activation frame.
							if (userInfo.State < QuestState.Active || userInfo.GetElementState(trigger.ElementID) == UserQuest.ElementState.Complete)
							{
								m_possiblyTriggeredQuestSet.Add(userInfo);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// For each requirement type the source feeds, only Active quests progress. A quest that
	/// entered the triggered set earlier in this poll skips requirements that cannot update on an
	/// activation frame. An element is marked Complete only when it both updated and reports
	/// completion, and any update queues the quest for the completion check.
	/// </summary>
	private void UpdateDataSourceRequirements(IQuestDataSource source)
	{
		List<Type> requirementTypes;

		if (m_dataSourceToRequirementMap.TryGetValue(source, out requirementTypes))
		{
			for (int i = 0; i < requirementTypes.Count; ++i)
			{
				List<QuestCompletionRequirement> requirements;
				if (m_completionTypeIndex.TryGetValue(requirementTypes[i], out requirements))
				{
					for (int reqIndex = 0; reqIndex < requirements.Count; ++reqIndex)
					{
						QuestCompletionRequirement requirement = requirements[reqIndex];

						if (requirement.OwningQuest == null)
						{
							continue;
						}

						// check to see if the trigger is owned by another library
						if (m_networkMode == QuestManagerMode.GameClient && IsQuestRemote(requirement.OwningQuest))
						{
							continue;
						}

						UserQuest userInfo = GetUpdateableUserDataForQuest(requirement.OwningQuest);
						if (m_possiblyTriggeredQuestSet.Contains(userInfo) && !requirement.GetCanUpdateOnActivationFrame())
						{
							continue;
						}

						if (userInfo.State == QuestState.Active && userInfo.ShouldEvaluateElement(requirement.ElementID))
						{
							bool didUpdate = requirement.UpdateQuestProgress(source, userInfo);
							if (didUpdate)
							{
								if (requirement.GetCompleted(source, userInfo))
								{
									userInfo.SetElementState(requirement.ElementID, UserQuest.ElementState.Complete);
								}
								
								m_possiblyCompletedQuestSet.Add(userInfo);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Read path that never creates entries: remote quests on a client read the remote progress,
	/// others read current progress or the shared empty entry.
	/// </summary>
	private UserQuest GetUserDataForQuest(string uniqueID)
	{
		UserQuest userData;
		if  (m_networkMode == QuestManagerMode.GameClient && m_remoteQuestList.Contains(uniqueID))
		{
			userData = GetRemoteQuestProgress(uniqueID);
		}
		else if  (!m_currentProgressData.TryGetValue(uniqueID, out userData))
		{
			userData = m_emptyUserQuest;
		}
		
		return userData;
	}

	/// <summary>
	/// Write path that creates and stores an entry on demand; it always uses local progress, so the
	/// trigger and requirement passes skip remote quests before calling it.
	/// </summary>
	private UserQuest GetUpdateableUserDataForQuest(Quest quest)
	{
		UserQuest userData;
		if (!m_currentProgressData.TryGetValue(quest.UniqueID, out userData))
		{
			userData = new UserQuest(quest);
			m_currentProgressData[quest.UniqueID] = userData;
		}

		return userData;
	}

	/// <summary>
	/// progressChange set to true suppresses every grant: Poll passes false, while DebugCompleQuest
	/// passes its invoking flag, so invoking true grants nothing.
	/// </summary>
	private void AwardRewards(Quest quest, UserQuest userData, bool progressChange = false)
	{
		for (int i = 0; i < quest.Rewards.Length; ++i)
		{
			QuestReward reward = quest.Rewards[i];
			if (reward != null && reward.ShouldAwardReward(userData) && !progressChange)
			{
				reward.GrantRewards(userData);
			}
		}
	}


	/// <summary>
	/// Each QuestList is added on its own and polls separately; loose Quest objects are gathered
	/// into one list named from_bundle; other objects are ignored.
	/// </summary>
	public void AddQuestsFromList(UnityEngine.Object[] bundledLists)
	{
		if (bundledLists != null)
		{
			List<Quest> actualQuestsInBundle = new List<Quest>();

			foreach(UnityEngine.Object obj in bundledLists)
			{
				QuestList ql = obj as QuestList;
				if (ql != null)
				{
					AddQuestsFromList(ql);
				}
				else 
				{
					Quest q = obj as Quest;
					if (q != null) 
					{
						actualQuestsInBundle.Add ( q );
					}
				}
			}

			if (actualQuestsInBundle.Count > 0)
			{
				AddQuestsFromList(actualQuestsInBundle.ToArray(), "from_bundle" );
			}
		}
	}

	private void AddQuestsFromFolder( string path )
	{
		QuestList list = QuestList.CreateFromResources(path);

		AddQuestsFromList(list);
	}

	private void AddQuestsFromList(Quest[] quests, string desiredName)
	{
		QuestList list = QuestList.CreateFromInstances(quests, desiredName);
		AddQuestsFromList(list);
	}

	public QuestList GetQuestList( Quest q )
	{
		QuestList questList = null;
		m_questLists.TryGetValue(q.UniqueID, out questList );
		return questList;
	}

	/// <summary>
	/// A disabled or null list adds nothing but still resolves children when needed and
	/// force-polls. Quests are added with skipUpdate so one poll covers the whole list. The same
	/// Quest object seen again is skipped by AddQuest and then reported here as a duplicate ID.
	/// </summary>
	private void AddQuestsFromList(QuestList list)
	{
		if (list != null && list.Enabled && list.List != null)
		{
			foreach (Quest quest in list.List)
			{
				// these returns out if we've aleady added
				AddQuest(quest, true);

				QuestList existingList;
				if (m_questLists.TryGetValue(quest.UniqueID, out existingList))
				{
					Quest q = quest;
					Quest existingQuest	= existingList.List.Find( (Quest l) => { return l != null && l.UniqueID == q.UniqueID; } );
					string message =  string.Format("Quest ID {0} already exists, Duplicate Quest name = {1}, original Quest name = {2}", q.UniqueID, quest.name, existingQuest.name);
					message += string.Format(" : list 1 = {0}, list 2 = {1}", existingList.name, list.name);
					Debug.LogWarning(message);
				} 
				else 
				{
					m_questLists.Add(quest.UniqueID, list);
				}
			}
		}

		if (!m_childrenResolved)
		{
			ResolveQuestChildren();
			m_childrenResolved = true;
		}

		Poll(true);
	}

	public bool AddQuest(Quest quest) { return AddQuest(quest, false); }

	/// <summary>
	/// Returns false for null or for an object already loaded. Otherwise it creates fresh progress,
	/// indexes the achievement, fills the new entry from storage when available and indexes every
	/// element by type. Trigger elements are initialized only if the state is still Unknown after
	/// restoring. It polls only when skipUpdate is false and the quest has triggers.
	/// </summary>
	public bool AddQuest(Quest quest, bool skipUpdate)
	{
		if (quest == null || m_questList.Contains(quest))
		{
			return false;
		}

		m_questList.Add(quest);
		m_questIndex.Add(quest.UniqueID, quest);
		m_childrenResolved = false;

		UserQuest userQuest = new UserQuest(quest);
		m_currentProgressData[quest.UniqueID] = userQuest;

		if (!string.IsNullOrEmpty(quest.SocialIdentifier))
		{
			m_achievementsIndex[quest.SocialIdentifier] = quest;
		}
		
		if (StorageInterface != null)
		{
			RestoreProgressData(quest);
		}

		bool triggersValid = true;
		// && short-circuits, so a null array is not indexed.
		triggersValid &= quest.Triggers != null && IndexQuestElements<QuestTrigger>(quest.Triggers, ref m_triggerTypeIndex);
		triggersValid &= quest.Disabler != null && IndexQuestElements<QuestTrigger>(quest.Disabler, ref m_triggerTypeIndex);

		triggersValid &= quest.CompletionRequirements != null && IndexQuestElements<QuestCompletionRequirement>(quest.CompletionRequirements, ref m_completionTypeIndex);
		triggersValid &= quest.FailRequirements != null && IndexQuestElements<QuestCompletionRequirement>(quest.FailRequirements, ref m_completionTypeIndex);

		if (userQuest.State == QuestState.Unknown)
		{
			userQuest.InitializeElements(quest.Triggers);
		}

		if ( !skipUpdate && quest.Triggers.Length > 0)
		{
			Poll(true);
		}


		return true;
	}

	public void RemoveQuest(Quest quest) { RemoveQuest(quest, false); }

	/// <summary>
	/// m_childrenResolved is cleared even when the quest is not loaded, and m_hasUpdated is set
	/// whenever the quest is not a loaded one being skipped. Removal takes progress, optionally
	/// stored data, the indexes and the element caches; m_questLists keeps its entry, and the child
	/// index is rebuilt on the next poll.
	/// </summary>
	public void RemoveQuest(Quest quest, bool clear)
	{
		m_childrenResolved = false;
		
		if (quest != null)
		{
			if (!m_questList.Contains(quest))
			{
				return;
			}

			m_currentProgressData.Remove(quest.UniqueID);
			m_previousProgressData.Remove(quest.UniqueID); 
			
			if (clear)
			{
				DeleteUserQuestData(quest);
			}
			
			m_questList.Remove(quest);
			m_questIndex.Remove(quest.UniqueID);
			m_achievementsIndex.Remove(quest.SocialIdentifier);
			RemoveQuestFromTriggersRequirementsCache(quest);
		}

		m_hasUpdated = true;
	}

	/// <summary>
	/// Null elements are skipped and make the result false; every other element is appended to the
	/// list for its runtime type, creating the list on first use.
	/// </summary>
	private bool IndexQuestElements<T>(T[] elements, ref Dictionary<Type, List<T>> cache) where T : QuestElement
	{
		bool everythingValid = true;
		for (int i = 0; i < elements.Length; ++i)
		{
			T element = elements[i];
			if (element == null)
			{
				everythingValid = false;
				continue;
			}

			List<T> triggers;
			if (!cache.TryGetValue(element.GetType(), out triggers))
			{
				triggers = new List<T>();
				cache[element.GetType()] = triggers;
			}

			triggers.Add(element);
		}

		return everythingValid;
	}

	/// <summary>
	/// Elements are removed by reference, and a type whose list becomes empty is removed from the
	/// index, so later lookups treat it as absent.
	/// </summary>
	private void RemoveQuestFromTriggersRequirementsCache(Quest q)
	{
		for (int i = 0; i < q.Triggers.Length + q.Disabler.Length; ++i)
		{
			QuestTrigger trigger = i < q.Triggers.Length ? q.Triggers[i] : q.Disabler[i - q.Triggers.Length];
			List<QuestTrigger> triggers;
			if (m_triggerTypeIndex.TryGetValue(trigger.GetType(), out triggers))
			{
				triggers.Remove(trigger);
				if (triggers.Count == 0)
				{
					m_triggerTypeIndex.Remove(trigger.GetType());
				}
			}
		}

		for (int i = 0; i < q.CompletionRequirements.Length + q.FailRequirements.Length; ++i)
		{
			QuestCompletionRequirement req = i < q.CompletionRequirements.Length ? q.CompletionRequirements[i] : q.FailRequirements[i - q.CompletionRequirements.Length];
			List<QuestCompletionRequirement> reqs;
			if (m_completionTypeIndex.TryGetValue(req.GetType(), out reqs))
			{
				reqs.Remove(req);
				if (reqs.Count == 0)
				{
					m_completionTypeIndex.Remove(req.GetType());
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds from scratch: each trigger of type QuestStateQuestTrigger with a target and
	/// TargetState Active makes its owner a child of the target. If quest B triggers on A being
	/// Active, the index holds A to [B]. Disablers and other target states are ignored.
	/// </summary>
	public void ResolveQuestChildren()
	{
		m_questChildIndex.Clear();
		foreach (Quest quest in m_questIndex.Values)
		{
			for	(int j = 0; j < quest.Triggers.Length; ++j)
			{
				QuestStateQuestTrigger t = quest.Triggers[j] as QuestStateQuestTrigger;
				if (t != null)
				{
					if (t.TargetQuest == null)
					{
						continue;
					}

					if (t.TargetState != QuestState.Active)
					{
						continue;
					}

					List<string> children;
					if (!m_questChildIndex.TryGetValue(t.TargetQuest.UniqueID, out children))
					{
						children = new List<string>();
						m_questChildIndex.Add(t.TargetQuest.UniqueID, children);
					}

					if (!children.Contains(quest.UniqueID))
					{
						children.Add(quest.UniqueID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops only current progress; snapshots and focus stay.
	/// </summary>
	public void ClearUserQuestsStatus()
	{
		m_currentProgressData.Clear();
	}

	private void InitializeProgressData(Quest quest)
	{
		UserQuest userQuest = new UserQuest(quest);
		m_currentProgressData[quest.UniqueID] = userQuest;
	}

	/// <summary>
	/// Loads asynchronously in two steps: achievement descriptions mark which progress entries have
	/// a valid achievement, then achievements sync each entry, creating progress where missing.
	/// m_synced stays false until the second callback finishes, which holds back achievement
	/// reporting in Poll; without an active, authenticated platform it stays false.
	/// </summary>
	public void SynchronizeToSocialPlatform()
	{
		if (Social.Active != null && Social.localUser.authenticated)
		{
			m_synced = false;
			Social.Active.LoadAchievementDescriptions(
			(IAchievementDescription[] achievementDescriptions) => {
				for (int i = 0; i < achievementDescriptions.Length; ++i)
				{
					Quest associatedQuest;
					if (m_achievementsIndex.TryGetValue(achievementDescriptions[i].id, out associatedQuest))
					{
						UserQuest userQuest;
						if (!m_currentProgressData.TryGetValue(associatedQuest.UniqueID, out userQuest))
						{
							userQuest = new UserQuest(associatedQuest);
							m_currentProgressData.Add(associatedQuest.UniqueID, userQuest);
						}
						userQuest.ValidAchievement = true;
					}
				}

				Social.Active.LoadAchievements(
				(IAchievement[] achievements) => {
					for (int i = 0; i < achievements.Length; ++i)
					{
						Quest associatedQuest;
						if (m_achievementsIndex.TryGetValue(achievements[i].id, out associatedQuest))
						{
							UserQuest userQuest;
							if (!m_currentProgressData.TryGetValue(associatedQuest.UniqueID, out userQuest))
							{
								userQuest = new UserQuest(associatedQuest);
								m_currentProgressData.Add(associatedQuest.UniqueID, userQuest);
							}
							userQuest.SyncWithSocialPlatform(achievements[i], associatedQuest);
						}
					}

					m_synced = true;
				});
			});
		}
		else
		{
			m_synced = false;
		}
	}
	
	/// <summary>
	/// Forces a state by marking elements and queuing the quest for the next Poll; no evaluation
	/// runs here. Inactive resets all element progress and marks disablers Complete, Active marks
	/// triggers Complete, and Complete or Failed mark the matching requirement set Complete. Remote
	/// quests on a client are left alone.
	/// </summary>
	public void SetQuestState(Quest quest, QuestState state, bool invoking = true)
	{
		if (m_networkMode == QuestManagerMode.GameClient && IsQuestRemote(quest))
		{
			return;
		}

		UserQuest user = GetUpdateableUserDataForQuest(quest);
		
		switch (state)
		{
		case QuestState.Inactive:
			for (int i = 0 ; i < quest.Triggers.Length; ++i)
			{
				user.ResetElementProgress(quest.Triggers[i].ElementID);
			}
			
			for (int i = 0 ; i < quest.Disabler.Length; ++i)
			{
				user.ResetElementProgress(quest.Disabler[i].ElementID);
				user.SetElementState(quest.Disabler[i].ElementID, UserQuest.ElementState.Complete);
			}
			
			for (int i = 0 ; i < quest.FailRequirements.Length; ++i)
			{
				user.ResetElementProgress(quest.FailRequirements[i].ElementID);
			}
			
			for (int i = 0 ; i < quest.CompletionRequirements.Length; ++i)
			{
				user.ResetElementProgress(quest.CompletionRequirements[i].ElementID);
			}
			
			m_possiblyTriggeredQuestSet.Add(user);
			m_hasUpdated = true;
			break;
		case QuestState.Active:
			for (int i = 0 ; i < quest.Triggers.Length; ++i)
			{
				user.SetElementState(quest.Triggers[i].ElementID, UserQuest.ElementState.Complete);
			}
			
			m_possiblyTriggeredQuestSet.Add(user);
			m_hasUpdated = true;
			break;
		case QuestState.Complete:
			for (int i = 0 ; i < quest.CompletionRequirements.Length; ++i)
			{
				user.SetElementState(quest.CompletionRequirements[i].ElementID, UserQuest.ElementState.Complete);
			}
			
			m_possiblyCompletedQuestSet.Add(user);
			m_hasUpdated = true;
			break;
		case QuestState.Failed:
			for (int i = 0 ; i < quest.FailRequirements.Length; ++i)
			{
				user.SetElementState(quest.FailRequirements[i].ElementID, UserQuest.ElementState.Complete);
			}
			
			m_possiblyCompletedQuestSet.Add(user);
			m_hasUpdated = true;
			break;
		}

		return;
	}

	/// <summary>
	/// Returns at once when already in the requested end state, activates the quest first when it
	/// is not Active (which replaces its progress), then marks the chosen requirement set Complete
	/// and checks right away instead of through Poll. On a change it grants rewards unless
	/// invoking, raises the event and records the change, without updating the previous snapshot.
	/// </summary>
	public void DebugCompleQuest(Quest q, bool fail, bool invoking = true)
	{
		UserQuest user = GetUpdateableUserDataForQuest(q);
		if ((user.State == QuestState.Complete && !fail) || (user.State == QuestState.Failed && fail))
		{
			return;
		}

		if (user.State !=QuestState.Active)
		{
			SetQuestActive(q);
			user = GetUpdateableUserDataForQuest(q);
		}

		foreach (QuestCompletionRequirement req in fail ? q.FailRequirements : q.CompletionRequirements)
		{
			user.SetElementState(req.ElementID, UserQuest.ElementState.Complete);
		}

		if (user.CheckRequirementsAndUpdate())
		{
			AwardRewards(q, user, invoking);
			if (DidChangeQuestStateEvent != null)
				DidChangeQuestStateEvent(m_questIndex[user.QuestID], user.State);
			m_changedQuestState.Add(user);
			m_hasUpdated = true;
		}
	}

	/// <summary>
	/// A quest that is not Active gets fresh progress with all triggers Complete and is checked
	/// immediately; no DidChangeQuestStateEvent is raised here and focus is not changed.
	/// </summary>
	public void SetQuestActive(Quest q)
	{
		UserQuest user = GetUpdateableUserDataForQuest(q);
		if (user.State != QuestState.Active)
		{
			user = new UserQuest(q);
			m_currentProgressData[q.UniqueID]= user;

			for (int i =0; i < q.Triggers.Length; ++i)
			{
				QuestTrigger t = q.Triggers[i];
				user.SetElementState(t.ElementID, UserQuest.ElementState.Complete);
			}

			user.CheckTriggersAndUpdate();

			m_hasUpdated = true;
		}
	}

	public void DebugSetParentsState(Quest q, QuestState state, bool skip_first = false, bool invoking = true)
	{

	}

	/// <summary>
	/// Null gives Unknown; a quest with no progress reports the shared empty entry's state.
	/// </summary>
	public QuestState GetQuestState(Quest quest)
	{
		if (quest == null)
			return QuestState.Unknown;
		return GetUserDataForQuest(quest.UniqueID).State;
	}

	/// <summary>
	/// Unknown for null or when no snapshot has been kept.
	/// </summary>
	public QuestState GetQuestStoredState(Quest quest)
	{
		if (quest == null)
			return QuestState.Unknown;
		UserQuest user;
		if (m_previousProgressData.TryGetValue(quest.UniqueID, out user))   
		{
			return user.State;
		} else {
			return QuestState.Unknown;
		}
	}
	
	#region states

	/// <summary>
	/// Activates the manager's GameObject before starting the social sync, then exits at once
	/// without waiting for its callbacks.
	/// </summary>
	public class state_Syncronize : HSM.State<QuestManager> {
		public override void StateEnter ()
		{
			MonoSingleton<QuestManager>.Instance.gameObject.SetActive(true);
			MonoSingleton<QuestManager>.Instance.SynchronizeToSocialPlatform();

			StateRequestExit(0);
		}
	}

    /// <summary>
    /// Entry point 0 resumes automatic polling and any other pauses it; exit 0 means running and
    /// exit 1 means paused.
    /// </summary>
    public class state_SetUpdateState : HSM.State<QuestManager>
    {
        public override void StateEnter()
        {
            switch(OwnerState.EntryPoint)
            {
                case 0:
                    Instance.Paused = false;
                    break;
                default : 
                    Instance.Paused = true;
					break;
            }

            if (Instance.Paused)
            {
                StateRequestExit(1);
            }
            else 
            {
                StateRequestExit(0);
            }
        }
    }

    /// <summary>
    /// Resets the focused quest and its children, then exits.
    /// </summary>
    public class state_ResetPerSessionData : HSM.State<QuestManager>
    {
        public override void StateEnter()
        {
            MonoSingleton<QuestManager>.Instance.ResetSession();

            StateRequestExit(0);
        }
    }

	/// <summary>
	/// Entry point 0 selects Local, 1 host and 2 client; host and client both load the quest list
	/// at the resource path held in the static state QuestList, so both sides build the same hash
	/// index when they share that setting. Any other entry point leaves the mode unchanged.
	/// </summary>
	public class state_SetNetworkMode : HSM.State<QuestManager>
	{
		public override void StateEnter()
		{
			switch(OwnerState.EntryPoint)
			{
				case 0:
	                Instance.SetNetworkMode(QuestManagerMode.Local, null);
					break;
				case 1:
					string path = GetStaticState("QuestList");
					QuestList localQuests = QuestList.CreateFromResources(path);
					Instance.SetNetworkMode(QuestManagerMode.GameHost, localQuests);
					
					break;
				case 2:
					string serverclientpath = GetStaticState("QuestList");
					QuestList serverQuests = QuestList.CreateFromResources(serverclientpath);
					Instance.SetNetworkMode(QuestManagerMode.GameClient, serverQuests);

					break;
			}

			StateRequestExit(0);
		}
	}
	#endregion
}
