using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interface Implemented By Hit Test Handling Class
/// </summary>
public interface IHitTarget
{
	/// <summary>
	/// Perform a Hit Test to the point
	/// </summary>
	object HitTest(Vector2 pos);

	/// <summary>
	/// Find overlapped (HIT) elements
	/// </summary>
	List<object> FindOverlaps(Rect rect);
}
