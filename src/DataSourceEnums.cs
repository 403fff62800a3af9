/// <summary>
/// This describes how we should use the value of the count specified in the
/// quest initialization parameters 
/// </summary>
public enum DataSourceTrackerMode
{
	// The count specified should be the current value of the quest out of total ie
	// 15/30 for example
	CurrentQuantity,

	// The count specified should be the total quantity but we are still tracking 
	// current in total ie 1300 total but I need to cast 130 of them
	TotalQuantity,

	// Used for tracking the quantity of some event like kills or something that occurs
	// per frame, not a long term total but a per frame value
	FrameQuantity
}

/// <summary>
/// Targeting mode, meant to be used for sorting data sources by player index or
/// by generic single player mode independent of the actual main player
/// </summary>
public enum DataSourceTargetMode
{
	// Any player mode (even those outside of current game instance)
	AnyPlayer = -1,

	// The player who is in the single instance of the game
	MainPlayer,

	// Target whatever the player index is
	SpecificIndex
}
