/// <summary>
/// Allows custom quest data source creation, simply wire this up and implement ClearPerFrameData
/// and mark it on your quest scene config object. Implement the HasUpdated flag when you receive
/// a game event specific to this data source (but don't spam called it once per frame only), and
/// if your event is being a bit spammy, flag a TimedUpdateCache refresh
/// </summary>
public interface IQuestDataSource
{
	// Quick flag that we can use to skip clearing/checking for events (useful for updates that
	// can happen when no local player is spawned)
	bool HasUpdated { get; }

	// Clears data collected from frame (events, etc...)
	void ClearPerFrameData();
}
