// Stand-in for the Unity engine's player loop and scene loading: frames of a fixed 1/30 s,
// Awake/OnEnable/Start/Update/OnDisable/OnDestroy/OnApplicationQuit sent by name, coroutines
// stepped once a frame, and scenes built in code by the start and loaded by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the player loop by hand, one frame per Step, so Time.time is FrameCount times a fixed
    /// 1/30 s rather than the real elapsed time it is in Unity. Messages reach behaviours by
    /// reflection on parameterless methods.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;

        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static string pendingScene;
        private static bool loading;

        internal static bool Loading { get { return loading; } }

        public static int FrameCount { get; private set; }

        public static string SceneName { get; private set; }

        /// <summary>Every object of the loaded scene and those kept with DontDestroyOnLoad.</summary>
        public static IReadOnlyList<GameObject> Objects { get { return objects.ToArray(); } }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void RequestLoad(string name)
        {
            pendingScene = name;
        }

        /// <summary>Ends the current scene's objects and builds the named one.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.persistent)
                    DestroyNow(go);
            }
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded.");
                return;
            }
            SceneName = name;
            int first = objects.Count;
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            for (int i = first; i < objects.Count; i++)
                RefreshActive(objects[i]);
        }

        /// <summary>One frame: Start for new behaviours, Update, coroutines, destroys, scene load.</summary>
        public static void Step()
        {
            FrameCount++;
            Time.time = FrameCount * FrameTime;
            foreach (Behaviour b in ActiveBehaviours())
            {
                if (!b.started && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (Behaviour b in ActiveBehaviours())
            {
                if (b.started && b.gameObject.activeInHierarchy)
                    Send(b, "Update");
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!coroutines.Contains(co))
                    continue;
                bool more;
                try
                {
                    // MoveNext runs once a frame whatever the routine yields, so every yield waits
                    // exactly one frame, unlike Unity, which waits on yield instructions such as
                    // WaitForSeconds.
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    more = false;
                }
                if (!more)
                    coroutines.Remove(co);
            }
            foreach (Object obj in destroyQueue.ToArray())
                DestroyNow(obj);
            destroyQueue.Clear();
            if (pendingScene != null)
                LoadScene(pendingScene);
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, then ends all objects.</summary>
        public static void Quit()
        {
            foreach (Behaviour b in ActiveBehaviours())
                Send(b, "OnApplicationQuit");
            foreach (GameObject go in objects.ToArray())
                DestroyNow(go);
            pendingScene = null;
        }

        internal static void QueueDestroy(Object obj)
        {
            destroyQueue.Add(obj);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!loading)
                RefreshActive(c.gameObject);
        }

        /// <summary>Sends Awake/OnEnable or OnDisable where an object's activeInHierarchy changed.</summary>
        internal static void RefreshActive(GameObject go)
        {
            if (loading || !objects.Contains(go))
                return;
            bool active = go.activeInHierarchy;
            if (active)
            {
                foreach (Component c in go.components.ToArray())
                {
                    // There is no enabled flag, so every behaviour on an active object gets Awake
                    // and OnEnable, unlike Unity, where a disabled component gets Awake but no
                    // OnEnable.
                    if (c is Behaviour b && !b.enabledSent)
                    {
                        if (!b.awoken)
                        {
                            b.awoken = true;
                            Send(b, "Awake");
                        }
                        b.enabledSent = true;
                        Send(b, "OnEnable");
                    }
                }
            }
            else if (go.wasActive)
            {
                foreach (Component c in go.components.ToArray())
                    Disable(c);
            }
            go.wasActive = active;
            foreach (Transform child in go.transform.children.ToArray())
                RefreshActive(child.gameObject);
        }

        private static void Disable(Component c)
        {
            if (c is Behaviour b && b.enabledSent)
            {
                b.enabledSent = false;
                coroutines.RemoveAll(co => co.owner == b);
                Send(b, "OnDisable");
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (!objects.Remove(go))
                    return;
                go.destroyed = true;
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                {
                    Disable(c);
                    if (c is Behaviour b && b.awoken)
                        Send(b, "OnDestroy");
                    c.destroyed = true;
                }
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
            }
            else if (obj is Component c && c.gameObject.components.Remove(c))
            {
                Disable(c);
                if (c is Behaviour b && b.awoken)
                    Send(b, "OnDestroy");
                c.destroyed = true;
            }
        }

        private static List<Behaviour> ActiveBehaviours()
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is Behaviour b)
                            list.Add(b);
                    }
                }
            }
            return list;
        }

        /// <summary>Calls a message method by name, private ones too; an exception is logged, as the engine does.</summary>
        private static void Send(Behaviour b, string message)
        {
            for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try
                    {
                        // A message method that returns IEnumerator is called here, but its
                        // enumerator is dropped, so its body never runs, unlike Unity, which runs
                        // such a Start as a coroutine.
                        m.Invoke(b, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException.ToString());
                    }
                    return;
                }
            }
        }
    }
}
