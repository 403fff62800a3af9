/*
 * Drives a hierarchical state machine from Unity's frame callbacks. ActivateHSM stores a root
 * state and enters it at an entry point. Update resolves transitions recursively before updating
 * states, and LateUpdate runs late updates before render updates. When the root has a pending
 * transition, its pending exit point becomes the last exit point that ExitPoint reads, and the
 * root exits. The per-frame steps do nothing while no root is set.
 */
using UnityEngine;

public class HSMController : MonoBehaviour
{
    private HSMState m_stateRoot;
    [SerializeField]
    private HSMLoader m_loader;

    public HSMLoader Loader { get { return m_loader; } set { m_loader = value; } }

    public int? ExitPoint
    {
        get
        {
            return m_stateRoot.LastExitPoint;
        }
    }

    public void ActivateHSM(HSMState root, int flowRootEntryPoint, params object[] data)
    {
        m_stateRoot = root;
        // The root stays stored even when entry is skipped; with EntryCount 2, entry points 0 and
        // 1 enter, but 2 does not.
        if (m_stateRoot != null && m_stateRoot.EntryCount > flowRootEntryPoint)
        {
            m_stateRoot.StateEnter(flowRootEntryPoint, data);
        }
    }

    public void Update()
    {
        UpdateTransitions();
        UpdateStates();
    }

    public void LateUpdate()
    {
        LateUpdateStates();
        UpdateRender();
    }

    private void UpdateTransitions()
    {
        if (m_stateRoot != null)
        {
            m_stateRoot.UpdateTransitions(recursive: true);
            if (m_stateRoot.TransitionPending)
            {
                // The root exits as a whole, keeping the exit point taken for ExitPoint.
                m_stateRoot.LastExitPoint = m_stateRoot.PendingExitPoint;
                m_stateRoot.PendingExitPoint = null;
                m_stateRoot.StateExit();
            }
        }

    }


    private void UpdateStates()
    {
        if (m_stateRoot != null)
        {
            m_stateRoot.StateUpdate();
        }
    }

    private void UpdateRender()
    {
        if (m_stateRoot != null)
        {
            m_stateRoot.StateRenderUpdate();
        }
    }

    private void LateUpdateStates()
    {
        if (m_stateRoot != null)
        {
            m_stateRoot.StateLateUpdate();
        }

    }
}
