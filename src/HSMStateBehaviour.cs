/*
 * A MonoBehaviour base for state logic that a runtime state node attaches to through BindToState,
 * with virtual hooks that do nothing by default so subclasses override only what they need. Once
 * bound, the protected helpers route messages, exit requests, static key/value lookups and
 * data-provider searches through the bound state, and each helper falls back to null, false or a
 * default value while no state is bound. GetStaticStateSafe turns a stored string into the
 * requested type using one shared, lazily built table of converters, and parses enum types
 * separately.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class HSMStateBehaviour : MonoBehaviour, HSM.IState {

    /// <summary>
    /// HSMStateMethods checks which class declares each hook, so a hook left at this base version
    /// counts as absent and the runtime node does not raise its update flag.
    /// </summary>
    virtual public void StateLoaded() {}
    virtual public void StateEnter() {}
    virtual public void StateUpdate() {}
    virtual public void StateFixedUpdate() {}
    virtual public void StateLateUpdate() {}
    virtual public bool StateExit() {return false;}

    virtual public bool OnHandleMessage(string msg, object data) {
        return false;
    }

    protected void ProcessMessage(string msg) {
        ProcessMessage(msg, null);
    }

    protected void ProcessMessage(string msg, object data) {
        // The bound state sees the message first. The message goes to SendMessage on the
        // GameObject only when no state is bound or the state returns false, and
        // DontRequireReceiver stops Unity from logging an error when no component handles it.
        if (m_state == null || !m_state.ProcessMessage(msg, data)) {
            gameObject.SendMessage(msg, data, SendMessageOptions.DontRequireReceiver);
        }
    }

    protected IHSMState m_state;
    /// <summary>
    /// Shared by all subclasses and created on first use by PopulateConversionMappings; it maps a
    /// target type to a parser that returns null on failure, so callers can fall back to a default.
    /// </summary>
    private static Dictionary<System.Type, Func<string, object>> s_typeDataConversionMappings;

    #region Convertion methods
    private static object ConvertFloat(string inString) {
        float floatVal;
        if (float.TryParse(inString, out floatVal)) {
            return floatVal;
        }
        return null;
    }

    private static object ConvertInt(string inString) {
        int intVal;
        if (int.TryParse(inString, out intVal)) {
            return intVal;
        }
        return null;
    }

    private static object ConvertToString(string inString) {
        return inString;
    }

    private static object ConvertBool(string inString) {
        bool boolVal;
        if (bool.TryParse(inString, out boolVal)) {
            return boolVal;
        }
        return null;
    }

    /// <summary>
    /// Type.GetType returns null for a name it cannot find, and any exception from a malformed name
    /// is caught and also turned into null.
    /// </summary>
    private static System.Type ConvertType(string inString) {
        try {
            return System.Type.GetType(inString);
        }
        catch {}

        return null;
    }

    /// <summary>
    /// The match ignores case; an unknown name throws, and the catch turns that into null.
    /// </summary>
    private static object ConvertEnum(System.Type enumType, string inString) {
        try {
            return System.Enum.Parse(enumType, inString, true);
        }
        catch {}

        return null;
    }

    /// <summary>
    /// Builds the table only on the first call; later calls do nothing. Enums are absent from the
    /// table because each enum is a separate type, so GetStaticStateSafe parses them on its own.
    /// </summary>
    public static void PopulateConversionMappings() {
        if (s_typeDataConversionMappings == null) {
            s_typeDataConversionMappings = new Dictionary<System.Type, Func<string, object>>();
            s_typeDataConversionMappings[typeof(float)] = ConvertFloat;
            s_typeDataConversionMappings[typeof(int)] = ConvertInt;
            s_typeDataConversionMappings[typeof(bool)] = ConvertBool;
            s_typeDataConversionMappings[typeof(System.Type)] = ConvertType;
            s_typeDataConversionMappings[typeof(string)] = ConvertToString;
        }
    }
    #endregion

    #region HSM Functions
    /// <summary>
    /// The runtime node calls this from its StateLogic setter, so m_state points back at the node
    /// that owns this logic.
    /// </summary>
    public void BindToState(IHSMState state) {
        m_state = state;
    }

    public void UnbindState() {
        m_state = null;
    }

    protected IHSMState GetBoundState() {
        return m_state;
    }
    #endregion

    /// <summary>
    /// The int overload chooses an exit link point by index and the string overload by alias; both
    /// return false while unbound.
    /// </summary>
    protected bool StateRequestExit(int linkPoint, params object[] data) {
        if (m_state != null) {
            return m_state.RequestExit(linkPoint, data);
        }
        return false;
    }

    protected bool StateRequestExit(string linkPointAlias, params object[] data) {
        if (m_state != null) {
                return m_state.RequestExit(linkPointAlias, data);
        }
        return false;
    }

    /// <summary>
    /// Linear search of the bound state's static pairs in which the first matching key wins. It
    /// returns null when unbound, when the list is null or when the key is absent.
    /// </summary>
    protected string GetStaticState(string key) {
        if (m_state != null && m_state.StaticState != null) {
            HSMDataPair dataPair = m_state.StaticState.Find(s => {return (s.Key == key);});
            if (dataPair != null) {
                return dataPair.Value;
            }
        }
        return null;
    }

    protected bool HasStaticStateKey(string key) {
        if (m_state == null || m_state.StaticState == null) {
            return false;
        }
        HSMDataPair dataPair = m_state.StaticState.Find(s => {return (s.Key == key);});
        return (dataPair != null);
    }

    /// <summary>
    /// Example: a stored "3.5" read as float gives 3.5f, but read as int the TryParse fails and
    /// defaultValue comes back. A type that is neither in the table nor an enum, such as double,
    /// also returns defaultValue.
    /// </summary>
    protected T GetStaticStateSafe<T>(string key, T defaultValue) {
        if (m_state != null && m_state.StaticState != null) {
            HSMDataPair dataPair = m_state.StaticState.Find(s => {return (s.Key == key);});
            if (dataPair != null) {
                
                PopulateConversionMappings();

                Func<string, object> convertMethod;

                System.Type getType = typeof(T);
                
                if (s_typeDataConversionMappings.TryGetValue(getType, out convertMethod)) {
                    {
                        object convertedValue = convertMethod(dataPair.Value);
                        if (convertedValue != null) {
                            // The unboxing cast matches because the converter registered for
                            // typeof(T) returns a value of exactly that type.
                            return (T)convertedValue;
                        }
                    }
                }
                else if (getType.IsEnum) {
                    {
                        object convertedValue = ConvertEnum(getType, dataPair.Value);
                        if (convertedValue != null) {
                            return (T)convertedValue;
                        }
                    }
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Checks this object first, then the bound state's logic (usually this same object), then the
    /// logic of each ancestor up the ParentState chain. Returns the first one that implements
    /// IHSMStateDataContext, or null if none does.
    /// </summary>
    protected IHSMStateDataContext GetDataProvider() {
        IHSMStateDataContext dataProvider = this as IHSMStateDataContext;
        IHSMState nextTraceState = m_state;
        while (dataProvider == null && nextTraceState != null) {
            dataProvider = nextTraceState.StateLogic as IHSMStateDataContext;
            nextTraceState = nextTraceState.ParentState;
        }
        return dataProvider;
    }

    /// <summary>
    /// Same upward walk as the non-generic version, but it matches only the specific context type
    /// T.
    /// </summary>
    protected T GetDataProvider<T>() where T : class, IHSMStateDataContext {
        T dataProvider = this as T;
        IHSMState nextTraceState = m_state;
        while (dataProvider == null && nextTraceState != null) {
            dataProvider = nextTraceState.StateLogic as T;
            nextTraceState = nextTraceState.ParentState;
        }
        return dataProvider;
    }
}
