/// <summary>
/// Screen based modal instance interface
/// </summary>
public interface IScreenModalInstance
{
	object ProvidedShowData { get; }

	/// <summary>
	/// These are write-only: transitions are injected here and are never read back through this
	/// interface.
	/// </summary>
	ITransitionInterface TransitionOnInterface { set; }
	ITransitionInterface TransitionOffInterface { set; }

	// Visual component of modal instance
	void Dismiss(object dismissData);
}
