/*
 * The runtime node of a state tree, built recursively from HSMState assets. Each constructor
 * chooses a loadable from the state's logic or scene reference and creates a child node for every
 * reference with an asset. It then turns entry and exit links into arrays of destination nodes
 * indexed by link point, and finally sorts the children by update priority. Assigning StateLogic
 * records which hooks are overridden and ORs the matching update flags into this node and, through
 * the UpdateFlags setter, into every ancestor. UnrollHSM builds the whole tree from a root asset
 * and then looks up logic from the controller root.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class HSMStateRT : IHSMState {

    public HSMState State;
    public HSMStateRef StateRef;

    private HSMLoadableBase m_loadable;
    private HSMContext m_hsmContext;

    #region Accessors
    /// <summary>
    /// The setter ignores its value; the name always comes from the asset.
    /// </summary>
    public string name { get { return State.name; } set {} }

    public InnerState InnerState { get; set; }

    private HSM.IState m_stateLogic;

    private MonoBehaviour m_logicReference;

    /// <summary>
    /// Entry point 0 with no data until the EntryContext setter replaces it.
    /// </summary>
    private EntryContext m_entryContext = new EntryContext(0, null);
    #endregion

    #region Unrolling
    #region Constructor
    public HSMStateRT(HSMState state, HSMContext context) {
        State = state;
        m_hsmContext = context;
        SceneReference = State.SceneReference;
        LogicReference = state.LogicReference;

        InnerStates = new List<IHSMState>();
        ActiveStates = new List<IHSMState>();
        
        // Starts with no hooks bound; the StateLogic setter replaces this object.
        m_methods = new HSMStateMethods(null);

        state.BuildPointLookup();

        this.CreateSceneProxyRootIfNecessary();

        m_loadable = null;

        // Logic takes precedence over a scene reference. A state with neither, or with a load
        // behaviour not listed, gets an empty loadable.
        if (state.LogicReference != null || state.LogicType != null) {
            m_loadable = new HSMLoadableLogic(this, LogicReference);
        }
        else if (state.SceneReference != null) {
            switch (state.LoadBehaviour) {
                case HSMState.SceneLoadBehaviour.Default:
                    m_loadable = new HSMLoadableSceneSingle(this, SceneReference);
                    break;
                case HSMState.SceneLoadBehaviour.Clone:
                    m_loadable = new HSMLoadableSceneClone(this, SceneReference);
                    break;
                case HSMState.SceneLoadBehaviour.Share:
                    m_loadable = new HSMLoadableSceneShared(this, SceneReference);
                    break;
                default:
                    m_loadable = new HSMLoadableEmpty(this);
                    break;
            }
        }
        else {
            m_loadable = new HSMLoadableEmpty(this);
        }

        // Unroll recurses through the child constructors, so the whole subtree exists before the
        // entry links below search InnerStates.
        Unroll(context);

        TempStates = new List<IHSMState>(InnerStates.Count);
        BuildRuntimeEntryLinks();
        // Ascending priority, and the root counts as 0 because it has no StateRef. Links hold node
        // references rather than indices, so sorting after they are built leaves them valid.
        InnerStates.Sort( (child1, child2) => {
            return child1.UpdatePriority.CompareTo(child2.UpdatePriority);
        });
    }

    public List<IHSMState> TempStates { get; private set; }
    public List<IHSMState> ActiveStates { get; private set; }
    public List<IHSMState> InnerStates { get; private set; }

    public List<HSMDataPair> StaticState { get; private set; }
    #endregion

    private HSMUpdateFlags m_updateFlags;

    /// <summary>
    /// Setting a node's flags ORs them into its parent, whose setter does the same, so each
    /// ancestor's flags include every flag set below it.
    /// </summary>
    public HSMUpdateFlags UpdateFlags {
        get { return m_updateFlags; }
        set {
            m_updateFlags = value;
            if (ParentState != null) {
                ((HSMStateRT)ParentState).UpdateFlags |= m_updateFlags;
            }
        }
    }
    #endregion

    #region State Implementation
    public HSM.IState StateLogic {
        get { return m_stateLogic; }
        set {
            // Rebuilt on each assignment. The flags are only ever ORed here, so assigning logic
            // with fewer hooks, or null, never clears flags set earlier.
            m_methods = new HSMStateMethods(value);
            HSMUpdateFlags updateFlags = HSMUpdateFlags.None;
            if (m_methods.StateUpdate != null) { 
                updateFlags |= HSMUpdateFlags.Normal;
            }
            if (m_methods.StateFixedUpdate != null){ 
                updateFlags |= HSMUpdateFlags.Fixed;
            }
            if (m_methods.StateLateUpdate != null) {
                updateFlags |= HSMUpdateFlags.Late;
            }

            UpdateFlags = UpdateFlags | updateFlags;

            m_stateLogic = value;
            if (m_stateLogic != null) {
                // Lets the logic reach this node for messages, static state, exits and
                // data-provider lookup.
                m_stateLogic.BindToState(this);
            }
        }
    }

    public SceneBundleProxy SceneReference { get; set; }

    public List<string> EntryAliases { get { return State.EntryAliases; } }
    public List<string> ExitAliases { get { return State.ExitAliases; } }

    public HSMContext Context { get { return m_hsmContext; } }

    public System.Type LogicType { get { return State.LogicType; } }
    public MonoBehaviour LogicReference {
        get { return m_logicReference; }
        set { m_logicReference = value; }
    }

    public IHSMState ParentState { get; private set; }

    public int? EntryPoint { get { return m_entryContext.EntryPoint; } }

    public object[] EntryData { get { return m_entryContext.EntryData; } }

    public int? PendingExitPoint { get; set; }

    public bool TransitionPending {
        get { return PendingExitPoint.HasValue; }
    }

    public HSMLoadableBase Loadable { get { return m_loadable; } }

    #region See Implementation...
    private object m_dataContext;
    private HSMRuntimeLinks[] m_runtimeEntryLinks = null;
    private HSMRuntimeLinks[] m_runtimeExitLinks = null;
    private HSMStateMethods m_methods;

    public object DataContext {
        get { return m_dataContext; }
        set { m_dataContext = value; }
    }

    public bool LoadedExternally { get; set; }

    public int? LastExitPoint { get; set; }

    public int ExitCount {
        get { return State.ExitAliases.Count; }
    }

    public EntryContext EntryContext {
        get { return m_entryContext; }
        set { m_entryContext = value; }
    }

    public object[] ExitData { get; set; }

    public List<string> ExitPriority { get { return State.ExitPriority; } }

    public Dictionary<string, int> EntryNameLookup { get { return State.EntryNameLookup; } }
    public Dictionary<string, int> ExitNameLookup { get { return State.ExitNameLookup; } }

    public bool LoadStatesOnEnter { get { return State.LoadStatesOnEnter; } }

    /// <summary>
    /// Uses the placing StateRef's GUID, so two placements of one asset stay distinct when links
    /// are matched; only the root falls back to the asset's GUID.
    /// </summary>
    public string GUIDString { get { return (StateRef != null) ? StateRef.GUIDString : State.GUIDString; } }

    public bool IsComponent { get { return State.IsComponent; } }

    public System.Reflection.ConstructorInfo Constructor { get { return State.Constructor; } }
    #endregion
    #endregion

    #region IRegisterableObject

    public HSMStateMethods Methods {
        get { return m_methods; }
    }

    public int UpdatePriority {
        get {
            return (StateRef != null) ? StateRef.UpdatePriority : 0;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Builds the full tree first, then hands the context's controller root to FindLogic on the
    /// root node.
    /// </summary>
    public static IHSMState UnrollHSM(HSMState state, HSMContext context) {
        HSMStateRT root = new HSMStateRT(state, context);
        root.FindLogic(context.m_controllerRoot);
        return root;
    }

    /// <summary>
    /// Each child gets its StateRef, parent and static data only after its own constructor returns,
    /// so ParentState is still null during the child's own construction.
    /// </summary>
    private void Unroll(HSMContext context) {
        if (State != null) {
            foreach (HSMStateRef stateRef in State.StateRefs) {
                if (stateRef != null && stateRef.ReferencedEntity != null) {
                    HSMStateRT stateRt = new HSMStateRT(stateRef.ReferencedEntity, context);
                    stateRt.StateRef = stateRef;
                    stateRt.ParentState = this;
                    stateRt.StaticState = stateRef.StaticState;
                    InnerStates.Add(stateRt);
                }
            }
            // Children's exit links are built here in the parent because they can target siblings
            // or the parent itself.
            BuildRuntimeExitLinks();
        }
    }

    /// <summary>
    /// One slot per entry alias, indexed by the link's source point, and a slot stays null where no
    /// link starts. Destinations are matched by GUIDString among the children, and a link with no
    /// match is dropped. Example: aliases In and Alt with two links from point 0 to children A and
    /// B give slot 0 with both links and slot 1 null.
    /// </summary>
    private void BuildRuntimeEntryLinks() {
        if (State.EntryLinks.Count > 0) {
            m_runtimeEntryLinks = new HSMRuntimeLinks[State.EntryAliases.Count];

            for (int linkIdx = 0; linkIdx < State.EntryLinks.Count; ++linkIdx) {
                HSMLink outgoingLink = State.EntryLinks[linkIdx];
                HSMRuntimeLinks runtimeLinks = m_runtimeEntryLinks[outgoingLink.SourceLinkPoint];
                if (runtimeLinks == null) {
                    runtimeLinks = new HSMRuntimeLinks();
                    m_runtimeEntryLinks[outgoingLink.SourceLinkPoint] = runtimeLinks;
                }

                IHSMState destState = InnerStates.Find(s => {
                    return ((HSMStateRT)s).GUIDString == outgoingLink.DestinationEntity;
                });
                if (destState != null) {
                    HSMRuntimeLink runtimeLink = new HSMRuntimeLink(outgoingLink.SourceLinkPoint, outgoingLink.DestinationLinkPoint, destState);
                    runtimeLinks.Links.Add(runtimeLink);
                }
            }

            // Within each source point, links are ordered by ascending DestinationPriority.
            foreach (HSMRuntimeLinks runtimeLinks in m_runtimeEntryLinks) {
                if (runtimeLinks != null) {
                    runtimeLinks.Links.Sort( (link1, link2) => {
                        return link1.DestinationPriority.CompareTo(link2.DestinationPriority);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Exit links are stored on each child's StateRef, and this parent fills each child's
    /// m_runtimeExitLinks array, which has one slot per exit alias of the child's asset.
    /// </summary>
    private void BuildRuntimeExitLinks() {
        foreach (HSMStateRT state in InnerStates) {
            if (state.StateRef.ExitLinks.Count > 0) {
                state.m_runtimeExitLinks = new HSMRuntimeLinks[state.State.ExitAliases.Count];

                foreach (HSMLink outgoingLink in state.StateRef.ExitLinks) {
                    HSMRuntimeLinks runtimeLinks = state.m_runtimeExitLinks[outgoingLink.SourceLinkPoint];
                    if (runtimeLinks == null) {
                        runtimeLinks = new HSMRuntimeLinks();
                        state.m_runtimeExitLinks[outgoingLink.SourceLinkPoint] = runtimeLinks;
                    }

                    // Copied to a local so the lambda captures this iteration's link.
                    HSMLink currentLink = outgoingLink;
                    IHSMState destState = InnerStates.Find(s => {
                        return ((HSMStateRT)s).GUIDString == currentLink.DestinationEntity;
                    });
                    // A link aimed at this parent's asset GUID resolves to the parent itself, so a
                    // child can exit through one of the parent's points.
                    if (destState == null && outgoingLink.DestinationEntity == State.GUIDString) {
                        destState = this;
                    }
                    if (destState != null) {
                        HSMRuntimeLink runtimeLink = new HSMRuntimeLink(outgoingLink.SourceLinkPoint, outgoingLink.DestinationLinkPoint, destState);
                        runtimeLinks.Links.Add(runtimeLink);
                    }
                }

                foreach (HSMRuntimeLinks runtimeLinks in state.m_runtimeExitLinks) {
                    if (runtimeLinks != null) {
                        runtimeLinks.Links.Sort( (link1, link2) => {
                            return link1.DestinationPriority.CompareTo(link2.DestinationPriority);
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 when there are no links at all or none from this point. The Get…Dest accessors
    /// index directly and need sourcePoint and link inside the counts reported here.
    /// </summary>
    public int GetNumEntryLinks(int sourcePoint) {
        if (m_runtimeEntryLinks != null && m_runtimeEntryLinks[sourcePoint] != null) {
            return m_runtimeEntryLinks[sourcePoint].Links.Count;
        }
        return 0;
    }

    public int GetEntryDestPoint(int sourcePoint, int link) {
        return m_runtimeEntryLinks[sourcePoint].Links[link].DestinationPoint;
    }

    public IHSMState GetEntryDestState(int sourcePoint, int link) {
        return m_runtimeEntryLinks[sourcePoint].Links[link].DestinationEntity;
    }

    public int GetNumExitLinks(int sourcePoint) {
        if (m_runtimeExitLinks != null && m_runtimeExitLinks[sourcePoint] != null) {
            return m_runtimeExitLinks[sourcePoint].Links.Count;
        }
        return 0;
    }

    public int GetExitDestPoint(int sourcePoint, int link) {
        return m_runtimeExitLinks[sourcePoint].Links[link].DestinationPoint;
    }

    public IHSMState GetExitDestState(int sourcePoint, int link) {
        return m_runtimeExitLinks[sourcePoint].Links[link].DestinationEntity;
    }
    #endregion
}
