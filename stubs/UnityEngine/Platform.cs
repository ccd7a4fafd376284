// Engine stand-in: Debug, Application (a Linux player, never an editor), Screen, Input fed by the host, and PlayerPrefs kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { StandIn.Host.Print(Convert.ToString(message)); }
        public static void LogWarning(object message) { StandIn.Host.Print("Warning: " + message); }
        public static void LogError(object message) { StandIn.Host.Print("Error: " + message); }
        public static void LogException(Exception e)
        {
            StandIn.Host.Exceptions.Add(e);
            StandIn.Host.Print("Exception: " + e);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, tvOS = 31
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static string s_persistent;
        internal static NetworkReachability s_reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string persistentDataPath
        {
            get
            {
                if (s_persistent == null) s_persistent = Path.Combine(Path.GetTempPath(), "cooking-game-data");
                Directory.CreateDirectory(s_persistent);
                return s_persistent;
            }
        }
        public static NetworkReachability internetReachability { get { return s_reachability; } }
        /// <summary>
        /// This only flags the host and prints a line; PlayerPrefs are not written here. Unity
        /// saves PlayerPrefs to disk when the application quits.
        /// </summary>
        public static void Quit() { StandIn.Host.QuitRequested = true; StandIn.Host.Print("[app] quit"); }
        public static void OpenURL(string url) { StandIn.Host.OpenedUrls.Add(url); StandIn.Host.Print("[app] open " + url); }
    }

    public static class Screen
    {
        public static int width { get; internal set; }
        public static int height { get; internal set; }
        /// <summary>
        /// The size stays 1920 x 1080 unless the host changes it, whereas Unity reports the actual
        /// window size.
        /// </summary>
        static Screen() { width = 1920; height = 1080; }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static bool s_down, s_held, s_up;
        internal static Vector3 s_mouse;
        internal static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        internal static Vector3 s_acceleration;

        public static Vector3 mousePosition { get { return s_mouse; } }
        /// <summary>
        /// Only button 0 is fed, so buttons 1 and 2 always read false here. Unity reports the right
        /// and middle buttons as well.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }
        public static bool GetMouseButton(int button) { return button == 0 && (s_held || s_down); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_up; }
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
        public static Vector3 acceleration { get { return s_acceleration; } }
        public static bool multiTouchEnabled { get; set; }

        internal static void EndFrame()
        {
            s_down = false;
            s_up = false;
            s_keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            s_held = false;
            s_mouse = Vector3.zero;
            s_acceleration = Vector3.zero;
            multiTouchEnabled = true;
        }
    }

    /// <summary>Kept in memory and written to playerprefs.json under Application.persistentDataPath on Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return s_values;
            }
        }

        static void Set(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
        }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }

        /// <summary>Drops the in-memory values; with the file removed too, the next read starts empty.</summary>
        internal static void Reset(bool deleteFile)
        {
            if (deleteFile && File.Exists(FilePath)) File.Delete(FilePath);
            s_values = null;
        }
    }
}
