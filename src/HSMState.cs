/*
 * Describes one state of a hierarchical state machine: an optional logic component or type, an
 * optional scene bundle, entry and exit points with aliases, and refs to child states with links
 * between them. At run time each asset is copied with Instantiate, and the copies form a tree
 * built in three steps. SetupNonTreeDependantData picks how the state loads and creates an empty
 * link list for each point. SetupSiblingTreeDependantData resolves a child's exit links to its
 * parent or siblings, and SetupChildTreeDependantData resolves the parent's entry links into its
 * children and orders them by update priority. UnrollHSM and UnrollState drive these steps
 * recursively, while HitTest and RegenerateGUID work on link points and GUIDs outside that path.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using HSM;



[System.Serializable]
public class HSMState : ScriptableObject, IHitTarget, ILinkPoints, IHSMState
{
    [SerializeField,HideInInspector]
    int m_groupId = -1;
    public int GroupId
    {
        get { return m_groupId; }
        set { m_groupId = value; }
    }

    /// <summary>
    /// Chooses the loadable that SetupNonTreeDependantData builds for a scene reference; it is
    /// ignored when logic is set, since logic takes precedence.
    /// </summary>
    public enum SceneLoadBehaviour
    {
        Default = 0,
        Clone,
        Share,
    }

    [SerializeField]
    private SceneBundleProxy m_sceneReference;
    [SerializeField]
    private MonoBehaviour m_logicReference;
    [SerializeField]
    private string m_logicType;
    [SerializeField]
    private bool m_loadStatesOnEnter;
    [SerializeField]
    private SceneLoadBehaviour m_sceneLoadBehaviour;
    [SerializeField,HideInInspector]
    private int m_entryCount;
    [SerializeField, HideInInspector]
    private int m_exitCount;
    [SerializeField]
    private List<HSMStateRef> m_stateRefs;

    /// <summary>
    /// Instantiate copies serialized fields, so each runtime copy keeps its asset's GUID, which
    /// SetupSiblingTreeDependantData relies on to recognise the parent.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    string m_guidString = System.Guid.NewGuid().ToString();
    public string GUIDString { get { return m_guidString; } }

    [SerializeField]
    private List<string> m_dataKeys = new List<string>();
    public List<string> DataKeys
    {
        get { return m_dataKeys; }
    }

    public int EntryCount { get { return m_entryCount; } set { m_entryCount = value; } }
    public int ExitCount { get { return m_exitCount; } set { m_exitCount = value; } }
    public int UpdatePriority { get; private set; }


    /// <summary>
    /// Maps from alias to point index, built once by BuildPointLookup; they are not serialized, so
    /// they start null on every copy.
    /// </summary>
    Dictionary<string, int> m_entryNameLookup;
    Dictionary<string, int> m_exitNameLookup;

    [SerializeField, HideInInspector]
    private List<string> m_entryAliases = new List<string>();
    [SerializeField, HideInInspector]
    private List<string> m_exitAliases= new List<string>();
    [SerializeField]
    private List<string> m_exitPriority = new List<string>();
    
    public List<string> EntryAliases { get { return m_entryAliases; } }
    public List<string> ExitAliases { get { return m_exitAliases; } }
    public List<string> ExitPriority { get { return m_exitPriority; } }

    public SceneBundleProxy SceneReference { get { return m_sceneReference; } set { m_sceneReference = value; } }
    public HSMState.SceneLoadBehaviour LoadBehaviour { get { return m_sceneLoadBehaviour; } }

    private HSMLoadableBase m_loadable;
    public HSMLoadableBase Loadable { get { return m_loadable; } }

    public IHSMState ParentState { get; set; }

    public List<Drawable> EntryLinkPoints { get; set; }
    public List<Drawable> ExitLinkPoints { get; set; }

    public bool LoadedExternally { get { return m_loadedExternally; } set { m_loadedExternally = value; } }


    /// <summary>
    /// Null means no exit is pending; TransitionPending is true exactly when this holds a value.
    /// </summary>
    private int? m_pendingExit;


    private object[] m_exitParams;
    private int? m_lastExitPoint;

    private EntryContext m_entryContext;
    private InnerState m_innerState;

    private bool m_loadedExternally;

    private HSMContext m_hsmContext;
    public HSMContext Context { get { return m_hsmContext; } }

    public List<IHSMState> TempStates { get { return m_tempStates; } }

    public List<IHSMState> ActiveStates { get { return m_activeStates; } }

    public List<IHSMState> InnerStates { get { return m_innerStates; } }

    

    public bool LoadStatesOnEnter { get { return m_loadStatesOnEnter; } }

    

    /// <summary>
    /// Keyed by point index 0 to count-1, with each list holding that point's resolved links sorted
    /// by destination priority.
    /// </summary>
    Dictionary<int, List<HSMRuntimeLink>> m_runtimeEntryLinks;
    Dictionary<int, List<HSMRuntimeLink>> m_runtimeExitLinks;

    List<IHSMState> m_innerStates = new List<IHSMState>();
    List<IHSMState> m_activeStates = new List<IHSMState>();
    List<IHSMState> m_tempStates = new List<IHSMState>(100);

    object m_dataContext;
    public object DataContext { get { return m_dataContext; } set { m_dataContext = value; } }

    public InnerState InnerState { get { return m_innerState; } set { m_innerState = value; } }

    public Dictionary<int, List<HSMRuntimeLink>> RuntimeEntryLinks { get { return m_runtimeEntryLinks; } }
    public Dictionary<int, List<HSMRuntimeLink>> RuntimeExitLinks { get { return m_runtimeExitLinks; } }

    public MonoBehaviour LogicReference { get { return m_logicReference; } set { m_logicReference = value; } }

    private HSM.IState m_stateLogic;

    /// <summary>
    /// A new wrapper over the current logic is built on every read.
    /// </summary>
    public HSMStateMethods Methods
    {
        get
        {
            return new HSMStateMethods(m_stateLogic);
        } 
    }

    private HSMUpdateFlags m_updateFlags;
    public HSMUpdateFlags UpdateFlags
    {
        get { return m_updateFlags; }
        // The flags are ORed into every ancestor, so a parent updates whenever a descendant needs
        // that update kind.
        set
        {
            m_updateFlags = value;
            // Flags only spread upward: lowering this state's flags leaves the ancestors' flags as
            // they were. The assignment below reruns this setter on the parent, so the flags climb
            // to the root.
            if (ParentState != null)
            {
                ((HSMState)ParentState).UpdateFlags |= m_updateFlags;
            }
        }
    }

    public Type LogicType
    {
        get 
        {

            // A type name that does not resolve is kept, so it is found once it resolves again.
            if (!string.IsNullOrEmpty(m_logicType))
            {
                try
                {
                    // The type is resolved on every read with throwOnError and ignoreCase set, so
                    // an unknown name logs the exception message and returns null instead of
                    // throwing.
                    return Type.GetType(m_logicType, true, true);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    return null;
                }
            }
            return null;
        }

        set
        {
            if (value != null)
            {
                // The assembly-qualified name lets Type.GetType find the type outside the calling
                // assembly.
                m_logicType = value.AssemblyQualifiedName;
            }
            else
            {
                m_logicType = null;
            }
        }
    }

    public HSM.IState StateLogic
    {
        get
        {
            return m_stateLogic;
        }
        set
        {
            m_stateLogic = value;
            // Flags are added only for methods the new logic has, and flags from earlier logic are
            // not cleared here. Example: logic with StateUpdate and StateLateUpdate adds Normal
            // and Late to this state and to every ancestor.
            HSMStateMethods methods = Methods;
            if (methods.StateUpdate != null)
            {
                UpdateFlags |= HSMUpdateFlags.Normal;
            }
            if (methods.StateFixedUpdate != null)
            {
                UpdateFlags |= HSMUpdateFlags.Fixed;
            }
            if (methods.StateLateUpdate != null)
            {
                UpdateFlags |= HSMUpdateFlags.Late;
            }
            if (m_stateLogic != null)
            {
                m_stateLogic.BindToState(this);
            }
        }
    }

    private bool m_componentDetermind;
    private bool m_isComponent;
    public bool IsComponent 
    { 
        get 
        { 
            // The answer is cached on first read: if LogicType is null then,
            // IsAssignableFrom(null) gives false, and that answer sticks even if the type resolves
            // later.
            if (!m_componentDetermind)
            {
                m_isComponent = typeof(Component).IsAssignableFrom(LogicType);
                m_componentDetermind = true;
            }
            return m_isComponent;
        } 
    }

    private ConstructorInfo m_constructor;
    public ConstructorInfo Constructor
    {
        get
        {
            // Looks up the public parameterless constructor; when there is none the result is null
            // and the lookup repeats on each read. It needs LogicType to resolve.
            if (m_constructor == null)
            {
                m_constructor = LogicType.GetConstructor(Type.EmptyTypes);    
            }
            return m_constructor;
        }
    }

    public List<HSMStateRef> GetHSMStateRefs { get { return m_stateRefs; } }

    public int? PendingExitPoint { get { return m_pendingExit; } 
        set { m_pendingExit = value; }
    }

    public bool TransitionPending { get { return m_pendingExit != null; } }

    /// <summary>
    /// Null until an EntryContext is assigned.
    /// </summary>
    public int? EntryPoint { get { return m_entryContext != null ? m_entryContext.EntryPoint : (int?)null; } }

    public object[] ExitData { get { return m_exitParams; } set{ m_exitParams = value;} }
    public object[] EntryData { get { return m_entryContext != null ? m_entryContext.EntryData : null; } }

    public int? LastExitPoint { get { return m_lastExitPoint; } set{m_lastExitPoint = value;} }

    public List<HSMStateRef> StateRefs { get { return m_stateRefs; } }

    public EntryContext EntryContext { get { return m_entryContext; } set { m_entryContext = value; } }

    public Dictionary<string, int> EntryNameLookup { get { return m_entryNameLookup; } }
    public Dictionary<string, int> ExitNameLookup { get { return m_exitNameLookup; } }

    public List<HSMDataPair> StaticState { get; private set; }

    [SerializeField,HideInInspector]
    private List<HSMLink> m_onEntryLinks = new List<HSMLink>();
    public List<HSMLink> EntryLinks { get { return m_onEntryLinks; } }


    List<object> IHitTarget.FindOverlaps(Rect rect)
    {
        return null;
    }

    /// <summary>
    /// Does the same two-pass unrolling as HSMLoader.Unroll, except that child copies keep their
    /// state refs, the root's context is also set directly, and FindLogic then runs from the root
    /// with the context's controller root. A null root logs a warning and returns null.
    /// </summary>
    public static IHSMState UnrollHSM(HSMState root, HSMContext context)
    {
        HSMState state = null;
        if (root != null)
        {
            state = Instantiate(root) as HSMState;
            state.name = root.name;
            state.m_hsmContext = context;
            state.SetupNonTreeDependantData(null, new List<HSMDataPair>(), 0, context, root);
            UnrollState(state, root, context);

            state.FindLogic(context.m_controllerRoot);
        }
        else
        {
            Debug.LogWarning("OMG! No ROOTSTATE ASSET");
        }
        return state;
    }

    /// <summary>
    /// Pass one must finish before pass two, because every child copy has to be in refLookUp, keyed
    /// by its ref's GUID, before any sibling's exit links are resolved. Example: for refs A and B
    /// where A exits into B, pass one copies both, and pass two points A's exit at the B copy and
    /// then recurses into each with its asset as template. A duplicate ref GUID makes Add throw.
    /// </summary>
    static private void UnrollState(HSMState treeState, HSMState templateState, HSMContext context)
    {
        Dictionary<string, HSMRefPair> refLookUp = new Dictionary<string, HSMRefPair>();
        foreach (HSMStateRef hsmRef in templateState.StateRefs)
        {
            if (hsmRef != null && hsmRef.ReferencedEntity != null)
            {
                List<HSMDataPair> data = new List<HSMDataPair>();
                data.AddRange(hsmRef.StaticState);
                HSMState newState = Instantiate(hsmRef.ReferencedEntity) as HSMState;
                newState.name = hsmRef.ReferencedEntity.name;
                newState.SetupNonTreeDependantData(treeState, data, hsmRef.UpdatePriority, context, hsmRef.ReferencedEntity);
                refLookUp.Add(hsmRef.GUIDString, new HSMRefPair() { m_state = newState, m_stateRef = hsmRef });
            }
        }

        foreach (KeyValuePair<string, HSMRefPair> pair in refLookUp)
        {
            HSMState newState = pair.Value.m_state;
            HSMStateRef hsmRef = pair.Value.m_stateRef;
            newState.SetupSiblingTreeDependantData(hsmRef, refLookUp);
            UnrollState(newState, hsmRef.ReferencedEntity, context);
        }

        treeState.SetupChildTreeDependantData(refLookUp);
    }

    public void SetupNonTreeDependantData(HSMState parent, List<HSMDataPair> staticState, int updatePriority, HSMContext hsmContext, HSMState source)
    {
        StaticState = staticState;
        UpdatePriority = updatePriority;
        ParentState = parent;
        m_hsmContext = hsmContext;
        this.CreateSceneProxyRootIfNecessary();
        // Logic, given as a component reference or a resolvable type name, wins over a scene
        // reference; with neither, or with an unknown load behaviour, the state gets an empty
        // loadable.
        if (m_logicReference != null || LogicType != null)
        {
            m_loadable = new HSMLoadableLogic(this, m_logicReference);
        }
        else if (m_sceneReference != null)
        {
            switch (m_sceneLoadBehaviour)
            {
                case SceneLoadBehaviour.Default:
                    m_loadable = new HSMLoadableSceneSingle(this, m_sceneReference);
                    break;
                case SceneLoadBehaviour.Clone:
                    m_loadable = new HSMLoadableSceneClone(this, m_sceneReference);
                    break;
                case SceneLoadBehaviour.Share:
                    m_loadable = new HSMLoadableSceneShared(this, m_sceneReference);
                    break;
                default:
                    m_loadable = new HSMLoadableEmpty(this);
                    break;
            }
        }

        else
        {
            m_loadable = new HSMLoadableEmpty(this);                
        }
        // Example: EntryCount 2 and ExitCount 3 give entry keys 0 and 1 and exit keys 0 to 2, each
        // with an empty list for the later link steps.
        m_runtimeEntryLinks = new Dictionary<int, List<HSMRuntimeLink>>();
        GeneratePointDictionary(m_runtimeEntryLinks, EntryCount);

        m_runtimeExitLinks = new Dictionary<int, List<HSMRuntimeLink>>();
        GeneratePointDictionary(m_runtimeExitLinks, ExitCount);

        BuildPointLookup();
    }

    public void SetupSiblingTreeDependantData(HSMStateRef templateRef, Dictionary<string, HSMRefPair> templateRefToStateMap)
    {
        if (templateRef != null)
        {
            foreach (HSMLink link in templateRef.ExitLinks)
            {
                HSMRuntimeLink runtimeLink = null;
                // This casts ParentState, so it runs only for states with a parent. The GUID
                // comparison works because the parent copy carries its asset's GUID; a match
                // targets one of the parent's points.
                if (((HSMState)ParentState).GUIDString == link.DestinationEntity)
                {
                    runtimeLink = new HSMRuntimeLink(link.SourceLinkPoint, link.DestinationLinkPoint, ParentState);
                }
                HSMRefPair refPair;
                if (runtimeLink == null && templateRefToStateMap.TryGetValue(link.DestinationEntity, out refPair))
                {
                    runtimeLink = new HSMRuntimeLink(link.SourceLinkPoint, link.DestinationLinkPoint, refPair.m_state);
                }

                // Links whose destination is neither the parent nor a sibling are skipped without
                // a message.
                if (runtimeLink == null)
                {
                    continue;
                }

                // A source point outside 0 to ExitCount-1 is logged as a broken link instead of
                // being added.
                if (m_runtimeExitLinks.ContainsKey(link.SourceLinkPoint))
                {
                    m_runtimeExitLinks[link.SourceLinkPoint].Add(runtimeLink);
                }
                else
                {
                    Debug.LogError(string.Format("Broken link in state {0}, link {1} -> {2} is broken", name, link.SourceLinkPoint, link.DestinationLinkPoint));
                }
                
            }

            foreach(List<HSMRuntimeLink> runtimeLinks in m_runtimeExitLinks.Values)
            {
                // Lower DestinationPriority comes first; List.Sort is unstable, so links with
                // equal priority keep no set order.
                runtimeLinks.Sort((HSMRuntimeLink link1, HSMRuntimeLink link2)=> {return link1.DestinationPriority.CompareTo(link2.DestinationPriority);});
            }
        }
    }

    public void SetupChildTreeDependantData(Dictionary<string, HSMRefPair> templateRefToStateMap)
    {
        // Only entry links into this state's own children resolve; unlike exit links, a source
        // point outside 0 to EntryCount-1 throws KeyNotFoundException here.
        foreach (HSMLink link in EntryLinks)
        {
            HSMRefPair refPair;
            if (templateRefToStateMap.TryGetValue(link.DestinationEntity, out refPair))
            {
                m_runtimeEntryLinks[link.SourceLinkPoint].Add(new HSMRuntimeLink(link.SourceLinkPoint, link.DestinationLinkPoint, refPair.m_state));
            }
        }

        foreach (List<HSMRuntimeLink> runtimeLinks in m_runtimeEntryLinks.Values)
        {
            runtimeLinks.Sort((HSMRuntimeLink link1, HSMRuntimeLink link2) => { return link1.DestinationPriority.CompareTo(link2.DestinationPriority); });
        }

        // Children become inner states, ordered by their refs' UpdatePriority in ascending order.
        foreach (HSMRefPair pair in templateRefToStateMap.Values)
        {
            m_innerStates.Add(pair.m_state);
        }
        m_innerStates.Sort((IHSMState child1, IHSMState child2) => { return child1.UpdatePriority.CompareTo(child2.UpdatePriority); });

    }

    /// <summary>
    /// These accessors throw KeyNotFoundException for an unknown point and
    /// ArgumentOutOfRangeException for a link index past the end of the list.
    /// </summary>
    public int GetNumEntryLinks(int sourcePoint)
    {
        return m_runtimeEntryLinks[sourcePoint].Count;
    }

    public int GetEntryDestPoint(int sourcePoint, int link)
    {
        return m_runtimeEntryLinks[sourcePoint][link].DestinationPoint;
    }

    public IHSMState GetEntryDestState(int sourcePoint, int link)
    {
        return m_runtimeEntryLinks[sourcePoint][link].DestinationEntity;
    }

    public int GetNumExitLinks(int sourcePoint)
    {
        return m_runtimeExitLinks[sourcePoint].Count;
    }

    public int GetExitDestPoint(int sourcePoint, int link)
    {
        return m_runtimeExitLinks[sourcePoint][link].DestinationPoint;
    }

    public IHSMState GetExitDestState(int sourcePoint, int link)
    {
        return m_runtimeExitLinks[sourcePoint][link].DestinationEntity;
    }

    private void GeneratePointDictionary(Dictionary<int, List<HSMRuntimeLink>> dictionary, int count)
    {
        dictionary.Clear();
        for (int i = 0; i < count; ++i)
        {
            dictionary.Add(i, new List<HSMRuntimeLink>());
        }
    }

    public void BuildPointLookup()
    {
        // Each lookup is built only while it is null, so alias edits after the first call are not
        // picked up.
        if (m_entryNameLookup == null)
        {
            m_entryNameLookup = new Dictionary<string, int>();
            BuildPointLookup(m_entryAliases, m_entryNameLookup);
        }

        if (m_exitNameLookup == null)
        {
            m_exitNameLookup = new Dictionary<string, int>();
            BuildPointLookup(m_exitAliases, m_exitNameLookup);
        }
    }

    /// <summary>
    /// An alias's index in the list is its point number, and empty aliases are skipped; a repeated
    /// alias makes Add throw. Example: In, empty, Alt maps In to 0 and Alt to 2.
    /// </summary>
    private void BuildPointLookup(List<string> aliases, Dictionary<string, int> aliasLookup)
    {
        for (int i = 0; i < aliases.Count; ++i)
        {
            if (!string.IsNullOrEmpty(aliases[i]))
            {
                aliasLookup.Add(aliases[i], i);
            }
        }
    }

    /// <summary>
    /// Gives this state and each child ref new GUIDs and rewrites every link that named an old one,
    /// so the graph stays connected. It first fixes child exit links aimed at this state, then, for
    /// each child, fixes sibling exit links and this state's entry links aimed at that child. It
    /// iterates m_stateRefs, so it needs a state whose refs have not been stripped.
    /// </summary>
    public void RegenerateGUID()
    {
        string guid = System.Guid.NewGuid().ToString();
        List<HSMStateRef> stateRefs = m_stateRefs;
        foreach (HSMStateRef stateRef in stateRefs)
        {
            foreach (HSMLink link in stateRef.ExitLinks)
            {
                if (link.DestinationEntity == m_guidString)
                {
                    link.DestinationEntity = guid;
                }
            }
        }
        m_guidString = guid;

        foreach (HSMStateRef stateRef in stateRefs)
        {
            string was = stateRef.GUIDString;
            stateRef.RegenerateGUID();
            guid = stateRef.GUIDString;
            foreach (HSMStateRef sourceStateRef in stateRefs)
            {
                foreach (HSMLink link in sourceStateRef.ExitLinks)
                {
                    if (link.DestinationEntity == was)
                    {
                        link.DestinationEntity = guid;
                    }
                }
            }

            foreach (HSMLink link in m_onEntryLinks)
            {
                if (link.DestinationEntity == was)
                {
                    link.DestinationEntity = guid;
                }
            }
        }
    }

    /// <summary>
    /// Entry points are tested before exit points, so an overlap returns the entry point; no hit
    /// returns null.
    /// </summary>
    public object HitTest(Vector2 pos)
    {
        Drawable hit = null;
        if (EntryLinkPoints != null)
        {
            hit = EntryLinkPoints.Find((Drawable item) => { return item.Bounds.Contains(pos); });
        }

        if (hit == null && ExitLinkPoints != null)
        {
            hit = ExitLinkPoints.Find((Drawable item) => { return item.Bounds.Contains(pos); });
        }
        
        return hit;
    }

    /// <summary>
    /// After this, StateRefs and GetHSMStateRefs return null. HSMLoader.Unroll strips each child
    /// copy right after registering it and recurses with the asset, so the copy's refs are not read
    /// again there.
    /// </summary>
    public void StripData()
    {
        m_stateRefs = null;
    }

    /// <summary>
    /// The interface's name is the Unity object name.
    /// </summary>
    string IHSMState.name
    {
        get
        {
            return base.name;
        }
        set
        {
            base.name = value;
        }
    }
}
