/*
 * Captures a logic object's hooks as delegates and leaves a slot null when that hook is only the
 * version declared on HSMStateBehaviour. Callers can then test for null to see which hooks a state
 * really overrides. With null logic, every slot stays null.
 */
using UnityEngine;
using HSM;
using System;

public class HSMStateMethods {
    static Type m_ignoreType1 = typeof( HSMStateBehaviour );
    static Type m_objectType = typeof( System.Object );

    public delegate void StateFunc();
    public delegate bool StateExitFunc();

    public StateFunc StateEnter;
    public StateFunc StateUpdate;
    public StateFunc StateFixedUpdate;
    public StateFunc StateLateUpdate;
    public StateExitFunc StateExit;

    public HSMStateMethods(IState logicState) {
        if (logicState != null) {
            StateEnter = BindStateFunc(logicState.StateEnter);
            StateUpdate = BindStateFunc(logicState.StateUpdate);
            StateFixedUpdate = BindStateFunc(logicState.StateFixedUpdate);
            StateLateUpdate = BindStateFunc(logicState.StateLateUpdate);

            StateExit = BindStateFunc(logicState.StateExit);
        }
    }

    private StateFunc BindStateFunc(StateFunc func) {
        
        if (IsBaseState(func.Method.DeclaringType)) {
            return null;
        }

        return func;
    }

    private StateExitFunc BindStateFunc(StateExitFunc func) {
        if (IsBaseState(func.Method.DeclaringType)) {
            return null;
        }

        return func;
    }

    /// <summary>
    /// The declaring type counts as a base when it is HSMStateBehaviour itself, or when it is a
    /// generic type whose direct base is object.
    /// </summary>
    private bool IsBaseState(Type classType) {
        if (classType == m_ignoreType1) {
            return true;
        }

        if (classType.IsGenericType && classType.BaseType == m_objectType) {
            return true;
        }

        return false;
    }
}
