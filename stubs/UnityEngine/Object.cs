// Engine stand-in: Object, GameObject, Component, Behaviour and MonoBehaviour with Unity's lifecycle, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        static int s_nextId = 1;
        internal int m_id = s_nextId++;
        string m_name = "";
        internal bool m_destroyed;

        /// <summary>
        /// Still readable after Destroy in this stub; Unity throws MissingReferenceException for a
        /// destroyed object.
        /// </summary>
        public virtual string name { get { return m_name; } set { m_name = value; } }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object o) { Object other = o as Object; return (o == null || other != null) && this == other; }
        public override int GetHashCode() { return m_id; }

        internal static bool Alive(Object o) { return (object)o != null && !o.m_destroyed; }

        /// <summary>Instantiate of an asset (material, texture, scriptable object): a copy with a new identity.</summary>
        internal virtual Object InternalClone()
        {
            Object c = (Object)MemberwiseClone();
            c.m_id = s_nextId++;
            c.m_destroyed = false;
            return c;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null, bn = (object)b == null;
            if (an && bn) return true;
            if (bn) return a.m_destroyed;
            if (an) return b.m_destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        public static Object Instantiate(Object original) { return Runtime.Instantiate(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Runtime.Instantiate(original); }

        /// <summary>Takes effect at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t = 0) { Runtime.DestroyLater(obj, t); }
        /// <summary>
        /// Unity refuses to destroy an asset unless allowDestroyingAssets is true; this stub
        /// ignores the flag.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { Runtime.DestroyNow(obj); }
        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj, float t = 0) { Runtime.DestroyLater(obj, t); }
        public static void DontDestroyOnLoad(Object target) { Runtime.DontDestroyOnLoad(target); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Runtime.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                    if (c is T && (!(c is Behaviour) || ((Behaviour)c).enabled)) return (T)(Object)c;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal SceneData m_scene;
        string m_tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_isAsset = asset;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!asset) Runtime.AddRoot(this, null);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_isAsset || m_destroyed) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public string tag
        {
            get { return m_tag; }
            set { Tags.Check(value); m_tag = value; }
        }
        public bool CompareTag(string t) { return m_tag == t; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Runtime.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return Runtime.AddComponent(this, type); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(m_transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.gameObject.activeInHierarchy && !t.gameObject.m_isAsset) return;
            foreach (Component c in t.gameObject.m_components) if (!c.m_destroyed && c is T) list.Add((T)(object)c);
            foreach (Transform ch in t.m_children.ToArray()) Collect(ch, inactive, list);
        }
        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too in this stub; Unity's GetComponentInParent skips
            // inactive GameObjects by default.
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>"/Name" searches root objects only; "A/B" is a path below any object named A; a plain name searches every active object.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.StartsWith("/"))
            {
                string[] parts = name.Substring(1).Split(new[] { '/' }, 2);
                foreach (GameObject root in Runtime.Roots())
                {
                    if (root.name != parts[0]) continue;
                    Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            if (name.Contains("/"))
            {
                foreach (GameObject go in Runtime.LiveObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    Transform t = go.transform.Find(name.Substring(name.IndexOf('/') + 1));
                    if (go.name == name.Substring(0, name.IndexOf('/')) && t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Runtime.LiveObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            Tags.Check(tag);
            foreach (GameObject go in Runtime.LiveObjects())
                if (go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }

    /// <summary>The project's tag list: Unity's built-in tags and the project's "Canvas".</summary>
    internal static class Tags
    {
        static readonly HashSet<string> s_tags = new HashSet<string> {
            "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController", "Canvas" };
        public static void Check(string tag)
        {
            if (!s_tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.m_transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                Runtime.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnabled, m_started, m_startQueued;

        public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine, null); }

        /// <summary>Starts the parameterless IEnumerator method of that name.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            System.Reflection.MethodInfo m = Runtime.FindMessage(GetType(), methodName, typeof(IEnumerator));
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Runtime.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        public void StopCoroutine(string methodName) { Runtime.StopCoroutines(this, c => c.m_name == methodName); }

        public void Invoke(string methodName, float time) { Runtime.Invoke(this, methodName, time); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        internal override Object InternalClone()
        {
            Object c = (Object)Activator.CreateInstance(GetType(), true);
            foreach (System.Reflection.FieldInfo f in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (Serialization.IsSerialized(f)) f.SetValue(c, Serialization.Copy(f.GetValue(this), new Dictionary<object, object>(), 0));
            return c;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T o = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.InitFields(o, 0);
            return o;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
    }
}
