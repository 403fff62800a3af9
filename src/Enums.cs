/// <summary>
/// Quest state
/// </summary>
public enum QuestState
{
    /// <summary>
    /// Unknown is -1 so that Inactive stays 0, the default of an unset QuestState.
    /// </summary>
    Unknown = -1,
	Inactive = 0,
	Active,
	Complete,
	Rewarded,
	Failed,
}

/// <summary>
/// Quest manager mode
/// </summary>
public enum QuestManagerMode
{
	// In Sub app or Unique
	Local,

	// In Arena App
	GameHost,

	// In Arena App
	GameClient
}
