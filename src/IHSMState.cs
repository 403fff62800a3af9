/*
 * Declares the contract for a node in a hierarchical state machine, along with a load-lifecycle
 * enum and a state pairing struct. Each IHSMState points to its parent and keeps lists of inner,
 * active and temporary child states, so the tree is walked through these references. Entry and
 * exit points are int indexes, with string-to-int lookup dictionaries and per-point link queries
 * that return destination points and states.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Stages run from Inactive through WaitingForChildrenToLoad and Loading to Loaded and Active.
/// </summary>
public enum InnerState
{
    Inactive,
    WaitingForChildrenToLoad,
    Loading,
    Loaded,
    Active
}

/// <summary>
/// Holds an HSMState together with its HSMStateRef; being a struct, it is copied on assignment.
/// </summary>
public struct HSMRefPair
{
    public HSMState m_state;
    public HSMStateRef m_stateRef;
} 

public interface IHSMState {
	//HSMState Properties
	string name {get; set;}
    InnerState InnerState { get; set; }
    HSM.IState StateLogic { get; set; }
    SceneBundleProxy SceneReference { get; set; }
    HSMContext Context { get; }
    Type LogicType { get; }
    MonoBehaviour LogicReference { get; set; }
    
    IHSMState ParentState { get; }
    List<IHSMState> TempStates { get; }
    List<IHSMState> InnerStates { get; }
    List<IHSMState> ActiveStates { get; }

    List<HSMDataPair> StaticState { get; }

    int UpdatePriority { get; }
    bool TransitionPending { get; }

    /// <summary>
    /// Null means no point is set here.
    /// </summary>
    int? EntryPoint { get; }
    int? PendingExitPoint { get; set; }
    object[] EntryData { get; }
    int? LastExitPoint { get; set; }

    List<string> EntryAliases { get; }
    List<string> ExitAliases { get; }
    int ExitCount { get; }

    HSMLoadableBase Loadable { get; }
    object DataContext { get; set; }
    bool LoadedExternally { get; set; }
    EntryContext EntryContext { get; set; }
    object[] ExitData { get; set; }

    List<string> ExitPriority { get; }
    Dictionary<string, int> EntryNameLookup { get; }
    Dictionary<string, int> ExitNameLookup { get; }
    bool LoadStatesOnEnter { get; }

    bool IsComponent { get; }
    System.Reflection.ConstructorInfo Constructor { get; }
    HSMStateMethods Methods { get; }
    HSMUpdateFlags UpdateFlags { get; }
    
    int GetNumEntryLinks (int sourcePoint);
    int GetEntryDestPoint (int sourcePoint, int link);
    IHSMState GetEntryDestState (int sourcePoint, int link);

    int GetNumExitLinks (int sourcePoint);
    int GetExitDestPoint (int sourcePoint, int link);
    IHSMState GetExitDestState(int sourcePoint, int link);
}
