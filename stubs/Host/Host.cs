// Host side of the engine stand-in (for the example and the tests only): scene builders, stepping simulated time and feeding input.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Host
    {
        /// <summary>What each scene holds: called while the scene loads, before its objects wake.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly List<string> Log = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        /// <summary>Print log lines to the console as they come.</summary>
        public static bool Echo;
        public static float FrameTime = 1f / 60;

        internal static void Print(string line)
        {
            Log.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        /// <summary>Destroys every object and scene and starts the clock, input and PlayerPrefs from nothing.</summary>
        public static void Reset()
        {
            Runtime.Reset();
            SceneManager.Reset();
            UnityEngine.Resources.Reset();
            Input.Reset();
            PlayerPrefs.Reset(true);
            Scenes.Clear();
            Log.Clear();
            Exceptions.Clear();
            OpenedUrls.Clear();
            QuitRequested = false;
            AudioListener.volume = 1;
            Application.s_reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            UnityEngine.Random.InitState(1);
        }

        public static NetworkReachability Reachability { set { Application.s_reachability = value; } }

        /// <summary>Loads a scene at once; its builder is registered under the same name.</summary>
        public static void LoadScene(string name, Action build, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Scenes[name] = build;
            SceneManager.LoadScene(name, mode);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Runtime.Frame(FrameTime);
                Input.EndFrame();
            }
        }

        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-4f) Step();
        }

        /// <summary>Steps until the condition holds; false if it did not within the time.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Step();
            }
            return true;
        }

        // ---- pointer and keys, as Input reports them on the next frame ----

        public static void PointerDown(Vector2 screen)
        {
            Input.s_mouse = screen;
            Input.s_down = true;
            Input.s_held = true;
        }
        public static void PointerMove(Vector2 screen) { Input.s_mouse = screen; }
        public static void PointerUp()
        {
            Input.s_up = true;
            Input.s_held = false;
        }

        static Vector2 ToScreen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

        /// <summary>Presses at a world point, moves to another in even steps a frame apart, and releases there.</summary>
        public static void Drag(Vector3 fromWorld, Vector3 toWorld, int steps = 10)
        {
            PointerDown(ToScreen(fromWorld));
            Step();
            for (int i = 1; i <= steps; i++)
            {
                PointerMove(ToScreen(Vector3.Lerp(fromWorld, toWorld, (float)i / steps)));
                Step();
            }
            PointerUp();
            Step();
        }

        /// <summary>Presses and releases at a world point.</summary>
        public static void Tap(Vector3 world)
        {
            PointerDown(ToScreen(world));
            Step();
            PointerUp();
            Step();
        }

        public static void PressKey(KeyCode key) { Input.s_keysDown.Add(key); }
        public static Vector3 Acceleration { set { Input.s_acceleration = value; } }

        // ---- uGUI: the event system's part for a press on a UI object ----

        static PointerEventData Data()
        {
            return new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        }

        /// <summary>A tap on a UI object: pointer down, up and click, as the event system sends them.</summary>
        public static void Click(GameObject ui)
        {
            ExecuteEvents.ExecuteHierarchy(ui, Data(), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(ui, Data(), ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(ui, Data(), ExecuteEvents.pointerClickHandler);
        }

        public static void UIPointerDown(GameObject ui) { ExecuteEvents.ExecuteHierarchy(ui, Data(), ExecuteEvents.pointerDownHandler); }

        /// <summary>A uGUI drag of an object by a screen-space delta, in even steps a frame apart.</summary>
        public static void UIDrag(GameObject ui, Vector2 from, Vector2 to, int steps = 10)
        {
            PointerEventData d = Data();
            d.position = from;
            ExecuteEvents.ExecuteHierarchy(ui, d, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(ui, d, ExecuteEvents.beginDragHandler);
            for (int i = 1; i <= steps; i++)
            {
                Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
                d.delta = p - d.position;
                d.position = p;
                ExecuteEvents.ExecuteHierarchy(ui, d, ExecuteEvents.dragHandler);
                Step();
            }
            ExecuteEvents.ExecuteHierarchy(ui, d, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(ui, d, ExecuteEvents.pointerUpHandler);
        }
    }
}
