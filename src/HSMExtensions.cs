/*
 * Extension methods that run a hierarchical state machine over IHSMState nodes. StateEnter records
 * an entry context and moves a state toward Active through loading; reaching Active runs its enter
 * callback and fires its entry links into child states. Each frame the update methods recurse down
 * ActiveStates, and UpdateTransitions exits children that requested an exit and enters whatever
 * their exit links point to. StateExit tears down children before their parent, and load, unload
 * and logic binding walk InnerStates. Each state's TempStates list is a scratch copy of
 * ActiveStates, so that list can change while it is being walked.
 */
using System;
using System.Collections.Generic;
using HSM;
using UnityEngine;

// Helpers and Static Methods and Member Variables ---------------------------

public static partial class HSMExtensions {


    #region Predicates

    /// <summary>
    /// Built once as a static field and passed to List.Exists to ask whether any active child has a
    /// transition pending.
    /// </summary>
    static Predicate<IHSMState> s_isTransitionPending = sr => sr.TransitionPending;

    #endregion

    #region Change State ---------------------------------------------------------
    /// <summary>
    /// Clears run-time bookkeeping on this state and, recursively, on every state in InnerStates.
    /// InnerState is assigned directly rather than through SetInternalState, so no deactivation or
    /// enter logic runs.
    /// </summary>
    public static void StateReset(this IHSMState state)
    {
        state.TempStates.Clear();
        state.ActiveStates.Clear();
        state.PendingExitPoint = null;
        state.InnerState = InnerState.Inactive;
        state.PendingExitPoint = null;
        state.ExitData = null;
        state.LastExitPoint = null;
        state.EntryContext = null;
        for (int i = 0; i < state.InnerStates.Count; ++i)
        {
            StateReset(state.InnerStates[i]);
        }
    }
    /// <summary>
    /// Null when the state has no loadable.
    /// </summary>
    public static GameObject InstantiatedLogicRoot(this IHSMState state)
    {
        return (state.Loadable != null) ? state.Loadable.InstantiatedLogicRoot : null;
    }

	/// <summary>
	/// Reuses the proxy child named after the scene under the scene proxy root, so states sharing
	/// one scene share one clone.
	/// </summary>
	public static void CreateSceneProxyRootIfNecessary(this IHSMState state)
    {
        // States without a scene reference are left untouched.
        if (state.SceneReference != null)
        {
			Transform proxyInstance = state.Context.m_sceneProxyRoot.FindChild(state.SceneReference.SceneData.SceneName);
			// Only the first state for a scene name clones the referenced object. The clone is
			// parented under the proxy root and named after the scene, so later lookups by that
			// name find it.
			if( proxyInstance == null )
			{
                GameObject sceneClone = UnityEngine.Object.Instantiate(state.SceneReference.gameObject) as GameObject;
                proxyInstance = sceneClone.transform;
                proxyInstance.name = state.SceneReference.SceneData.SceneName;
                proxyInstance.parent = state.Context.m_sceneProxyRoot;
            }

			// From here on the state's scene reference points at the proxy's component, not the
			// object it originally named.
			state.SceneReference = proxyInstance.GetComponent<SceneBundleProxy>();
		}
	}

    /// <summary>
    /// Loads each direct child. With recursive true, TriggerExternalLoad calls back into this
    /// method, so the whole subtree is loaded.
    /// </summary>
    public static void LoadChildStates(this IHSMState state, bool recursive)
    {
        for (int i = 0; i < state.InnerStates.Count; ++i)
        {
            TriggerExternalLoad(state.InnerStates[i], recursive);
        }
    }

    /// <summary>
    /// Mirror of LoadChildStates; with recursive true the whole subtree is unloaded through
    /// TriggerExternalUnload.
    /// </summary>
    public static void UnloadChildStates(this IHSMState state, bool recursive)
    {
        for (int i = 0; i < state.InnerStates.Count; ++i)
        {
            TriggerExternalUnload(state.InnerStates[i], recursive);
        }
    }

    /// <summary>
    /// The flag is set before loading starts because OnSceneLoaded reads it and then stops at
    /// Loaded instead of going on to Active.
    /// </summary>
    public static void TriggerExternalLoad(this IHSMState state, bool recursive)
    {
        state.LoadedExternally = true;

        //Load the scene
        LoadInnerScene(state);

        if (recursive)
        {
            LoadChildStates(state, recursive);
        }
    }

    /// <summary>
    /// Clearing the flag means a later StateEnter takes the normal loading path in
    /// AdvanceToActiveState instead of activating at once.
    /// </summary>
    public static void TriggerExternalUnload(this IHSMState state, bool recursive)
    {
        state.LoadedExternally = false;

        //Unload the state scene
        UnloadInnerScene(state);

        if (recursive)
        {
            UnloadChildStates(state, recursive);
        }
    }

    public static void UnloadInnerScene(this IHSMState state)
    {
        //Release the scene and deactivate
        if (state.Loadable != null)
        {
            state.Loadable.Unload();
        }
        // The state ends Inactive even when it has no loadable.
        SetInternalState(state, InnerState.Inactive);
    }

    /// <summary>
    /// Repeat calls with the current state do nothing, so enter logic cannot run twice. Only the
    /// change into Active has side effects: it activates the loadable, invokes the enter callback
    /// and fires entry links. Those steps require a non-null Loadable, and an EntryContext set by
    /// StateEnter.
    /// </summary>
    public static void SetInternalState(this IHSMState state, InnerState newState)
    {
        if (state.InnerState != newState)
        {
            state.InnerState = newState;
            if (state.InnerState == InnerState.Active)
            {
                //NOW bind
                state.Loadable.BindExclusiveAndActivate();

                //because loading is delayed, we must call it again
                if (state.Methods.StateEnter != null)
                {
                    // Throughout this file the logic is bound to the state just before each
                    // callback is invoked, so the callback runs against that state.
                    state.StateLogic.BindToState(state);
                    state.Methods.StateEnter.Invoke();
                }
                InvokeEntryTransitions(state);
            }
        }
    }

    /// <summary>
    /// Completion handler for loading. An externally loaded state waits at Loaded until it is
    /// entered; any other state was entered already, so it goes straight to Active and runs its
    /// enter logic. The parameters are not used.
    /// </summary>
    public static void OnSceneLoaded(this IHSMState state, GameObject sceneRoot, params object[] parameters)
    {
        SetInternalState(state, state.LoadedExternally ? InnerState.Loaded : InnerState.Active);
    }

    #endregion

    #region State Flow -------------------------------------------------

    /// <summary>
    /// Every link from the entry point the state was entered on is followed: its destination is
    /// added to ActiveStates and entered at the linked point with the entry data. An entry point
    /// with two links therefore starts two children side by side. A non-recursive pass then
    /// resolves children that requested an exit during their own enter.
    /// </summary>
    public static void InvokeEntryTransitions(this IHSMState state)
    {
        int numLinks = state.GetNumEntryLinks(state.EntryContext.EntryPoint);
        for (int i = 0; i < numLinks; ++i)
        {
            int destPoint = state.GetEntryDestPoint(state.EntryContext.EntryPoint, i);
            IHSMState targetState = state.GetEntryDestState(state.EntryContext.EntryPoint, i);
            state.ActiveStates.Add(targetState);

            StateEnter(targetState, destPoint, state.EntryContext.EntryData);
        }

        UpdateTransitions(state, false);
    }

    /// <summary>
    /// With recursive true, descendants are resolved first. A grandchild exiting into its parent
    /// makes that parent request an exit, so this level sees the request in the same call.
    /// </summary>
    public static void UpdateTransitions(this IHSMState state, bool recursive)
    {
        if (state.ActiveStates.Count <= 0)
        {
            return;
        }

        if (recursive)
        {
            for (int i = 0; i < state.ActiveStates.Count; ++i)
            {
                UpdateTransitions(state.ActiveStates[i], recursive);
            }
        }

        // The loop repeats until no active child is pending, because entering a destination can
        // produce new requests. Each pass walks a snapshot, since DoExitLogic removes and adds
        // entries in ActiveStates.
        bool processTransitions = state.ActiveStates.Exists(s_isTransitionPending);
        while (processTransitions)
        {
            state.TempStates.Clear();
            state.TempStates.AddRange(state.ActiveStates);

            for (int i = 0; i < state.TempStates.Count; ++i)
            {
                IHSMState targetState = state.TempStates[i];

                if (targetState.TransitionPending)
                {
                    // A pending point is usable only below ExitCount. For example, with ExitCount
                    // 2, points 0 and 1 are followed, and a pending point of 2 is cleared by the
                    // branch below.
                    bool targetHasValidExitPoint =
                        targetState.PendingExitPoint != null &&
                        targetState.ExitCount > targetState.PendingExitPoint.Value;

                    // If the target is ready to exit and successfully exited
                    if (targetHasValidExitPoint && targetState.StateExit())
                    {
                        // A child whose StateExit returns false still has unfinished children. It
                        // stops the loop for this call but keeps its request, so a later call
                        // retries it.
                        DoExitLogic(state, targetState);
                    }
					else if(!targetHasValidExitPoint)
					{
						// don't spin forever when we hit our pendingExitPoint on a state with no outgoing links
						targetState.PendingExitPoint = null;
					}
					else
					{
                        // We have some states in an invalid state!
                        processTransitions = false;
                    }
                }
            }

            // After one failed exit the loop ends even if other children are still pending.
            processTransitions = processTransitions ? state.ActiveStates.Exists(s_isTransitionPending) : processTransitions;
        }
    }

    /// <summary>
    /// The pending point moves to LastExitPoint and the child leaves ActiveStates before its links
    /// are followed. A link back to the same child therefore re-adds it once rather than twice, and
    /// then re-enters it. Null destinations are skipped; with zero links the child simply ends
    /// while its siblings run on.
    /// </summary>
    public static void DoExitLogic(this IHSMState state, IHSMState targetState)
    {
        // Clear the exit point so that in future cycles
        // we cannot possibly trigger the wrong transition
        // by having different exit priority
        targetState.LastExitPoint = targetState.PendingExitPoint;
        targetState.PendingExitPoint = null;

        state.ActiveStates.Remove(targetState);

        // Now attempt to find a new transition.
        int numLinks = targetState.GetNumExitLinks(targetState.LastExitPoint.Value);
        for (int i = 0; i < numLinks; ++i)
        {
            IHSMState destState = targetState.GetExitDestState(targetState.LastExitPoint.Value, i);
            int destPoint = targetState.GetExitDestPoint(targetState.LastExitPoint.Value, i);

            if (destState == state)
            {
                // Triggering the exit link into the owning state actually
                // triggers the exit of the owning state. It assumes the owning
                // state is in a valid exit state, and will be evaulated by our
                // parent when it is its turn.
                state.RequestExit(destPoint);
            }
            else if (destState != null)
            {
                state.ActiveStates.Add(destState);

                StateEnter(destState, destPoint, targetState.ExitData);
            }
        }
    }

    #endregion

    #region State Logic Binding --------------------------------------------------

    /// <summary>
    /// Gathers components under root, inactive ones included, and keeps the first IState component
    /// found for each concrete type; later components of a duplicate type are never bound.
    /// </summary>
    public static void FindLogic(this IHSMState state, Transform root)
    {
        Component[] components = root.GetComponentsInChildren<Component>(true);

        var concreteStates = new Dictionary<Type, Component>();

        // find all types that derive from HSM.IState using component list
        foreach (var c in components)
        {
            if (c is HSM.IState && !concreteStates.ContainsKey(c.GetType()))
            {
                concreteStates.Add(c.GetType(), c);
            }
        }
        FindLogic(state, concreteStates);
    }

    /// <summary>
    /// Only states with no StateLogic get one, from the first source that applies: a component
    /// matching LogicReference's type, a component of LogicType, or a new LogicType object built
    /// with its parameterless constructor. Component logic found this way has its GameObject
    /// deactivated. The method recurses into all inner states, bound or not.
    /// </summary>
    public static void FindLogic(this IHSMState state, Dictionary<Type, Component> concreteStates)
    {
        if (state.StateLogic == null)
        {
            if (state.LogicReference != null)
            {
                Component reference = null;
                if (concreteStates.TryGetValue(state.LogicReference.GetType(), out reference))
                {
                    state.StateLogic = reference as HSM.IState;
                }
            }
            else if (state.LogicType != null && state.IsComponent == true)
            {
                Component reference = null;
                if (concreteStates.TryGetValue(state.LogicType, out reference))
                {
                    state.StateLogic = reference as HSM.IState;
                }
            }
            else if (state.LogicType != null)
            {
                // Passing null to ConstructorInfo.Invoke calls a parameterless constructor; the as
                // cast leaves StateLogic null if the result is not an IState.
                state.StateLogic = state.Constructor.Invoke(null) as IState;
            }
            
            if (state.StateLogic is Component)
            {
                ((Component)state.StateLogic).gameObject.SetActive(false);
            }
        }

        foreach (IHSMState innerstate in state.InnerStates)
        {
            FindLogic(innerstate, concreteStates);
        }
    }

    /// <summary>
    /// Clears StateLogic on this state and its inner states when the logic component sits anywhere
    /// below root. The loaders call it before destroying a root, so destroyed logic is not left
    /// assigned. Because the walk tests each transform's parent against root, logic on root itself
    /// is not matched.
    /// </summary>
    public static void UnBindStateLogic(this IHSMState state, Transform root)
    {
        if (state.StateLogic != null && state.StateLogic is Component)
        {
            Transform parentCheck = ((Component)state.StateLogic).transform;
            while (parentCheck != null)
            {
                if(parentCheck.parent == root)
                {
                    state.StateLogic = null;
                    break;
                }
                parentCheck = parentCheck.parent;
            }
        }

        foreach (IHSMState innerstate in state.InnerStates)
        {
            UnBindStateLogic(innerstate, root);
        }
    }

    #endregion
    #region State Lifecycle Methods -------------------------------------------

    /// <summary>
    /// The context is stored first because activation reads EntryContext when it fires entry links.
    /// </summary>
    public static void StateEnter(this IHSMState state, int entryPoint, object[] data)
    {
        state.EntryContext = new EntryContext(entryPoint, data);

        AdvanceToActiveState(state);
    }

    /// <summary>
    /// There are three paths. A state loaded externally activates at once. A state with
    /// LoadStatesOnEnter starts loading its whole subtree and then waits; the update methods poll
    /// GetChildrenLoaded and load its own scene when the subtree is ready. Any other state loads
    /// its scene, and OnSceneLoaded makes it Active.
    /// </summary>
    public static void AdvanceToActiveState(this IHSMState state)
    {
        if (state.LoadedExternally)
        {
            SetInternalState(state, InnerState.Active);
        }
        else if (state.LoadStatesOnEnter == true)
        {
            // Signal our child states to all start loading.
            LoadChildStates(state, true);

            SetInternalState(state, InnerState.WaitingForChildrenToLoad);
        }
        else
        {
            LoadInnerScene(state);
        }
    }

    /// <summary>
    /// Returns true when the request is now pending. Out-of-range points are refused, as are
    /// requests from a state its parent does not list as active. Without a priority list the first
    /// request wins, and repeating the same point returns true without replacing the data.
    /// </summary>
    public static bool RequestExit(this IHSMState state, int exitPoint, params object[] data)
    {
        if (exitPoint < 0 || exitPoint >= state.ExitCount)
        {
            return false;
        }
        else if (state.ParentState != null &&
			state.ParentState.ActiveStates.Contains(state) == false)
		{
			return false;
		}
        else if (state.PendingExitPoint == null)
        {
            state.ExitData = data;
            state.PendingExitPoint = exitPoint;
            return true;
        }
        else if (state.ExitPriority != null && state.ExitPriority.Count > 0)
        {
            // Wrap things up in this as the priorty method lets us
            // set new, overriding exit points in subsequent cycles during transitions
            int pendingIndex = state.ExitPriority.IndexOf(state.ExitAliases[state.PendingExitPoint.Value]);
            // A lower index means a higher priority. With priority [A, B], a pending B replaced by
            // a request for A succeeds, while a pending A refuses B. An exit whose alias is absent
            // from the list can never replace another.
            int currentIndex = state.ExitPriority.IndexOf(state.ExitAliases[exitPoint]);

            // All exits are not always prioritized,
            // We must take special care when programming in priority:
            // - Ensure max depth is Root->Active->Inactive->Active->Exiting
            // - The last exit, which never gets triggered via normal flow should be placed at the end of the list
            if (currentIndex >= 0)
            {
                // The current update order was not assigned in the list
                // - OR -
                // The current exit point we wish to reassign has a higher priority
                if (pendingIndex == -1 || currentIndex < pendingIndex)
                {
                    state.ExitData = data;
                    state.PendingExitPoint = exitPoint;
                    return true;
                }
            }

            return false;
        }
        else if (state.PendingExitPoint.Value == exitPoint)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unknown names log an error and return false instead of throwing.
    /// </summary>
    public static bool RequestExit(this IHSMState state, string exitName, params object[] data)
    {
        if (state.ExitNameLookup.ContainsKey(exitName))
        {
            return RequestExit(state, state.ExitNameLookup[exitName], data);
        }
        else
        {
            Debug.LogError(string.Format("[HSM CODE ERROR] Invalid exit \"{0}\" requested by state \"{1}\"", exitName, state.name));
            return false;
        }
    }

    /// <summary>
    /// While the state waits for its children, each update checks whether they have finished
    /// loading and then loads its own scene. The update callback runs even while an exit is
    /// pending. Children are updated only when the Normal flag is set.
    /// </summary>
    public static void StateUpdate(this IHSMState state)
    {
        if (state.InnerState == InnerState.WaitingForChildrenToLoad &&
            state.GetChildrenLoaded())
        {
            LoadInnerScene(state);
        }

        if (state.Methods.StateUpdate != null)
        {
            state.StateLogic.BindToState(state);
            state.Methods.StateUpdate.Invoke();
        }

        if ((state.UpdateFlags & HSMUpdateFlags.Normal) != 0)
        {
            for (int i = 0; i < state.ActiveStates.Count; ++i)
            {
                IHSMState innerState = state.ActiveStates[i];
                innerState.StateUpdate();
            }
        }
    }

    public static void StateFixedUpdate(this IHSMState state)
    {
        if (state.InnerState == InnerState.WaitingForChildrenToLoad &&
            state.GetChildrenLoaded())
        {
            LoadInnerScene(state);
        }

        // Unlike the normal and late updates, fixed updates skip both the callback and the
        // children while an exit is pending.
        if (!state.TransitionPending && state.Methods.StateFixedUpdate != null)
        {
            state.StateLogic.BindToState(state);
            state.Methods.StateFixedUpdate.Invoke();
        }

        if ((state.UpdateFlags & HSMUpdateFlags.Fixed) != 0 &&
            !state.TransitionPending)
        {
            for (int i = 0; i < state.ActiveStates.Count; ++i)
            {
                IHSMState innerState = state.ActiveStates[i];
                innerState.StateFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Only recurses into children; no callback or flag is involved.
    /// </summary>
    public static void StateRenderUpdate(this IHSMState state)
    {
        for (int i = 0; i < state.ActiveStates.Count; ++i)
        {
            IHSMState innerState = state.ActiveStates[i];
            innerState.StateRenderUpdate();
        }
    }

    /// <summary>
    /// Same order as StateUpdate, gated by the Late flag.
    /// </summary>
    public static void StateLateUpdate(this IHSMState state)
    {
        if (state.InnerState == InnerState.WaitingForChildrenToLoad &&
            state.GetChildrenLoaded())
        {
            LoadInnerScene(state);
        }

        if (state.Methods.StateLateUpdate != null)
        {
            state.StateLogic.BindToState(state);
            state.Methods.StateLateUpdate.Invoke();
        }

        if ((state.UpdateFlags & HSMUpdateFlags.Late) != 0)
        {
            for (int i = 0; i < state.ActiveStates.Count; ++i)
            {
                IHSMState innerState = state.ActiveStates[i];
                innerState.StateLateUpdate();
            }
        }
    }

    /// <summary>
    /// Exits children depth first and removes each one that finishes, stepping the index back so
    /// the next child is not skipped. For example, with [A, B], A exits and is removed, then B is
    /// checked at index 0. If any child is still busy, the state's own exit callback does not run
    /// and false is returned. Children already removed stay removed, so progress carries over to
    /// the next attempt.
    /// </summary>
    public static bool StateExit(this IHSMState state)
    {
        bool childrenCompleted = true;
        for (int i = 0; i < state.ActiveStates.Count; ++i)
        {
            IHSMState innerState = state.ActiveStates[i];
            if (!innerState.StateExit())
            {
                childrenCompleted = false;
            }
            else
            {
                state.ActiveStates.Remove(innerState);
                --i;
            }
        }

        if (childrenCompleted && state.Methods.StateExit != null)
        {
            state.StateLogic.BindToState(state);
            state.Methods.StateExit.Invoke();
        }
        if (childrenCompleted)
        {
            state.ReturnToInactiveState();
            state.EntryContext = null;
        }

        return childrenCompleted;
    }

    /// <summary>
    /// A state that is not loaded externally unloads its scene, and also its subtree if loading
    /// happened on enter, which mirrors AdvanceToActiveState. An externally loaded state stays
    /// loaded and only deactivates back to Loaded.
    /// </summary>
    public static void ReturnToInactiveState(this IHSMState state)
    {
        if (!state.LoadedExternally)
        {
            UnloadInnerScene(state);
            if (state.LoadStatesOnEnter)
            {
                UnloadChildStates(state, true);
            }
        }
        else
        {
            state.Loadable.ReleaseAndDeactivate();
            SetInternalState(state, InnerState.Loaded);
        }
    }

    #endregion

    #region HSM Utilities ----------------------------------------------------
    /// <summary>
    /// Loaded and Active both count. With considerChildren, GetChildrenLoaded calls GetLoaded(true)
    /// on each inner state, so the whole subtree must be loaded; a state with no inner states
    /// passes.
    /// </summary>
    public static bool GetLoaded(this IHSMState state, bool considerChildren)
    {
        return (state.InnerState == InnerState.Loaded || state.InnerState == InnerState.Active) &&
                 (!considerChildren || state.GetChildrenLoaded());
    }

    public static bool GetChildrenLoaded(this IHSMState state)
    {
        return !state.InnerStates.Exists(s => !s.GetLoaded(true));
    }

    /// <summary>
    /// Active children get the message first, depth first, and the first one that returns true ends
    /// the search. Otherwise this state's own logic decides. The loop walks a copy, so ActiveStates
    /// may change while handlers run.
    /// </summary>
    public static bool ProcessMessage(this IHSMState state, string msg, object data)
    {
        state.TempStates.Clear();
        state.TempStates.AddRange(state.ActiveStates);

        foreach(IHSMState subState in state.TempStates)
        {
            if(subState.ProcessMessage(msg, data) == true)
            {
                return (true);
            }
        }

        if(state.StateLogic != null)
        {
            return (state.StateLogic.OnHandleMessage(msg, data));
        }

        return (false);
    }

    /// <summary>
    /// Unknown names give 0, with no error logged.
    /// </summary>
    public static int NumExitLinks(this IHSMState state, string exitName)
    {
        if (state.ExitNameLookup.ContainsKey(exitName))
        {
            int index = state.ExitNameLookup[exitName];
            return state.GetNumExitLinks(index);
        }

        return 0;
    }

    #endregion
}
