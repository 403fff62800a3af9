using UnityEngine;

/// <summary>
/// Common interface to be returned from all Modal System classes for pop ups
/// </summary>
public interface IClientModalInstance
{
	/// <summary>
	/// This is typed as object, so callers must cast to the type they passed at dismissal.
	/// </summary>
	object ProvidedDismissData { get; }
	ModalSystem.ModalState State { get; }
	Canvas Canvas { get; }
}
