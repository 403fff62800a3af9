/*
 * Base logic for one state of a hierarchical state machine, bound to its machine node through
 * BindToState. The lifecycle and message hooks do nothing by default, so a subclass overrides only
 * what it needs. Owner finds and caches the MonoBehaviour of type T that the state acts on. It
 * searches the node's parent chain first, then the context's state machine object, then the whole
 * scene. The protected request methods pass exit requests to the bound node and return false when
 * nothing is bound.
 */
using System;
using UnityEngine;


namespace HSM
{
    public class State<T> : IState where T : MonoBehaviour
    {
        /// <summary>
        /// Node this logic is bound to. It is null until BindToState runs; until then every request
        /// method returns false and Owner cannot walk the hierarchy.
        /// </summary>
        private IHSMState   m_state;
        private T           m_owner;

        public State() { }

        public virtual void StateLoaded() { }

        public virtual void StateEnter() { }

        public virtual void StateUpdate() { }

        public virtual void StateFixedUpdate() { }

        public virtual void StateLateUpdate() { }

        public virtual bool StateExit() { return false; }

        public virtual void BindToState(IHSMState state)
        {
            m_state = state;
        }

        
        public virtual bool OnHandleMessage(string msg, System.Object data) { return false; }

        public T Owner
        { 
            get
            {
                // Unity's overloaded equality makes a destroyed owner compare equal to null, so
                // the search runs again in that case as well as before the first hit. A failed
                // search leaves m_owner null, and every later read repeats it.
                if(m_owner == null)
                {
                    // start from this state and work towards the root to find the logic base component state owner
                    IHSMState state = m_state;
                    Type type = typeof(T);

                    while (state != null)
                    {
                        // Only logic that is a T or derives from it qualifies. The first match
                        // walking upward wins, so a nearer ancestor takes precedence over the
                        // root.
                        if(state.StateLogic != null && type.IsAssignableFrom(state.StateLogic.GetType()))
                        { 
                            m_owner = (T)state.StateLogic;

                            if(m_owner != null)
                            { 
                                return m_owner;
                            }
                        }

                        state = state.ParentState;
                    }

                    // see if the context state machine has the state
                    if(m_state != null && m_state.Context != null && m_state.Context.m_stateMachine != null)
                    {
                        // GetComponent returns null when that object has no T, and the scene-wide
                        // search below then runs.
                        m_owner = m_state.Context.m_stateMachine.GetComponent<T>();
                    }

                    // see if any state machine in the scene has the state
                    if(m_owner == null)
                    { 
                        // FindObjectOfType returns one active T from the loaded scenes, so with
                        // several candidates this code does not decide which one is picked.
                        m_owner = GameObject.FindObjectOfType<T>();
                    }
                }

                return m_owner;
            }
            set
            {
                m_owner = value;
            }
        }

        public IHSMState OwnerState { get { return m_state; } }

        protected bool StateRequestLinkedExit(string linkPointAlias)
        { 
            if (m_state != null)
            {
                // Checking NumExitLinks first turns an alias with no links into a quiet false
                // instead of passing it on to RequestExit.
                if(m_state.NumExitLinks(linkPointAlias) > 0)
                { 
                    return m_state.RequestExit(linkPointAlias);
                }
            }

            return false;
        }

        protected bool StateRequestLinkedExit(string linkPointAlias, params object[] data)
        { 
            if (m_state != null)
            {
                if(m_state.NumExitLinks(linkPointAlias) > 0)
                { 
                    return m_state.RequestExit(linkPointAlias, data);
                }
            }

            return false;
        }

        protected bool StateRequestExit(int linkPoint)
        {
            if (m_state != null)
            {
                return m_state.RequestExit(linkPoint);
            }

            return false;
        }

        protected bool StateRequestExit(int linkPoint, params object[] data)
        {
            if (m_state != null)
            {
                return m_state.RequestExit(linkPoint, data);
            }

            return false;
        }

        protected bool StateRequestExit(string linkPointAlias)
        {
            if (m_state != null)
            {
                return m_state.RequestExit(linkPointAlias);
            }

            return false;
        }

        protected bool StateRequestExit(string linkPointAlias, params object[] data)
        {
            if (m_state != null)
            {
                return m_state.RequestExit(linkPointAlias, data);
            }

            return false;
        }

        protected bool StateRequestExitSafe(string linkPointAlias)
        {
            // The Safe variants return false without requesting anything while the node already
            // has a transition pending. The m_state check comes first, so OwnerState, the same
            // node, is only read when bound.
            if (m_state != null && !OwnerState.TransitionPending)
            {
                return m_state.RequestExit(linkPointAlias);
            }

            return false;
        }

        protected bool StateRequestExitSafe(string linkPointAlias, params object[] data)
        {
            if (m_state != null && !OwnerState.TransitionPending)
            {
                return m_state.RequestExit(linkPointAlias, data);
            }

            return false;
        }

        protected bool StateRequestExitSafe(int linkPoint)
        {
            if (m_state != null && !OwnerState.TransitionPending)
            {
                return m_state.RequestExit(linkPoint);
            }

            return false;
        }

        protected bool StateRequestExitSafe(int linkPoint, params object[] data)
        {
            if (m_state != null && !OwnerState.TransitionPending)
            {
                return m_state.RequestExit(linkPoint, data);
            }

            return false;
        }


        /// <summary>
        /// Finds the first pair in the node's static list whose key matches exactly, case included,
        /// and returns its value. Returns null when the list is absent or has no such key.
        /// </summary>
        public string GetStaticState(string key) 
        {
            if (m_state.StaticState != null)
            {
                HSMDataPair foundStaticState = m_state.StaticState.Find(ss => ss.Key == key);
                if (foundStaticState != null)
                {
                    return foundStaticState.Value;
                }
            }

            return null;
        }
    }
}
