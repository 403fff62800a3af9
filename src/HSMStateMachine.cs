/*
 * A MonoBehaviour that owns one runtime state tree, unrolled from a serialized root asset by
 * GenerateActualHSM, and drives it from Unity's frame callbacks. Update handles pending
 * transitions before it updates the states, while FixedUpdate and LateUpdate skip the tree
 * whenever the root has an exit pending. Two things gate all three callbacks: the Paused flag on
 * each instance and a static group bitmask shared by every machine. A StopMachine call made during
 * a callback is deferred until that callback finishes, and m_stopping blocks reentry while a stop
 * runs.
 */
using UnityEngine;

public class HSMStateMachine : MonoBehaviour {
    [SerializeField] private HSMState m_rootStateAsset;
    [SerializeField] private int m_rootEntryPoint;
    [SerializeField] private bool StartImmediate = true;
    [SerializeField] public bool DebugMode;
    [SerializeField, HideInInspector] public bool DebugUnroll;
    [HideInInspector, SerializeField] public bool DebugStart;

    public bool Paused {
        get; set;
    }

    /// <summary>
    /// Each value is a bit index into PauseStateMachineGroups; NumGroups is the group count (9)
    /// rather than a real group.
    /// </summary>
    public enum Group { Core, Game, Player, Enemy, NPC, UI, Hud, Particles, Environment, NumGroups }
    [SerializeField] private Group m_group = Group.Player;

    /// <summary>
    /// Static and shared by every machine: if bit n is set, machines in group n skip Update,
    /// FixedUpdate and LateUpdate.
    /// </summary>
    public static int PauseStateMachineGroups { get; set; }

    public static void Pause(bool pause) {
        // 0xFFFF sets the low 16 bits, which covers every defined group.
        PauseStateMachineGroups = pause ? 0xFFFF : 0;
    }
    public static void Pause(int groupsMask, bool pause) {
        if (pause) {
            PauseStateMachineGroups |= groupsMask;
        }
        else {
            // Clears only the bits in the mask and leaves the other groups' pause state as it was.
            PauseStateMachineGroups &= ~groupsMask;
        }
    }
    public static void Pause(Group group, bool pause) {
        int groupFlag = 1 << (int)group;
        Pause(groupFlag, pause);
    }
    public static void PauseAllExcept(Group group, bool pause) {
        // The mask holds every bit except the group's own. For Player (2) it is ~4, so pause=true
        // sets all the other bits and pause=false clears them, and Player's bit stays unchanged
        // either way.
        int groupFlag = ~(1 << (int)group);
        Pause(groupFlag, pause);
    }
    public static void Pause(Group[] groups, bool pause) {
        var groupFlags = 0;
        for (var i = 0; i < groups.Length; ++i) {
            // The & 31 keeps the shift inside the 32 bits of an int.
            groupFlags |= 1 << ((int)groups[i] & 31);
        }
        Pause(groupFlags, pause);
    }
    public static void PauseAllExcept(Group[] groups, bool pause) {
        // Starts from the low 16 bits, so the bits this call touches stay within that range.
        var groupFlags = 0xFFFF;
        for (var i = 0; i < groups.Length; ++i) {
            groupFlags &= ~(1 << ((int)groups[i] & 31));
        }
        Pause(groupFlags, pause);
    }

    public static string ListCurrentStates(IHSMState state) {
        string resultString = "";

        ListCurrentStates(state, 0, ref resultString);

        return resultString;
    }

    /// <summary>
    /// Depth-first traversal: each state goes on a new line with one tab per nesting level,
    /// followed by its active children. Example: a root with one active child A gives "\n root\n \t
    /// A".
    /// </summary>
    private static void ListCurrentStates(IHSMState state, int nrIndents, ref string resultString) {
        resultString = resultString + "\n ";

        for (int i = 0; i < nrIndents; i++) {
            resultString = resultString + "\t ";
        }
        resultString = resultString + state.name;

        for (int j = 0; j < state.ActiveStates.Count; j++) {
            ListCurrentStates(state.ActiveStates[j], nrIndents + 1, ref resultString);
        }
    }


    [SerializeField] private HSMContext m_hsmContext = new HSMContext();

    private IHSMState m_stateRoot;
    private bool started;

    public IHSMState Root { get { return m_stateRoot; } }
    public HSMContext Context { get { return m_hsmContext; } }

    #region Unity Functions
    void OnEnable() {
    }

    /// <summary>
    /// In DebugMode nothing starts here. With StartImmediate off, the tree is built but not
    /// entered, so StartMachine can enter it later with entry data.
    /// </summary>
    public void Start() {
        if (!DebugMode) {
            if (StartImmediate) {
                StartMachine();
            }
            else {
                GenerateActualHSM();
            }
        }
    }

    /// <summary>
    /// The started flag stops a second entry. Data passed here goes to the root's entry at
    /// m_rootEntryPoint.
    /// </summary>
    public void StartMachine(params object[] data) {
        if (!started) {
            GenerateActualHSM();
            m_stateRoot.StateEnter(m_rootEntryPoint, data);
            started = true;
        }
    }

    private bool m_updating;
    private bool m_delayedStop;
    private bool m_stopping;

    /// <summary>
    /// Outside an update, pending transitions are processed first and the root is then exited with
    /// no exit point. After that, started is cleared so StartMachine can enter the same tree again.
    /// </summary>
    public void StopMachine() {
        if (m_stopping) {
            return;
        }
        if (m_stateRoot != null) {
            if (m_updating) {
                m_delayedStop = true;
            }
            else {
                m_stopping = true;
                m_delayedStop = false;

                UpdateTransitions();
                m_stateRoot.PendingExitPoint = null;
                m_stateRoot.StateExit();

                started = false;
                m_stopping = false;
            }
        }
    }

    public void ResetMachine() {
        //This doesn't call StateExit at any point so logic responding state exit
        //will not be notified of this change.
        if (started && m_stateRoot != null) {
            // Unlike StopMachine, this clears the update and stop flags directly and calls
            // StateReset. m_stateRoot is kept, so a later StartMachine reuses the same tree.
            started = false;
            if (m_stateRoot.ActiveStates.Count > 0) {
                Debug.LogError(string.Format("Reseting state {0}, still has active child states, could cause undefined behaviour.", name));
            }
            m_updating = false;
            m_delayedStop = false;
            m_stopping = false;
            m_stateRoot.StateReset();
        }
    }

    /// <summary>
    /// The controller and scene proxy roots default to this transform only when unset. The tree is
    /// unrolled once, and later calls reuse m_stateRoot.
    /// </summary>
    public void GenerateActualHSM() {
        Context.m_stateMachine = this;
        if (Context.m_controllerRoot == null) {
            Context.m_controllerRoot = this.transform;
        }
        if (Context.m_sceneProxyRoot == null) {
            Context.m_sceneProxyRoot = this.transform;
        }
        if (m_stateRoot == null) {
            m_stateRoot = HSMStateRT.UnrollHSM(m_rootStateAsset, m_hsmContext);
        }
    }

    public void Update() {
        if (Paused) {
            return;
        }

        // Tests this machine's group bit: for Player (2) that is bit value 4.
        if ((PauseStateMachineGroups & (1 << (int)m_group)) == 0) {
            // While this is set, StopMachine only flags the stop, and the check after the pass
            // runs it.
            m_updating = true;

            UpdateTransitions();
            UpdateStates();

            m_updating = false;

            if (m_delayedStop) {
                StopMachine();
            }
        }
    }

    public void FixedUpdate() {
        if (Paused) {
            return;
        }

        if ((PauseStateMachineGroups & (1 << (int)m_group)) == 0) {
            m_updating = true;

            FixedUpdateStates();

            m_updating = false;

            if (m_delayedStop) {
                StopMachine();
            }
        }
    }

    public void LateUpdate() {
        if (Paused) {
            return;
        }

        if ((PauseStateMachineGroups & (1 << (int)m_group)) == 0) {
            m_updating = true;

            LateUpdateStates();

            m_updating = false;

            if (m_delayedStop) {
                StopMachine();
            }
        }
    }

    private void UpdateTransitions() {
        if (m_stateRoot != null) {
            m_stateRoot.UpdateTransitions(true);
            // If the root itself ends up with a pending exit point, it is exited right away with
            // that point cleared.
            if (m_stateRoot.TransitionPending) {
                m_stateRoot.PendingExitPoint = null;
                m_stateRoot.StateExit();
            }
        }
    }

    private void UpdateStates() {
        if (m_stateRoot != null) {
            m_stateRoot.StateUpdate();
        }
    }

    private void FixedUpdateStates() {
        if (m_stateRoot != null) {
            // Skipped while the root has an exit pending, so no fixed update reaches a tree that
            // is about to exit.
            if (!m_stateRoot.PendingExitPoint.HasValue) {
                m_stateRoot.StateFixedUpdate();
            }
        }
    }

    private void LateUpdateStates() {
        if (m_stateRoot != null) {
            if (!m_stateRoot.PendingExitPoint.HasValue) {
                m_stateRoot.StateLateUpdate();
            }
        }
    }

    private void UpdateRender() {
        if (m_stateRoot != null) {
            m_stateRoot.StateRenderUpdate();
        }
    }
    #endregion
}
