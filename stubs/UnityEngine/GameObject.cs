// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components, with active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        private Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
            Player.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        // Makes an object that is neither in the scene nor awake yet: a prefab asset or a clone under construction.
        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            m_isAsset = isAsset;
            m_transform = new Transform();
            Attach(m_transform);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        /// <summary>
        /// This stub keeps any int, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        /// <summary>
        /// This is internal in this stub, unlike Unity, where activeInHierarchy is public.
        /// </summary>
        internal bool activeInHierarchy
        {
            get
            {
                Transform parent = m_transform.parent;
                return m_activeSelf && ((object)parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        // Active in the running scene: the lifecycle only runs for such objects.
        internal bool IsLive
        {
            get { return !m_isAsset && !m_destroyed && activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf)
            {
                return;
            }
            bool wasLive = IsLive;
            m_activeSelf = value;
            if (!wasLive && IsLive)
            {
                Player.Activate(this);
            }
            else if (wasLive && !IsLive)
            {
                Player.Deactivate(this);
            }
        }

        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Serializer.InitFields(component);
            Attach(component);
            if (!m_isAsset)
            {
                Player.Register(component);
                if (IsLive)
                {
                    Player.Wake(component);
                }
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        /// <summary>
        /// This is internal in this stub, so scripts reach it only through
        /// Component.GetComponents&lt;T&gt;, unlike Unity, where GameObject.GetComponents is
        /// public.
        /// </summary>
        internal Component[] GetComponents(Type type)
        {
            return m_components.FindAll(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public Component GetComponentInChildren(Type type)
        {
            Component[] found = GetComponentsInChildren(type, false);
            return found.Length > 0 ? found[0] : null;
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            Component[] found = GetComponentsInChildren(typeof(T), includeInactive);
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    found.Add(c);
                }
            }
            foreach (Transform child in m_transform.m_children)
            {
                child.gameObject.CollectInChildren(type, includeInactive, found);
            }
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.SendToObject(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
            }
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Broadcast(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("BroadcastMessage {0} has no receiver!", methodName));
            }
        }

        private bool Broadcast(string methodName, object value)
        {
            bool received = Messages.SendToObject(this, methodName, value);
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                received |= child.gameObject.Broadcast(methodName, value);
            }
            return received;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Player.SceneObjects())
            {
                // This stub compares only the whole name, so a path such as "Arm/Hand" matches
                // nothing unless an object carries that exact name, unlike Unity, which follows a
                // name containing a slash down the hierarchy.
                if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
