/// <summary>
/// PreResetController is called before ResetController, so controllers can prepare before the reset
/// itself.
/// </summary>
public interface IResettableController
{
	/// <summary>
	/// Called prior to the reset of a controller
	/// </summary>
	void PreResetController();

	/// <summary>
	/// Called when we should reset the controller
	/// </summary>
	void ResetController();
}
