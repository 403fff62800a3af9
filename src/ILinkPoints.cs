using System.Collections.Generic;

/// <summary>
/// Link points interface, implemented by the link lines
/// </summary>
public interface ILinkPoints
{
	/// <summary>
	/// Entry points
	/// </summary>
	List<Drawable> EntryLinkPoints { get; set; }

	/// <summary>
	/// Exit points
	/// </summary>
	List<Drawable> ExitLinkPoints { get; set; }
}
