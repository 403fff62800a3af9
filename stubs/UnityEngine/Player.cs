// Stand-in for the Unity player loop; the host API (Frame, Reset) that the example and the tests drive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Player
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_scripts = new List<MonoBehaviour>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        internal static int s_frame;

        // Other parts of the stand-in clear their own caches here.
        internal static event Action Resetting;

        // Raised at the start of each frame, for work the engine finishes "on the next frame".
        internal static event Action FrameStarted;

        // Runs one frame: Start for new scripts, then FixedUpdate, Update, coroutines, LateUpdate, OnGUI, and the destroys asked for.
        public static void Frame(float deltaTime)
        {
            s_frame++;
            Time.Advance(deltaTime);
            if (FrameStarted != null)
            {
                FrameStarted();
            }
            foreach (MonoBehaviour script in s_scripts.ToArray())
            {
                if (!script.m_started && script.isActiveAndEnabled)
                {
                    script.m_started = true;
                    Messages.Send(script, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, whatever deltaTime is, unlike Unity,
            // which runs it zero or more times a frame to keep a fixed timestep.
            Run("FixedUpdate");
            Run("Update");
            foreach (MonoBehaviour script in s_scripts.ToArray())
            {
                foreach (Coroutine coroutine in script.m_coroutines.ToArray())
                {
                    if (script.m_gameObject.IsLive && coroutine.Ready)
                    {
                        coroutine.Step();
                    }
                }
                script.m_coroutines.RemoveAll(c => c.m_done);
            }
            Run("LateUpdate");
            // OnGUI runs once per frame here, unlike Unity, which calls it once per GUI event, so
            // it can run several times a frame.
            Run("OnGUI");
            foreach (Object obj in s_pendingDestroy.ToArray())
            {
                DestroyNow(obj);
            }
            s_pendingDestroy.Clear();
        }

        // Destroys every scene object and clears the asset caches, PlayerPrefs in memory and Time.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_objects.Clear();
            s_scripts.Clear();
            s_pendingDestroy.Clear();
            s_frame = 0;
            Time.Clear();
            if (Resetting != null)
            {
                Resetting();
            }
        }

        private static void Run(string message)
        {
            foreach (MonoBehaviour script in s_scripts.ToArray())
            {
                if (script.m_started && script.isActiveAndEnabled)
                {
                    Messages.Send(script, message);
                }
            }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.IsLive)
                {
                    yield return go;
                }
            }
        }

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static void Register(Component component)
        {
            MonoBehaviour script = component as MonoBehaviour;
            if ((object)script != null)
            {
                s_scripts.Add(script);
            }
        }

        // Awake once, then OnEnable when the script is enabled.
        internal static void Wake(Component component)
        {
            MonoBehaviour script = component as MonoBehaviour;
            if ((object)script == null || script.m_destroyed)
            {
                return;
            }
            if (!script.m_awoken)
            {
                script.m_awoken = true;
                Messages.Send(script, "Awake");
            }
            if (script.enabled && !script.m_onEnabled && script.m_gameObject.IsLive)
            {
                script.m_onEnabled = true;
                Messages.Send(script, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour script)
        {
            if (script.m_onEnabled)
            {
                script.m_onEnabled = false;
                Messages.Send(script, "OnDisable");
            }
        }

        // The object has just become active in the scene: wake it and its active children.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                Wake(c);
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour script = c as MonoBehaviour;
                if ((object)script != null)
                {
                    Disable(script);
                    script.m_coroutines.Clear();
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!s_pendingDestroy.Contains(obj))
            {
                s_pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                if (go.IsLive)
                {
                    Deactivate(go);
                }
                DestroyTree(go);
                if (go.transform.m_parent != null)
                {
                    go.transform.m_parent.m_children.Remove(go.transform);
                    go.transform.m_parent = null;
                }
                return;
            }
            Component component = obj as Component;
            if ((object)component != null)
            {
                // A Transform is silently left in place here, whereas Unity refuses to destroy it
                // and logs an error.
                if (component is Transform)
                {
                    return;
                }
                MonoBehaviour script = component as MonoBehaviour;
                if ((object)script != null)
                {
                    Disable(script);
                }
                DestroyComponent(component);
                component.m_gameObject.m_components.Remove(component);
                return;
            }
            Messages.Send(obj, "OnDisable");
            Messages.Send(obj, "OnDestroy");
            obj.m_destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component c in go.m_components.ToArray())
            {
                DestroyComponent(c);
            }
            go.m_destroyed = true;
            s_objects.Remove(go);
        }

        private static void DestroyComponent(Component component)
        {
            MonoBehaviour script = component as MonoBehaviour;
            if ((object)script != null)
            {
                if (script.m_awoken)
                {
                    Messages.Send(script, "OnDestroy");
                }
                script.m_coroutines.Clear();
                s_scripts.Remove(script);
            }
            component.m_destroyed = true;
        }
    }
}
