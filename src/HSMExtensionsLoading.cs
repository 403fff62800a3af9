using UnityEngine;

public static partial class HSMExtensions {

    /// <summary>
    /// Loads the state's content; once it is there OnSceneLoaded moves the state on.
    /// </summary>
    public static void LoadInnerScene(this IHSMState state)
    {
        SetInternalState(state, InnerState.Loading);
        state.Loadable.Load((GameObject sceneRoot, object[] parameters) => OnSceneLoaded(state, sceneRoot, parameters));
    }
}
