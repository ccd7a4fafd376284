// Engine stand-in: Resources (prefabs from Resources/<path>.json, .mat materials, .png textures, blank placeholders for missing art) and WWW for StreamingAssets files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
        internal static void Reset() { s_cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            Object asset = LoadFile(path, type);
            // A missing texture, sprite or audio clip gives a cached placeholder instead of null.
            // Unity's Resources.Load returns null when no asset is at the path.
            if (asset == null)
            {
                if (type == typeof(Texture) || type == typeof(Texture2D)) asset = Cached(path + "#blank", () => Texture2D.Blank(Path.GetFileName(path)));
                else if (type == typeof(Sprite)) asset = Cached(path + "#sprite", () => Sprite.Blank(Path.GetFileName(path)));
                else if (type == typeof(AudioClip)) asset = Cached(path + "#clip", () => AudioClip.Blank(Path.GetFileName(path)));
            }
            if (asset is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)asset).GetComponent(type);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The asset is loaded at once, and the request only reports done on the next frame. Unity
        /// loads it in the background over as many frames as it takes.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest { m_asset = Load(path, type), m_doneFrame = Time.frameCount + 1 };
        }

        /// <summary>
        /// Nothing is unloaded: s_cache keeps every asset. Unity frees assets that nothing
        /// references any more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_doneFrame = Time.frameCount + 1 }; }

        static Object Cached(string key, Func<Object> make)
        {
            Object o;
            if (!s_cache.TryGetValue(key, out o) || !o) s_cache[key] = o = make();
            return o;
        }

        static Object LoadFile(string path, Type type)
        {
            string file = Path.Combine(Root, path);
            string name = Path.GetFileName(path);
            bool wantsText = type == typeof(TextAsset);
            // A .json file is built as a prefab unless a TextAsset is asked for, whereas in Unity
            // a .json file under Resources is a TextAsset.
            if (!wantsText && File.Exists(file + ".json")) return Cached(path + ".json", () => Prefabs.Build(file + ".json"));
            if (File.Exists(file + ".mat")) return Cached(path + ".mat", () => new Material { name = name });
            if (File.Exists(file + ".png"))
            {
                Texture2D tex = (Texture2D)Cached(path + ".png", () => Textures.FromFile(file + ".png", name));
                if (type != typeof(Sprite)) return tex;
                return Cached(path + "#sprite", () => Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
            }
            foreach (string ext in new[] { ".txt", ".bytes", ".json" })
                if (File.Exists(file + ext) && (wantsText || ext != ".json"))
                    return Cached(path + ext, () => new TextAsset(File.ReadAllBytes(file + ext)) { name = name });
            return null;
        }
    }

    internal static class Textures
    {
        /// <summary>An empty or undecodable file is a blank placeholder.</summary>
        internal static Texture2D FromFile(string file, string name)
        {
            byte[] data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            Texture2D t = new Texture2D(2, 2);
            if (data.Length == 0 || !t.LoadImage(data)) t = Texture2D.Blank(name);
            t.name = name;
            return t;
        }
    }

    /// <summary>Reads a local file ("file://" URLs into StreamingAssets); the result is ready on the next frame.</summary>
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_path;
        readonly int m_doneFrame;
        Texture2D m_texture;

        public WWW(string url)
        {
            // Any URL is treated as a local file path. Unity's WWW also fetches http and https
            // URLs over the network.
            m_path = url.StartsWith("file://") ? url.Substring(7) : url;
            m_doneFrame = Time.frameCount + 1;
        }

        public bool isDone { get { return Time.frameCount >= m_doneFrame; } }
        public override bool keepWaiting { get { return !isDone; } }
        public Texture2D texture
        {
            get
            {
                if (m_texture == null) m_texture = Textures.FromFile(m_path, Path.GetFileName(m_path));
                return m_texture;
            }
        }
        public Texture2D textureNonReadable
        {
            get
            {
                Texture2D t = Textures.FromFile(m_path, Path.GetFileName(m_path));
                t.m_readable = false;
                return t;
            }
        }
        public void Dispose() { }
    }

    /// <summary>
    /// Builds a prefab asset from its JSON form: { "name", "active", "tag", "layer", "components": [ { "type": "X", field: value, ... } ], "children": [ ... ] }.
    /// A string value for an object reference is a path inside the prefab ("" is the root) or "res:path" for another Resources asset.
    /// </summary>
    internal static class Prefabs
    {
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        internal static GameObject Build(string file)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                List<KeyValuePair<object, JsonElement>> fields = new List<KeyValuePair<object, JsonElement>>();
                GameObject root = Node(doc.RootElement, null, fields);
                foreach (KeyValuePair<object, JsonElement> f in fields) Apply(f.Key, f.Value, root);
                return root;
            }
        }

        static GameObject Node(JsonElement e, GameObject parent, List<KeyValuePair<object, JsonElement>> fields)
        {
            JsonElement v;
            GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : "GameObject", true);
            if (parent != null) Runtime.Reparent(go.transform, parent.transform);
            if (e.TryGetProperty("active", out v)) go.m_activeSelf = v.GetBoolean();
            if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (e.TryGetProperty("layer", out v)) go.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32();
            if (e.TryGetProperty("components", out v))
                foreach (JsonElement c in v.EnumerateArray())
                {
                    Type t = FindType(c.GetProperty("type").GetString());
                    Component comp = t == typeof(Transform) ? go.transform : go.AddComponent(t);
                    fields.Add(new KeyValuePair<object, JsonElement>(t == typeof(RectTransform) ? go.transform : comp, c));
                }
            if (e.TryGetProperty("children", out v))
                foreach (JsonElement c in v.EnumerateArray()) Node(c, go, fields);
            return go;
        }

        internal static Type FindType(string name)
        {
            Type t;
            if (s_types.TryGetValue(name, out t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null).ToArray(); } })
                .Where(x => typeof(Component).IsAssignableFrom(x) || typeof(ScriptableObject).IsAssignableFrom(x) || Serialization.IsSerializableClass(x))
                .FirstOrDefault(x => x.FullName == name) ??
                AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
            if (t == null) throw new UnityException("Prefab type not found: " + name);
            return s_types[name] = t;
        }

        static void Apply(object target, JsonElement spec, GameObject root)
        {
            foreach (JsonProperty p in spec.EnumerateObject())
            {
                if (p.Name == "type") continue;
                MemberInfo m = Member(target.GetType(), p.Name);
                if (m is FieldInfo) ((FieldInfo)m).SetValue(target, Convert(p.Value, ((FieldInfo)m).FieldType, root));
                else if (m is PropertyInfo) ((PropertyInfo)m).SetValue(target, Convert(p.Value, ((PropertyInfo)m).PropertyType, root));
                else throw new UnityException("Prefab field not found: " + target.GetType().Name + "." + p.Name);
            }
        }

        static MemberInfo Member(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                BindingFlags f = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo fi = t.GetField(name, f);
                if (fi != null) return fi;
                PropertyInfo pi = t.GetProperty(name, f);
                if (pi != null && pi.CanWrite) return pi;
            }
            return null;
        }

        static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return v.GetString();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32());
            if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t);
            if (t == typeof(LayerMask)) return (LayerMask)v.GetInt32();
            if (typeof(Object).IsAssignableFrom(t))
            {
                string s = v.GetString();
                if (s.StartsWith("res:")) return Resources.Load(s.Substring(4), t);
                Transform tr = s == "" || s == "." ? root.transform : root.transform.Find(s);
                if (tr == null) throw new UnityException("Prefab path not found: " + s);
                if (t == typeof(GameObject) || t == typeof(Object)) return tr.gameObject;
                return tr.gameObject.GetComponent(t);
            }
            if (t.IsArray)
            {
                JsonElement[] items = v.EnumerateArray().ToArray();
                Array a = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], t.GetElementType(), root), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)Activator.CreateInstance(t);
                foreach (JsonElement i in v.EnumerateArray()) l.Add(Convert(i, t.GetGenericArguments()[0], root));
                return l;
            }
            object o = Activator.CreateInstance(t, true);
            if (v.ValueKind == JsonValueKind.Array)
            {
                FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                JsonElement[] items = v.EnumerateArray().ToArray();
                for (int i = 0; i < items.Length && i < fs.Length; i++) fs[i].SetValue(o, Convert(items[i], fs[i].FieldType, root));
                return o;
            }
            Apply(o, v, root);
            return o;
        }
    }
}
