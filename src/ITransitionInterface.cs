/// <summary>
/// Transition contract: call BeginTransition, then poll IsDone until it reports completion.
/// </summary>
public interface ITransitionInterface
{
	void BeginTransition();
	bool IsDone();
}
