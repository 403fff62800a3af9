/*
 * Lifecycle and messaging contract for state logic: load, enter, per-phase updates, exit, binding
 * and message handling.
 */
namespace HSM
{
	public interface IState
	{
		void StateLoaded();
		void StateEnter();
		void StateUpdate();
		void StateFixedUpdate();
		void StateLateUpdate();
		bool StateExit();

		void BindToState(IHSMState state);
		bool OnHandleMessage(string msg, object data);
	}
}
