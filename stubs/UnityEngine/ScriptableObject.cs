// Stand-in for UnityEngine.ScriptableObject: a data object living outside the scene.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            // A type that does not derive from ScriptableObject throws on this cast, whereas Unity
            // logs an error and returns null.
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.InitFields(instance);
            Messages.Send(instance, "Awake");
            Messages.Send(instance, "OnEnable");
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
