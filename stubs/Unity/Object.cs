// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// MonoBehaviour, Transform): only what the scripts and the start call. The engine itself is a
// host program that isn't rebuilt; Engine.cs runs the frames and the lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void Destroy(Object obj)
        {
            Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj is Component c ? c.gameObject : obj as GameObject;
            // Only this object is flagged, not its children, so LoadScene still ends a child of a
            // kept object, unlike Unity, which keeps the whole hierarchy and accepts only root
            // objects.
            go.persistent = true;
        }

        /// <summary>First component of type T on an object that is active in the hierarchy.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.Objects)
            {
                if (go.activeInHierarchy)
                {
                    T found = go.GetComponent<T>();
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        internal bool wasActive;
        private bool active = true;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
            Engine.RefreshActive(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                    return found;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (components.Find(c => req.m_Type0.IsInstanceOfType(c)) == null)
                    AddComponent(req.m_Type0);
            }
            Component added = (Component)Activator.CreateInstance(type);
            added.gameObject = this;
            // The name is copied once, so renaming the GameObject later leaves its components'
            // names as they were, unlike Unity, where Component.name is the GameObject's name.
            added.name = name;
            components.Add(added);
            Engine.ComponentAdded(added);
            return added;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.Objects)
            {
                if (go.tag == tag && go.activeInHierarchy)
                    return go;
            }
            // An unknown tag gives null in this stub, unlike Unity, which throws when the tag is
            // not defined.
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool awoken;
        internal bool started;
        internal bool enabledSent;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, then one step each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = this, routine = routine };
            if (routine.MoveNext())
                Engine.coroutines.Add(co);
            return co;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public class Transform : Component
    {
        private Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform parent
        {
            get { return parentRef; }
            set
            {
                if (parentRef != null)
                    parentRef.children.Remove(this);
                parentRef = value;
                if (value != null)
                    value.children.Add(this);
                // Only the child lists change and localPosition is kept as set, unlike Unity,
                // which by default keeps the world position when the parent changes.
                Engine.RefreshActive(gameObject);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
