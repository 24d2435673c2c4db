// Stand-in for Unity's player loop, scenes, time, input and application (UnityEngine is not rebuilt).
// Engine is the part the host drives: it registers scenes, runs one frame at a time and reads what OnGUI drew.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pending = new List<Object>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int frameCount;
        static float fixedTime;

        public static string sceneName { get; private set; }
        public static bool quit { get; internal set; }
        public static List<string> gui { get; } = new List<string>();

        // live objects of the scene, in creation order
        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);

        // the components of type T on the scene's active objects
        public static IEnumerable<T> Active<T>() => Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>();

        public static void Register(string name, Action build) => scenes[name] = build;

        // takes an object out of the scene: an asset that Instantiate clones
        public static void AsAsset(GameObject asset)
        {
            objects.Remove(asset);
            foreach (Transform child in asset.transform) AsAsset(child.gameObject);
        }

        public static void Reset()
        {
            foreach (var o in objects) o.destroyed = true;
            objects.Clear(); pending.Clear(); routines.Clear(); scenes.Clear(); gui.Clear();
            Input.Clear();
            Time.time = 0; Time.timeScale = 1; Time.fixedDeltaTime = 0.02f; fixedTime = 0;
            Application.targetFrameRate = 30;
            Screen.width = 1280; Screen.height = 720; Screen.fullScreen = false;
            QualitySettings.SetQualityLevel(3);
            quit = false;
        }

        internal static void LoadScene(string name)
        {
            // The load happens inside the call: old root objects are destroyed and the new scene
            // is built at once, while Unity finishes a LoadScene in the next frame.
            foreach (var o in Objects.Where(o => !o.kept && o.transform.parent == null).ToList()) DestroyNow(o);
            objects.RemoveAll(o => o.destroyed);
            routines.RemoveAll(r => r.owner == null);
            sceneName = name;
            scenes[name]();
        }

        public static void Frame()
        {
            frameCount++;
            // deltaTime is fixed at timeScale divided by the target frame rate, 1/30 by default,
            // while Unity measures the real time between frames.
            Time.deltaTime = Time.timeScale / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.time += Time.deltaTime;
            var behaviours = Objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && Runs(b))) { b.started = true; Call(b, "Start"); }
            behaviours.RemoveAll(b => !b.started);
            if (Time.timeScale > 0 && Time.fixedDeltaTime > 0)
                for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
                {
                    foreach (var b in behaviours) Call(b, "FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime);
                }
            foreach (var b in behaviours) Call(b, "Update");
            foreach (var r in routines.Where(r => (r.wait is WWW || r.lastFrame != frameCount) && !(r.wait is WaitForEndOfFrame)).ToList())
            {
                (r.wait as WWW)?.Wait();
                Step(r);
            }
            gui.Clear();
            foreach (var b in behaviours) Call(b, "OnGUI");
            foreach (var o in pending.ToList()) DestroyNow(o);
            pending.Clear();
            objects.RemoveAll(o => o.destroyed);
            foreach (var r in routines.Where(r => r.wait is WaitForEndOfFrame).ToList()) Step(r);
            Input.EndFrame();
        }

        static bool Runs(MonoBehaviour b) => b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;

        internal static void Call(MonoBehaviour b, string method, params object[] args)
        {
            var key = (b.GetType(), method);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || !Runs(b)) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.Log(b.GetType().Name + "." + method + ": " + e.InnerException); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Coroutine { owner = owner, routine = routine };
            routines.Add(r);
            Step(r);
            return r;
        }

        static void Step(Coroutine r)
        {
            r.lastFrame = frameCount;
            bool more = false;
            try { more = r.owner != null && r.routine.MoveNext(); }
            catch (Exception e) { Debug.Log("Coroutine: " + e); }
            if (more) r.wait = r.routine.Current;
            else routines.Remove(r);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform) DestroyNow(child.gameObject);
                foreach (var c in g.components) c.destroyed = true;
            }
            else if (o is Component c) c.gameObject.components.Remove(c);
            o.destroyed = true;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int lastFrame;
    }

    public class WaitForEndOfFrame { }

    public static class Time
    {
        public static float deltaTime, time, timeScale = 1, fixedDeltaTime = 0.02f;
    }

    public enum KeyCode { Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, E, F, Q, R, Z, Escape, LeftShift, LeftAlt, Mouse0, Mouse1 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Returns the value last set by the host with no smoothing, unlike Unity's keyboard axes.
        /// </summary>
        public static float GetAxis(string axis) => axes.TryGetValue(axis, out var v) ? v : 0;
        public static float GetAxisRaw(string axis) => GetAxis(axis);

        // the host presses and releases keys and sets axes
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Clear() { held.Clear(); EndFrame(); axes.Clear(); }
    }

    public static class Application
    {
        public static string dataPath { get; set; }
        public static int targetFrameRate = 30;
        /// <summary>
        /// Only sets Engine.quit, which the host loop reads; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.LoadScene(sceneName);
    }
}
