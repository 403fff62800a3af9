// Stand-in for Unity's serialization of script fields: which fields are serialized, new objects without
// null serialized fields, and the field copy that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// This stub stops filling and copying nested serializable classes after seven levels,
        /// below Unity's depth limit of ten, so deeper levels stay null here where Unity still
        /// fills them.
        /// </summary>
        private const int c_maxDepth = 7;
        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        // Instance fields that are public or [SerializeField], not [NonSerialized], of a serializable type; base classes first.
        internal static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> fields;
            if (s_fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            fields = type.BaseType == null ? new List<FieldInfo>() : new List<FieldInfo>(Fields(type.BaseType));
            foreach (FieldInfo field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                bool marked = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                if (marked && !field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly && IsSerializable(field.FieldType))
                {
                    fields.Add(field);
                }
            }
            s_fields[type] = fields;
            return fields;
        }

        internal static bool IsSerializable(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsElement(type.GetElementType());
            }
            if (IsList(type))
            {
                return IsElement(type.GetGenericArguments()[0]);
            }
            return IsElement(type);
        }

        private static bool IsElement(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && type.Assembly == typeof(Object).Assembly) || IsSerializableClass(type);
        }

        // A [Serializable] class or struct of the game's own code or of the engine, kept by value.
        internal static bool IsSerializableClass(Type type)
        {
            return !type.IsPrimitive && !type.IsEnum && !type.IsAbstract && !type.IsGenericType && !type.IsArray
                && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly
                && !typeof(Object).IsAssignableFrom(type);
        }

        internal static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        // A serializable class is made with its parameterless constructor, or uninitialised when it has none, as Unity does.
        internal static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // Gives every serialized string ("" as Unity does), array, list and serializable-class field a value, so none is null.
        internal static void InitFields(object target)
        {
            InitFields(target, 0);
        }

        private static void InitFields(object target, int depth)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                if (field.GetValue(target) != null)
                {
                    continue;
                }
                Type type = field.FieldType;
                if (type == typeof(string))
                {
                    field.SetValue(target, "");
                }
                else if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (IsList(type))
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (IsSerializableClass(type) && !type.IsValueType && depth < c_maxDepth)
                {
                    object value = Create(type);
                    InitFields(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }

        // Copies the serialized fields of source into target; references found in remap point at their clones.
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> remap)
        {
            CopyFields(source, target, remap, 0);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> remap, int depth)
        {
            foreach (FieldInfo field in Fields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, remap, depth));
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> remap, int depth)
        {
            // A null value stays null in the copy, whereas Unity's Instantiate, whose serializer
            // has no null for serialized strings, arrays, lists or custom classes, gives the clone
            // an empty string, an empty array or list, or a new default instance.
            if (value == null)
            {
                return null;
            }
            Object reference = value as Object;
            if ((object)reference != null)
            {
                Object clone;
                return remap != null && remap.TryGetValue(reference, out clone) ? clone : reference;
            }
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(CopyValue(source.GetValue(i), type.GetElementType(), remap, depth), i);
                }
                return copy;
            }
            if (IsList(type))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, type.GetGenericArguments()[0], remap, depth));
                }
                return copy;
            }
            if (IsSerializableClass(type) && !type.IsValueType)
            {
                if (depth >= c_maxDepth)
                {
                    return null;
                }
                object copy = Create(type);
                CopyFields(value, copy, remap, depth + 1);
                AfterDeserialize(copy);
                return copy;
            }
            // A struct comes back as a plain copy, so arrays, lists and engine-object references
            // inside a [Serializable] struct are shared with the original and not pointed at
            // clones, whereas Unity's Instantiate copies them deeply and remaps them.
            return value;
        }

        internal static void AfterDeserialize(object target)
        {
            ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                receiver.OnAfterDeserialize();
            }
        }

        // Instantiate of an object that is not part of a scene hierarchy, such as a ScriptableObject.
        internal static Object CloneObject(Object original)
        {
            ISerializationCallbackReceiver receiver = original as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                receiver.OnBeforeSerialize();
            }
            Object clone = (Object)Create(original.GetType());
            CopyFields(original, clone, null);
            clone.name = original.name + "(Clone)";
            AfterDeserialize(clone);
            if (clone is ScriptableObject)
            {
                Messages.Send(clone, "Awake");
                Messages.Send(clone, "OnEnable");
            }
            return clone;
        }

        // Instantiate of a GameObject: the whole hierarchy is cloned, references into it are pointed at the clones,
        // and the clone is woken as AddComponent would.
        internal static GameObject CloneGameObject(GameObject original, Dictionary<Object, Object> remap)
        {
            if (remap == null)
            {
                remap = new Dictionary<Object, Object>();
            }
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(original, remap, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, remap);
            }
            clone.name = original.name + "(Clone)";
            clone.transform.localPosition = original.transform.position;
            clone.transform.localRotation = original.transform.rotation;
            Register(clone);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                AfterDeserialize(pair.Value);
            }
            if (clone.IsLive)
            {
                Player.Activate(clone);
            }
            return clone;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> remap, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject clone = new GameObject(original.name, true);
            clone.m_activeSelf = original.m_activeSelf;
            clone.layer = original.layer;
            clone.hideFlags = original.hideFlags;
            remap[original] = clone;
            remap[original.transform] = clone.transform;
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clone.transform.localScale = original.transform.localScale;
            foreach (Component component in original.m_components)
            {
                if (component is Transform)
                {
                    continue;
                }
                ISerializationCallbackReceiver receiver = component as ISerializationCallbackReceiver;
                if (receiver != null)
                {
                    receiver.OnBeforeSerialize();
                }
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    ((Behaviour)copy).SetEnabledQuietly(behaviour.enabled);
                }
                clone.Attach(copy);
                remap[component] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(component, copy));
            }
            foreach (Transform child in original.transform.m_children)
            {
                GameObject childClone = CloneTree(child.gameObject, remap, pairs);
                childClone.transform.m_parent = clone.transform;
                clone.transform.m_children.Add(childClone.transform);
            }
            return clone;
        }

        // Puts a built hierarchy into the scene.
        internal static void Register(GameObject go)
        {
            go.m_isAsset = false;
            Player.Register(go);
            foreach (Component c in go.m_components)
            {
                Player.Register(c);
            }
            foreach (Transform child in go.transform.m_children)
            {
                Register(child.gameObject);
            }
        }
    }
}
