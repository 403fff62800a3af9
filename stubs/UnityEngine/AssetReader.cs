// Stand-in for Unity's asset files: reads the JSON asset format of DESIGN.md into ScriptableObjects and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
    internal sealed class AssetReader
    {
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        private readonly Func<string, Type, Object> m_resolve;
        private readonly List<Object> m_created = new List<Object>();
        private readonly List<KeyValuePair<Component, JObject>> m_components = new List<KeyValuePair<Component, JObject>>();
        private Object m_root;

        private AssetReader(Func<string, Type, Object> resolve)
        {
            m_resolve = resolve;
        }

        // Reads one asset file, named name. resolve finds another asset of the same source by its path; register sees the
        // root before its fields are read, so assets that refer to each other load once.
        internal static Object Read(string json, string name, Func<string, Type, Object> resolve, Action<Object> register)
        {
            JObject data = JObject.Parse(json);
            AssetReader reader = new AssetReader(resolve);
            if (data["$type"] != null)
            {
                Object asset = reader.CreateObject(data, typeof(Object));
                asset.name = name;
                reader.m_root = asset;
                register(asset);
                reader.Fill(asset, data);
            }
            else
            {
                GameObject prefab = reader.BuildTree(data, null);
                if (data["name"] == null)
                {
                    prefab.name = name;
                }
                reader.m_root = prefab;
                register(prefab);
                foreach (KeyValuePair<Component, JObject> pair in reader.m_components)
                {
                    reader.Fill(pair.Key, pair.Value);
                    reader.m_created.Add(pair.Key);
                }
            }
            foreach (Object created in reader.m_created)
            {
                Serializer.AfterDeserialize(created);
            }
            foreach (Object created in reader.m_created)
            {
                if (created is ScriptableObject)
                {
                    Messages.Send(created, "Awake");
                    Messages.Send(created, "OnEnable");
                }
            }
            return reader.m_root;
        }

        internal static Type FindType(string name)
        {
            Type found;
            if (s_types.TryGetValue(name, out found))
            {
                return found;
            }
            List<Assembly> assemblies = new List<Assembly>();
            try
            {
                assemblies.Add(Assembly.Load("Assembly-CSharp"));
            }
            catch (System.IO.IOException)
            {
            }
            assemblies.Add(typeof(Object).Assembly);
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in assemblies)
            {
                found = assembly.GetType(name);
                if (found != null)
                {
                    break;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.Name == name || type.FullName.Replace('+', '.') == name)
                    {
                        found = type;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            if (found == null)
            {
                throw new FormatException("Unknown type in asset: " + name);
            }
            s_types[name] = found;
            return found;
        }

        private Object CreateObject(JObject data, Type declared)
        {
            Type type = FindType((string)data["$type"]);
            if (!declared.IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
            {
                throw new FormatException(string.Format("A {0} can't stand where a {1} is expected", type.Name, declared.Name));
            }
            Object created = (Object)Activator.CreateInstance(type, true);
            Serializer.InitFields(created);
            m_created.Add(created);
            return created;
        }

        private GameObject BuildTree(JObject data, Transform parent)
        {
            GameObject go = new GameObject((string)data["name"] ?? "GameObject", true);
            go.m_activeSelf = data["active"] == null || (bool)data["active"];
            go.layer = data["layer"] == null ? 0 : (int)data["layer"];
            Transform t = go.transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            if (data["localPosition"] != null)
            {
                t.localPosition = (Vector3)ReadValue(data["localPosition"], typeof(Vector3));
            }
            if (data["localRotation"] != null)
            {
                t.localRotation = (Quaternion)ReadValue(data["localRotation"], typeof(Quaternion));
            }
            if (data["localScale"] != null)
            {
                t.localScale = (Vector3)ReadValue(data["localScale"], typeof(Vector3));
            }
            foreach (JObject componentData in (IEnumerable)data["components"] ?? new JArray())
            {
                Type type = FindType((string)componentData["$type"]);
                if (type == typeof(Transform))
                {
                    continue;
                }
                Component component = (Component)Activator.CreateInstance(type, true);
                Serializer.InitFields(component);
                go.Attach(component);
                m_components.Add(new KeyValuePair<Component, JObject>(component, componentData));
            }
            foreach (JObject childData in (IEnumerable)data["children"] ?? new JArray())
            {
                BuildTree(childData, t);
            }
            return go;
        }

        private void Fill(object target, JObject data)
        {
            List<FieldInfo> fields = Serializer.Fields(target.GetType());
            foreach (JProperty property in data.Properties())
            {
                if (property.Name == "$type")
                {
                    continue;
                }
                FieldInfo field = fields.Find(f => f.Name == property.Name || HasOldName(f, property.Name));
                if (field != null)
                {
                    field.SetValue(target, ReadValue(property.Value, field.FieldType));
                }
                else if (target is Object && property.Name == "name")
                {
                    ((Object)target).name = (string)property.Value;
                }
                else
                {
                    Debug.LogWarning(string.Format("{0} has no serialized field {1}", target.GetType().Name, property.Name));
                }
            }
        }

        private static bool HasOldName(FieldInfo field, string name)
        {
            foreach (FormerlySerializedAsAttribute old in field.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
            {
                if (old.oldName == name)
                {
                    return true;
                }
            }
            return false;
        }

        private object ReadValue(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return ReadReference((JObject)token, type);
            }
            if (type == typeof(string))
            {
                return (string)token;
            }
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (long)token);
            }
            if (type.IsPrimitive)
            {
                return token.ToObject(type);
            }
            if (type.IsArray)
            {
                JArray items = (JArray)token;
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(ReadValue(items[i], type.GetElementType()), i);
                }
                return array;
            }
            if (Serializer.IsList(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in (JArray)token)
                {
                    list.Add(ReadValue(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            if (type.IsValueType && token is JArray)
            {
                return ReadStruct((JArray)token, type);
            }
            if (type.IsValueType || Serializer.IsSerializableClass(type))
            {
                object value = Serializer.Create(type);
                Serializer.InitFields(value);
                Fill(value, (JObject)token);
                Serializer.AfterDeserialize(value);
                return value;
            }
            throw new FormatException("Can't read a " + type.Name + " from an asset");
        }

        // Vectors, colours and the like as arrays, in field order; a quaternion of three values is Euler angles.
        private object ReadStruct(JArray items, Type type)
        {
            if (type == typeof(Quaternion) && items.Count == 3)
            {
                return Quaternion.Euler((float)items[0], (float)items[1], (float)items[2]);
            }
            object value = Activator.CreateInstance(type);
            if (type == typeof(Color))
            {
                value = new Color(0, 0, 0, 1);
            }
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < items.Count && i < fields.Length; i++)
            {
                fields[i].SetValue(value, ReadValue(items[i], fields[i].FieldType));
            }
            return value;
        }

        // {"$ref": path} names another asset of the same source, "#" this file's root, "#Child/Grandchild:Type" an
        // object inside this prefab; {"$type": ...} is a new sub-asset.
        private Object ReadReference(JObject data, Type type)
        {
            if (data["$type"] != null)
            {
                Object created = CreateObject(data, type);
                Fill(created, data);
                return created;
            }
            string path = (string)data["$ref"];
            Object found;
            if (!path.StartsWith("#"))
            {
                // A component field names a prefab by its path and holds that prefab's component.
                bool component = typeof(Component).IsAssignableFrom(type);
                found = m_resolve(path, component ? typeof(GameObject) : type);
                if (component && (object)found != null)
                {
                    found = ((GameObject)found).GetComponent(type);
                }
            }
            else
            {
                string[] parts = path.Substring(1).Split(':');
                GameObject prefab = m_root as GameObject;
                if ((object)prefab == null)
                {
                    found = m_root;
                }
                else
                {
                    Transform node = parts[0].Length == 0 ? prefab.transform : prefab.transform.Find(parts[0]);
                    Type wanted = parts.Length > 1 ? FindType(parts[1]) : type;
                    found = node == null ? null : typeof(Component).IsAssignableFrom(wanted) ? node.gameObject.GetComponent(wanted) : (Object)node.gameObject;
                }
            }
            if ((object)found == null || !type.IsInstanceOfType(found))
            {
                Debug.LogError(string.Format("Asset reference {0} doesn't name a {1}", path, type.Name));
                return null;
            }
            return found;
        }
    }
}
