/*
 * Builds a runtime copy of a state-machine asset tree for a new HSMController. GenerateActualHSM
 * destroys any controller already tied to this loader, creates a fresh one under the context's
 * controller root, copies the root asset and calls Unroll to copy and link every child asset
 * recursively. Start runs that, activates the copied root at the configured entry point, then
 * deactivates this loader's GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class HSMLoader : MonoBehaviour
{
    [SerializeField]
    HSMState m_rootStateAsset = null;
    [SerializeField]
    private int m_rootEntryPoint = 0;
    private HSMState m_flowRootState = null;
    [SerializeField]
    HSMContext m_hsmContext = new HSMContext();
    public HSMState RootState { get { return m_rootStateAsset; } }

    public HSMContext Context { get { return m_hsmContext; } }

    public void Start()
    {
        GenerateActualHSM();
        // The controller is found again by a scan; none exists when no root asset is assigned, so
        // nothing is activated then.
        if (FindRelevantHSMController() != null)
        {
            FindRelevantHSMController().ActivateHSM(m_flowRootState, m_rootEntryPoint);
        }
        gameObject.SetActive(false);
    }

    public void GenerateActualHSM()
    {
        if (FindRelevantHSMController() != null)
        {
            // DestroyImmediate removes the old controller at once, so later lookups find only the
            // new one.
            DestroyImmediate(FindRelevantHSMController().gameObject);
        }

        if (m_rootStateAsset != null)
        {
            GameObject controller = new GameObject("HSM Controller");
            controller.transform.parent = m_hsmContext.m_controllerRoot;
            HSMController LoaderController = controller.AddComponent<HSMController>();
            LoaderController.Loader = this;
            m_flowRootState = Instantiate(m_rootStateAsset) as HSMState;
            m_flowRootState.name = m_rootStateAsset.name;


            m_flowRootState.SetupNonTreeDependantData(null, new List<HSMDataPair>(), 0, m_hsmContext, m_rootStateAsset);

            Unroll(m_flowRootState, m_rootStateAsset, m_hsmContext);

        }
    }

    /// <summary>
    /// Pass two needs every sibling copy already indexed by ref GUID, since an exit link may target
    /// a sibling copied later; recursion uses the referenced asset as template. A duplicate ref
    /// GUID makes Add throw.
    /// </summary>
    public static void Unroll(HSMState treeState, HSMState templateState, HSMContext context)
    {
        Dictionary<string, HSMRefPair> refLookUp = new Dictionary<string,HSMRefPair>();
        foreach (HSMStateRef hsmRef in templateState.StateRefs )
        {
            if (hsmRef != null && hsmRef.ReferencedEntity != null)
            {
                List<HSMDataPair> data = new List<HSMDataPair>();
                data.AddRange(hsmRef.StaticState);
                HSMState newState = Instantiate(hsmRef.ReferencedEntity) as HSMState;
                newState.name = hsmRef.ReferencedEntity.name;
                newState.SetupNonTreeDependantData(treeState, data, hsmRef.UpdatePriority ,context, hsmRef.ReferencedEntity);
                refLookUp.Add(hsmRef.GUIDString, new HSMRefPair(){ m_state = newState, m_stateRef= hsmRef});
                // The copy's refs are dropped; recursion below reads them from the asset instead.
                newState.StripData();
            }
        }

        foreach (KeyValuePair<string, HSMRefPair> pair in refLookUp )
        {
            HSMState newState = pair.Value.m_state;
            HSMStateRef hsmRef = pair.Value.m_stateRef;
            newState.SetupSiblingTreeDependantData(hsmRef, refLookUp);
            Unroll(newState, hsmRef.ReferencedEntity, context);
        }

        treeState.SetupChildTreeDependantData(refLookUp);
    }

    private HSMController FindRelevantHSMController()
    {
        var results = GameObject.FindObjectsOfType(typeof(HSMController));
        HSMController result = null;
        foreach (Object obj in results)
        {
            HSMController controller = obj as HSMController;
            // The implicit bool check skips destroyed controllers; the first one pointing back at
            // this loader is returned, else null.
            if (controller && controller.Loader == this)
            {
                result = controller;
                break;
            }
        }

        return result;
    }

}
