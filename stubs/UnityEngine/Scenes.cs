// Engine stand-in: scenes as a name and their root objects; SceneManager loads them (contents come from the host's scene builders) and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_done;
        internal int m_doneFrame = -1;
        internal bool m_dataLoaded;
        bool m_allow = true;

        public bool isDone { get { return m_done || (m_doneFrame >= 0 && Time.frameCount >= m_doneFrame); } }
        public float progress { get { return isDone ? 1 : m_progress; } }
        public bool allowSceneActivation { get { return m_allow; } set { m_allow = value; } }
        internal override bool keepWaiting { get { return !isDone; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData d) { m_data = d; }
        public string name { get { return m_data != null ? m_data.name : null; } }
        public int buildIndex { get { return m_data != null ? m_data.buildIndex : -1; } }
        public GameObject[] GetRootGameObjects() { return m_data.roots.Where(o => !o.m_destroyed).ToArray(); }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).m_data == m_data; }
        public override int GetHashCode() { return m_data != null ? m_data.GetHashCode() : 0; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static readonly Dictionary<string, int> s_buildIndex = new Dictionary<string, int>();
        static readonly List<KeyValuePair<AsyncOperation, KeyValuePair<string, LoadSceneMode>>> s_pending =
            new List<KeyValuePair<AsyncOperation, KeyValuePair<string, LoadSceneMode>>>();

        internal static void Reset()
        {
            s_buildIndex.Clear();
            s_pending.Clear();
            sceneLoaded = null;
        }

        public static int sceneCount { get { return Runtime.s_scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(Runtime.s_active); }
        public static Scene GetSceneAt(int index) { return new Scene(Runtime.s_scenes[index]); }

        /// <summary>
        /// Loads the scene at once, before the call returns; Unity's SceneManager.LoadScene
        /// completes the load on the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Load(sceneName, mode); }

        /// <summary>The scene loads on a later frame; progress stops at 0.9 while allowSceneActivation is false.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation();
            op.allowSceneActivation = true;
            s_pending.Add(new KeyValuePair<AsyncOperation, KeyValuePair<string, LoadSceneMode>>(op, new KeyValuePair<string, LoadSceneMode>(sceneName, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // Roots are destroyed during this call, and the only loaded scene can be unloaded too;
            // Unity unloads over later frames and refuses to unload a project's last scene.
            SceneData s = Runtime.s_scenes.FirstOrDefault(d => d.name == sceneName);
            if (s == null) return null;
            Unload(s);
            if (Runtime.s_active == s) Runtime.s_active = Runtime.s_scenes.FirstOrDefault();
            AsyncOperation op = new AsyncOperation();
            op.m_doneFrame = Time.frameCount + 1;
            return op;
        }

        internal static void ProcessLoads()
        {
            while (s_pending.Count > 0)
            {
                AsyncOperation op = s_pending[0].Key;
                if (!op.m_dataLoaded) { op.m_dataLoaded = true; op.m_progress = 0.9f; }
                if (!op.allowSceneActivation) break;
                KeyValuePair<string, LoadSceneMode> req = s_pending[0].Value;
                s_pending.RemoveAt(0);
                Load(req.Key, req.Value);
                op.m_done = true;
            }
        }

        static void Unload(SceneData s)
        {
            foreach (GameObject root in s.roots.ToArray()) Runtime.DestroyNow(root);
            Runtime.s_scenes.Remove(s);
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in Runtime.s_scenes.ToArray()) Unload(old);
            int index;
            // Build indices here are handed out in order of first load, starting at 0, rather than
            // taken from the build settings as in Unity.
            if (!s_buildIndex.TryGetValue(name, out index)) s_buildIndex[name] = index = s_buildIndex.Count;
            SceneData s = new SceneData { name = name, buildIndex = index };
            Runtime.s_scenes.Add(s);
            if (mode == LoadSceneMode.Single || Runtime.s_active == null) Runtime.s_active = s;
            StandIn.Host.Print("[scene] loaded " + name + " (" + mode + ")");
            SceneData building = Runtime.s_building;
            Runtime.s_building = s;
            Runtime.s_suspended++;
            try
            {
                Action build;
                // A name with no registered builder still yields an empty, loaded scene here,
                // where Unity logs an error and loads nothing.
                if (StandIn.Host.Scenes.TryGetValue(name, out build)) build();
            }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                Runtime.s_suspended--;
                Runtime.s_building = building;
            }
            if (Runtime.s_suspended == 0)
                foreach (GameObject root in s.roots.ToArray())
                    if (root.activeInHierarchy) Runtime.Activate(root);
            if (sceneLoaded != null) sceneLoaded(new Scene(s), mode);
        }
    }
}
