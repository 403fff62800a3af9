using UnityEngine;

/// <summary>
/// Loads, activates, deactivates and releases the content of one state; subclasses decide where
/// that content comes from.
/// </summary>
public abstract class HSMLoadableBase
{
    protected IHSMState m_owningState;
    protected GameObject m_instantiatedLogicRoot = null;
    protected BundleProxy.InstanceCreatedDelegate m_instanceCreatedDelegate;

    public HSMLoadableBase(IHSMState owner)
    {
        m_owningState = owner;
    }

    public GameObject InstantiatedLogicRoot
    {
        get { return m_instantiatedLogicRoot; }
    }

    public virtual void Load(BundleProxy.InstanceCreatedDelegate callback)
    {
        // Base Load only stores the callback; subclasses start loading and end in OnLoaded.
        m_instanceCreatedDelegate = callback;
    }

    public abstract void Unload();

    public virtual void BindExclusiveAndActivate()
    {
        if (m_instantiatedLogicRoot != null)
        {
            m_instantiatedLogicRoot.SetActive(true);
        }
    }

    public virtual void ReleaseAndDeactivate()
    {
        if(m_instantiatedLogicRoot != null)
        {
           m_instantiatedLogicRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Tells the state logic its content has loaded; does nothing when no logic is bound yet.
    /// </summary>
    protected virtual void BindLoaded() {
        if(m_owningState.StateLogic != null)
        {
            m_owningState.StateLogic.StateLoaded();
        }
    }

    /// <summary>
    /// A null root still fires the callback, so states with nothing to load finish loading.
    /// </summary>
    protected virtual void OnLoaded(GameObject logicRoot, params object[] parameters)
    {
        
        if (logicRoot != null)
        {  
            m_instantiatedLogicRoot = logicRoot;
            BindLoaded();
            // Only after the scene is loaded should we look for logic
            if (m_owningState != null && m_owningState.SceneReference != null)
            {
                m_owningState.FindLogic(this.m_instantiatedLogicRoot.transform);
            }

            // Init state to inactive 
            if (m_owningState.Context.m_stateMachine == null || m_owningState.Context.m_stateMachine.gameObject != m_instantiatedLogicRoot)
           {
               m_instantiatedLogicRoot.SetActive(false);
           }
           
        }

        // The root is stored before the callback so the callback sees InstantiatedLogicRoot set.
        if (m_instanceCreatedDelegate != null) m_instanceCreatedDelegate(logicRoot, parameters); //trigger the instantiated callback only after we have set our instantiatedLogicRoot
    }


}
//No need to load logic or scene
public class HSMLoadableEmpty : HSMLoadableBase
{
    public HSMLoadableEmpty(IHSMState owner) : base(owner)
    {
    }
    /// <summary>
    /// Finishes loading at once by calling OnLoaded with no root.
    /// </summary>
    public override void Load(BundleProxy.InstanceCreatedDelegate callback)
    {
        base.Load(callback);
        OnLoaded(null);
    }

    public override void Unload()
    {

    }

    public override void BindExclusiveAndActivate()
    {
        
    }

    public override void ReleaseAndDeactivate()
    {
        
    }
}

/// <summary>
/// Logic from a prefab reference or a component type, created under the controller root unless the
/// state already has logic.
/// </summary>
public class HSMLoadableLogic : HSMLoadableBase
{
    private Component m_logicReference = null;
    private bool m_instantiated = false;

    public HSMLoadableLogic(IHSMState owner, Component logicReference) : base(owner)
    {
        m_logicReference = logicReference;
    }

    public override void Load(BundleProxy.InstanceCreatedDelegate callback)
    {
        //binding states fails when one scene is loading faster than the other, which is possible in some cases, to fix, we expose the callback when we receive it so it may be called whenever this is loaded
        base.Load(callback);
        GameObject logicObj = null;
        // Only logic this class created is destroyed on Unload; existing logic is only
        // deactivated.
        m_instantiated = false;
        if (m_owningState.StateLogic == null)
        {
            if (m_logicReference != null)
            {             
                logicObj = UnityEngine.Object.Instantiate(m_logicReference.gameObject) as GameObject;
                logicObj.transform.parent = m_owningState.Context.m_controllerRoot;
                logicObj.name = m_logicReference.name;
                // The state gets the copy's component of the same type, not the prefab's.
                m_owningState.StateLogic = logicObj.GetComponent(m_logicReference.GetType()) as HSM.IState;
                m_instantiated = true;
            }
            else if (typeof(Component).IsAssignableFrom(m_owningState.LogicType))
            {
                logicObj = new GameObject(m_owningState.LogicType.Name);
                logicObj.transform.parent = m_owningState.Context.m_controllerRoot;
                Component logicComponent = logicObj.AddComponent(m_owningState.LogicType);
                m_owningState.StateLogic = logicComponent as HSM.IState;

                m_instantiated = true;
            }
        }
        else if (m_owningState.StateLogic is Component)
        {
            logicObj = ((Component)m_owningState.StateLogic).gameObject;
        }

        //trigger the instantiated callback
        OnLoaded(logicObj);

    }

    public override void Unload()
    {
        if (m_instantiated)
        {
            UnityEngine.Object.Destroy(this.m_instantiatedLogicRoot);
            m_owningState.StateLogic = null;
        }

        // Logic kept after Unload, created elsewhere, is turned off rather than destroyed.
        if(m_owningState.StateLogic is Component)
        {
            ((Component)m_owningState.StateLogic).gameObject.SetActive(false);
        }

        this.m_instantiatedLogicRoot = null;
    }
}

/// <summary>
/// Scene cloned per state through a reference-count component on the bundle proxy.
/// </summary>
public class HSMLoadableSceneClone : HSMLoadableBase
{
    private BundleProxy m_sceneReference = null;
    private HSMSceneRefCountClone m_sceneRefCount = null;

    public HSMLoadableSceneClone(IHSMState owner, BundleProxy sceneReference) : base(owner)
    {
        m_sceneReference = sceneReference;
    }

    public override void Load(BundleProxy.InstanceCreatedDelegate callback)
    {
        base.Load(callback);
        // The existing count component is reused so repeated loads of the same proxy share one
        // counter.
        m_sceneRefCount = m_sceneReference.GetComponent<HSMSceneRefCountClone>(); //force update our reference count each time this is triggered
        if (m_sceneRefCount == null) //the component may already exists on the bundleproxy, ensure we don't add multiple
        {
            m_sceneRefCount = m_sceneReference.gameObject.AddComponent<HSMSceneRefCountClone>();
        }
        m_sceneRefCount.Load(m_owningState, OnLoaded);

    }

    /// <summary>
    /// Logic references under the clone are unbound first, so states do not point at destroyed
    /// components.
    /// </summary>
    public override void Unload()
    {
        // This will 'release' any cloned game objects, except those that are stateLogic, which are owned by a cloned scene.
        // Create an exclusion pattern where we flag GameObjects to be released
        if (m_owningState != null && m_instantiatedLogicRoot != null)
        {
            m_owningState.UnBindStateLogic(m_instantiatedLogicRoot.transform);
        }

        if (m_instantiatedLogicRoot != null)
        {
			UnityEngine.Object.Destroy(m_instantiatedLogicRoot);
            m_instantiatedLogicRoot = null;
        }

        // Unload expects a prior Load, because the reference-count component is assigned only
        // there.
        m_sceneRefCount.Unload(m_owningState);
    }

    protected override void BindLoaded()
    {
        base.BindLoaded();
    }
}

/// <summary>
/// Scene shared between states through a reference count; the shared instance is never destroyed
/// here.
/// </summary>
public class HSMLoadableSceneShared : HSMLoadableBase
{
    private BundleProxy m_sceneReference = null;
    private HSMSceneRefCountShare m_sceneRefCount = null;

    public HSMLoadableSceneShared(IHSMState owner, BundleProxy sceneReference) : base(owner)
    {
        m_sceneReference = sceneReference;
    }

    public override void Load(BundleProxy.InstanceCreatedDelegate callback)
    {
        base.Load(callback);
        m_sceneRefCount = m_sceneReference.GetComponent<HSMSceneRefCountShare>(); //force update our reference count each time this is triggered
        if (m_sceneRefCount == null) //the component may already exists on the bundleproxy, ensure we don't add multiple
        {
            m_sceneRefCount = m_sceneReference.gameObject.AddComponent<HSMSceneRefCountShare>();
        }
        m_sceneRefCount.Load(m_owningState, OnLoaded);
    }

    public override void Unload()
    {
        // Only the local reference is cleared; the shared root stays for other states.
        m_instantiatedLogicRoot = null;
        m_sceneRefCount.Unload(m_owningState);
    }

    public override void BindExclusiveAndActivate()
    {
        base.BindExclusiveAndActivate();
    }

    public override void ReleaseAndDeactivate()
    {
        base.ReleaseAndDeactivate();
    }

    /// <summary>
    /// Shared scenes keep logic bound elsewhere, so the loaded notice is not sent.
    /// </summary>
    protected override void BindLoaded() {} // Needed to purposely overload and add nothing, as shared scenes already have a logic reference set for an utilize a pool of state logic.
}

/// <summary>
/// One instance of the scene per load, destroyed directly on Unload without reference counting.
/// </summary>
public class HSMLoadableSceneSingle : HSMLoadableBase
{
    private BundleProxy m_sceneReference = null;

    public HSMLoadableSceneSingle(IHSMState owner, BundleProxy sceneReference) : base(owner)
    {
        m_sceneReference = sceneReference;
    }

    public override void Load(BundleProxy.InstanceCreatedDelegate callback)
    {
        base.Load(callback);
        m_sceneReference.Instantiate(this.OnLoaded);
    }

    public override void Unload()
    {
        // This will 'release' any cloned game objects, except those that are stateLogic, which are owned by a cloned scene.
        // Create an exclusion pattern where we flag GameObjects to be released

        
        if (m_owningState != null && m_instantiatedLogicRoot != null)
        {
            m_owningState.UnBindStateLogic(m_instantiatedLogicRoot.transform);
        }

        if (m_instantiatedLogicRoot != null)
        {
            UnityEngine.Object.Destroy(m_instantiatedLogicRoot);
            m_instantiatedLogicRoot = null;
        }        
    }

    protected override void BindLoaded()
    {
        base.BindLoaded();
    }
}
