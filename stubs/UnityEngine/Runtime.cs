// Engine stand-in: the player loop (Awake/OnEnable/Start/Update/OnDisable/OnDestroy), coroutines, Invoke, deferred Destroy, Instantiate and the serialized-field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
        internal virtual bool keepWaiting { get { return false; } }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal string m_name;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_yieldFrame, m_yieldPass;
        internal float m_resumeAt;
        internal bool m_done;
        internal override bool keepWaiting { get { return !m_done; } }
    }

    /// <summary>
    /// Only time and frameCount exist here, and time grows by whatever step the host passes, with
    /// no time scale. In Unity, Time also offers deltaTime and other clocks, and Time.time, and
    /// with it WaitForSeconds, follows Time.timeScale.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    internal class SceneData
    {
        public string name;
        public int buildIndex;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class Runtime
    {
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static SceneData s_active, s_building;
        internal static SceneData s_dontDestroy;
        internal static int s_suspended;
        internal static Action<float> s_tweenTick;
        internal static Action s_reset;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static int s_pass;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float at; }

        internal static void Reset()
        {
            // Further passes catch objects made by OnDestroy handlers (a singleton asked for again).
            for (int pass = 0; pass < 3 && s_objects.Count > 0; pass++)
                foreach (GameObject go in s_objects.ToArray()) if (go.transform.m_parent == null) DestroyNow(go);
            s_objects.Clear(); s_behaviours.Clear(); s_pendingStart.Clear(); s_coroutines.Clear();
            s_invokes.Clear(); s_destroyQueue.Clear(); s_scenes.Clear();
            s_active = s_building = null;
            s_dontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
            s_suspended = 0;
            Time.time = 0; Time.frameCount = 0;
            if (s_reset != null) s_reset();
        }

        // ---- objects and scenes ----

        internal static IEnumerable<GameObject> LiveObjects() { return s_objects.Where(o => !o.m_destroyed).ToArray(); }

        internal static IEnumerable<GameObject> Roots()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (SceneData s in s_scenes) list.AddRange(s.roots);
            if (s_dontDestroy != null) list.AddRange(s_dontDestroy.roots);
            return list.Where(o => !o.m_destroyed).ToArray();
        }

        internal static SceneData TargetScene()
        {
            if (s_building != null) return s_building;
            if (s_active == null)
            {
                s_active = new SceneData { name = "", buildIndex = -1 };
                s_scenes.Add(s_active);
            }
            return s_active;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.m_scene = scene ?? TargetScene();
            go.m_scene.roots.Add(go);
            s_objects.Add(go);
        }

        internal static void Reparent(Transform t, Transform p)
        {
            GameObject go = t.gameObject;
            bool was = go.activeInHierarchy;
            SceneData oldScene = t.root.gameObject.m_scene;
            if (t.m_parent != null) t.m_parent.m_children.Remove(t);
            else if (go.m_scene != null) go.m_scene.roots.Remove(go);
            t.m_parent = p;
            if (p != null) p.m_children.Add(t);
            else if (!go.m_isAsset)
            {
                go.m_scene = oldScene ?? TargetScene();
                go.m_scene.roots.Add(go);
            }
            ActiveChanged(go, was);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go == null || go.m_isAsset) return;
            GameObject root = go.transform.root.gameObject;
            if (root.m_scene != null) root.m_scene.roots.Remove(root);
            root.m_scene = s_dontDestroy;
            s_dontDestroy.roots.Add(root);
        }

        // ---- lifecycle ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent asking for invalid type " + type.Name);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform)) { ToRect(go); return go.transform; }
            if (typeof(Renderer).IsAssignableFrom(type) && go.GetComponent<Renderer>() != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = go;
            go.m_components.Add(c);
            if (!IsEngineType(type)) Serialization.InitFields(c, 0);
            if (c is Collider2D) ((Collider2D)c).FitSprite();
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !go.m_isAsset)
            {
                s_behaviours.Add(mb);
                if (s_suspended == 0 && go.activeInHierarchy) Wake(mb);
            }
            return c;
        }

        internal static void ToRect(GameObject go)
        {
            Transform old = go.m_transform;
            if (old is RectTransform) return;
            RectTransform rt = new RectTransform();
            rt.m_gameObject = go;
            rt.CopyFrom(old);
            rt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            foreach (Transform c in old.m_children) { c.m_parent = rt; rt.m_children.Add(c); }
            go.m_components[0] = rt;
            go.m_transform = rt;
            old.m_destroyed = true;
        }

        internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Runtime).Assembly; }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (s_suspended > 0 || go.m_isAsset) return;
            bool now = go.activeInHierarchy;
            if (!was && now) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        internal static void Activate(GameObject go)
        {
            if (s_suspended > 0) return;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_destroyed) Wake(mb);
            }
            foreach (Transform ch in go.transform.m_children.ToArray())
                if (ch.gameObject.activeInHierarchy) Activate(ch.gameObject);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
                if (mb.m_destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.m_enabled && !mb.m_onEnabled)
            {
                mb.m_onEnabled = true;
                Send(mb, "OnEnable");
                if (!mb.m_started && !mb.m_startQueued)
                {
                    mb.m_startQueued = true;
                    s_pendingStart.Add(mb);
                }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null) continue;
                StopCoroutines(mb, co => true);
                if (mb.m_onEnabled)
                {
                    mb.m_onEnabled = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (Transform ch in go.transform.m_children.ToArray()) Deactivate(ch.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.gameObject.m_isAsset || s_suspended > 0) return;
            if (mb.m_enabled && mb.gameObject.activeInHierarchy) Wake(mb);
            else if (!mb.m_enabled && mb.m_onEnabled)
            {
                mb.m_onEnabled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, Type returnType)
        {
            string key = type.FullName + ":" + name + ":" + returnType;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0 && (returnType == null || returnType.IsAssignableFrom(m.ReturnType)));
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMessage(mb.GetType(), message, null);
            if (m == null) return;
            object r = Call(mb, m);
            if (r is IEnumerator && message == "Start") StartCoroutine(mb, (IEnumerator)r, null);
        }

        static object Call(object target, MethodInfo m)
        {
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- the frame ----

        internal static void Frame(float dt)
        {
            // What the host destroyed between frames goes first, as at the end of a frame: it gets no Start.
            RunDestroyQueue();
            Time.frameCount++;
            Time.time += dt;
            SceneManagement.SceneManager.ProcessLoads();
            RunStarts();
            // This stub never sends FixedUpdate and runs no physics step. Unity's player loop
            // calls FixedUpdate on enabled behaviours at a fixed rate ahead of Update.
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (mb.m_started && mb.m_onEnabled && !mb.m_destroyed) Send(mb, "Update");
            RunInvokes();
            RunCoroutines(false);
            if (s_tweenTick != null) s_tweenTick(dt);
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (mb.m_started && mb.m_onEnabled && !mb.m_destroyed) Send(mb, "LateUpdate");
            RunCoroutines(true);
            RunDestroyQueue();
        }

        static void RunStarts()
        {
            MonoBehaviour[] list = s_pendingStart.ToArray();
            s_pendingStart.Clear();
            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_destroyed) continue;
                if (!mb.m_onEnabled) { s_pendingStart.Add(mb); continue; }
                mb.m_started = true;
                mb.m_startQueued = false;
                Send(mb, "Start");
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_owner = owner, m_name = name };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            StepCoroutine(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
                if (co.m_owner == (object)owner && which(co)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.m_done = true;
            s_coroutines.Remove(co);
        }

        static void StepCoroutine(Coroutine co)
        {
            while (!co.m_done)
            {
                if (co.m_stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    // A finished nested routine hands back to its parent on the next frame.
                    Wait(co, null);
                    return;
                }
                object cur = top.Current;
                if (cur is IEnumerator) { co.m_stack.Push((IEnumerator)cur); continue; }
                Wait(co, cur);
                return;
            }
        }

        static void Wait(Coroutine co, object y)
        {
            co.m_wait = y;
            co.m_yieldFrame = Time.frameCount;
            co.m_yieldPass = s_pass;
            if (y is WaitForSeconds) co.m_resumeAt = Time.time + ((WaitForSeconds)y).m_seconds;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.m_yieldPass == s_pass) return false;
            object y = co.m_wait;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (y is WaitForSeconds) return Time.time >= co.m_resumeAt - 1e-4f;
            if (y is YieldInstruction) return !((YieldInstruction)y).keepWaiting;
            return Time.frameCount > co.m_yieldFrame;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            s_pass++;
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, endOfFrame)) StepCoroutine(co);
            }
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time });
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.owner.m_destroyed) { s_invokes.Remove(e); continue; }
                if (Time.time < e.at - 1e-4f) continue;
                s_invokes.Remove(e);
                MethodInfo m = FindMessage(e.owner.GetType(), e.method, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else Call(e.owner, m);
            }
        }

        // ---- Destroy ----

        internal static void DestroyLater(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void RunDestroyQueue()
        {
            foreach (KeyValuePair<Object, float> e in s_destroyQueue.ToArray())
            {
                if (Time.time < e.Value - 1e-4f) continue;
                s_destroyQueue.Remove(e);
                DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject) DestroyObject((GameObject)o);
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component) DestroyComponent((Component)o, true);
            else o.m_destroyed = true;
        }

        static void DestroyObject(GameObject go)
        {
            if (!go.m_isAsset) Farewell(go);
            Transform t = go.transform;
            if (t.m_parent != null) t.m_parent.m_children.Remove(t);
            else if (go.m_scene != null) go.m_scene.roots.Remove(go);
            MarkDestroyed(go);
        }

        static void Farewell(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                if (mb.m_onEnabled) { mb.m_onEnabled = false; Send(mb, "OnDisable"); }
                if (mb.m_awoken) Send(mb, "OnDestroy");
            }
            foreach (Transform ch in go.transform.m_children.ToArray()) Farewell(ch.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            s_objects.Remove(go);
            foreach (Component c in go.m_components) DestroyComponent(c, false);
            foreach (Transform ch in go.transform.m_children.ToArray()) MarkDestroyed(ch.gameObject);
        }

        static void DestroyComponent(Component c, bool callbacks)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (callbacks && mb.m_onEnabled) { mb.m_onEnabled = false; Send(mb, "OnDisable"); }
                if (callbacks && mb.m_awoken) Send(mb, "OnDestroy");
                StopCoroutines(mb, co => true);
                s_invokes.RemoveAll(e => e.owner == (object)mb);
                s_behaviours.Remove(mb);
            }
            if (callbacks) c.gameObject.m_components.Remove(c);
            c.m_destroyed = true;
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (src == null)
            {
                Object copy = original.InternalClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            s_suspended++;
            try
            {
                clone = CloneTree(src, map, null);
                foreach (KeyValuePair<object, object> pair in map.ToArray())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyComponent((Component)pair.Key, (Component)pair.Value, map);
                clone.name = src.name + "(Clone)";
                if (src.transform.m_parent != null)
                {
                    clone.transform.m_localPosition = src.transform.position;
                    clone.transform.m_localRotation = src.transform.rotation;
                    clone.transform.m_localScale = src.transform.lossyScale;
                }
            }
            finally { s_suspended--; }
            if (s_suspended == 0 && clone.activeInHierarchy) Activate(clone);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, GameObject parent)
        {
            GameObject g = new GameObject(src.name);
            g.m_activeSelf = src.m_activeSelf;
            g.layer = src.layer;
            g.tag = src.tag;
            if (src.transform is RectTransform) ToRect(g);
            g.transform.CopyFrom(src.transform);
            if (parent != null) Reparent(g.transform, parent.transform);
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_gameObject = g;
                g.m_components.Add(n);
                if (n is MonoBehaviour) s_behaviours.Add((MonoBehaviour)n);
                map[c] = n;
            }
            foreach (Transform ch in src.transform.m_children) CloneTree(ch.gameObject, map, g);
            return g;
        }

        static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            bool engine = IsEngineType(from.GetType());
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if ((engine && IsEngineType(t)) || Serialization.IsSerialized(f))
                        f.SetValue(to, Serialization.Copy(f.GetValue(from), map, 0));
            if (from is Behaviour) ((Behaviour)to).m_enabled = ((Behaviour)from).m_enabled;
        }
    }

    internal static class Serialization
    {
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType, true);
        }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.IsValueType && Runtime.IsEngineType(t)) return true;
            return IsSerializableClass(t);
        }

        internal static bool IsSerializableClass(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType || t.IsAbstract || t.IsPrimitive) return false;
            if ((t.Attributes & TypeAttributes.Serializable) == 0) return false;
            return t.Namespace == null || !t.Namespace.StartsWith("System");
        }

        /// <summary>Unity never leaves a serialized field null: strings become "", arrays and lists empty, serializable classes new instances.</summary>
        internal static void InitFields(object o, int depth)
        {
            if (depth > 7) return;
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!IsSerialized(f)) continue;
                    object v = f.GetValue(o);
                    Type ft = f.FieldType;
                    if (v != null)
                    {
                        if (!ft.IsValueType && IsSerializableClass(ft)) InitFields(v, depth + 1);
                        continue;
                    }
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (IsSerializableClass(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        v = Activator.CreateInstance(ft, true);
                        InitFields(v, depth + 1);
                    }
                    if (v != null) f.SetValue(o, v);
                }
            }
        }

        /// <summary>Copies a field value for Instantiate: references into the cloned tree are redirected to the clone.</summary>
        internal static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            Type t = v.GetType();
            if (t.IsValueType || v is string || depth > 7) return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) n.Add(Copy(e, map, depth + 1));
                return n;
            }
            if (IsSerializableClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object n = Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (IsSerialized(f)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }
    }
}
