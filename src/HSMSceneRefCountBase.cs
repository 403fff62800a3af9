/*
 * Reference-counts one bundle instance used by several states, loading it through the BundleProxy
 * on the same GameObject for the first state and destroying it after the last one leaves. States
 * that call Load during the asynchronous load wait in m_loadedDelegates until OnLoaded hands out
 * instances through OnLoadedLate and clears the table; later callers are served at once by
 * OnLoadedInstant. Clone gives each state its own copy of a hidden template, while Share gives all
 * of them the same instance.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class HSMSceneRefCountBase : MonoBehaviour
{
    protected BundleProxy m_proxy;
    protected int m_refCount = 0;
    protected bool m_isLoading;
    protected GameObject m_loadedInstance;

    protected Dictionary<IHSMState, BundleProxy.InstanceCreatedDelegate> m_loadedDelegates = new Dictionary<IHSMState, BundleProxy.InstanceCreatedDelegate>();
    private void Awake()
    {
        m_proxy = GetComponent<BundleProxy>();
    }

    public void Load(IHSMState owningState, BundleProxy.InstanceCreatedDelegate notifyDelegate)
    {
        ++m_refCount;
        // A state that is already waiting makes Add throw. A load starts only for a first
        // reference with none in flight, so a load still running after every state unloaded is
        // reused.
        if (m_isLoading || m_refCount == 1)
        {
            m_loadedDelegates.Add(owningState, notifyDelegate);
            if (!m_isLoading && m_refCount == 1)
            {
                m_isLoading = true;
                m_proxy.Instantiate(OnLoaded);
            }
        }
        else
        {
            OnLoadedInstant(notifyDelegate);
        }
    }

    public void Unload(IHSMState owningState)
    {
        --m_refCount;
        if (m_loadedDelegates.ContainsKey(owningState))
        {
            m_loadedDelegates.Remove(owningState);
        }

        // Example: Load then Unload before loading ends leaves the count at 0 with a load in
        // flight, so OnLoaded destroys the root on arrival and notifies nobody.
        if (m_refCount == 0)
        {
            if (m_loadedInstance != null)
            {
                owningState.UnBindStateLogic(m_loadedInstance.transform);
            }

            if (!m_isLoading)
            {
                DestroyLoadedInstance();
            }
        }
    }

    private void OnLoaded(GameObject sceneRoot, params object[] parameters)
    {
        m_isLoading = false;
        m_loadedInstance = sceneRoot;

        if (m_refCount == 0)
        {
            DestroyLoadedInstance();
        }

        OnLoadedLate(sceneRoot, parameters);
    }

    protected void DestroyLoadedInstance()
    {
        GameObject.Destroy(m_loadedInstance);
        m_loadedInstance = null;
    }

    protected abstract void OnLoadedLate(GameObject sceneRoot, params object[] parameters);
    protected abstract void OnLoadedInstant(BundleProxy.InstanceCreatedDelegate notifyDelegate);
}


public class HSMSceneRefCountClone : HSMSceneRefCountBase
{
    protected override void OnLoadedInstant(BundleProxy.InstanceCreatedDelegate notifyDelegate)
    {
        GameObject clone = (GameObject)GameObject.Instantiate(m_loadedInstance);
        // The template is hidden by now, so the clone is shown as those made at load time are.
        clone.SetActive(true);
        clone.transform.parent = m_loadedInstance.transform.parent;
        notifyDelegate(clone);
    }

    protected override void OnLoadedLate(GameObject sceneRoot, params object[] parameters)
    {
        if (m_refCount > 0)
        {
            foreach (BundleProxy.InstanceCreatedDelegate notifyDelegate in m_loadedDelegates.Values)
            {
                // Copies are made while the template is still active, then the template is hidden
                // and kept as the source for OnLoadedInstant; DestroyLoadedInstance removes only
                // the template, not the copies handed out.
                GameObject clone = (GameObject)GameObject.Instantiate(m_loadedInstance);
                clone.transform.parent = m_loadedInstance.transform.parent;
                notifyDelegate(clone, parameters);
            }

            m_loadedInstance.SetActive(false);
        }

        m_loadedDelegates.Clear();
    }

}

public class HSMSceneRefCountShare : HSMSceneRefCountBase
{
    protected override void OnLoadedInstant(BundleProxy.InstanceCreatedDelegate notifyDelegate)
    {
        notifyDelegate(m_loadedInstance);
    }

    protected override void OnLoadedLate(GameObject sceneRoot, params object[] parameters)
    {
        if (m_refCount > 0)
        {
            foreach (BundleProxy.InstanceCreatedDelegate notifyDelegate in m_loadedDelegates.Values)
            {
                // Only states that waited during the load receive the load parameters;
                // OnLoadedInstant passes none.
                notifyDelegate(sceneRoot, parameters);
            }
        }

        m_loadedDelegates.Clear();
    }

}
