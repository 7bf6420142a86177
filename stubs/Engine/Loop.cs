// Stand-in for the Unity player loop and its static services: EngineLoop (the host/test driver of
// simulated frames), Time, Debug, Input, Application, Screen, and AndroidJava* (no Android here).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class Invocation { public MonoBehaviour target; public string method; public double at; public long seq; }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysPressed = new HashSet<KeyCode>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static double now;
        internal static long seq;
        internal static int frameCount;

        public static event Action<float> Tick;
        public static bool QuitRequested;
        public static List<string> Log = new List<string>();

        public static void Frame(float deltaTime = 1f / 30f)
        {
            frameCount++;
            now += deltaTime;
            // One value feeds both deltas since there is no time scale; in Unity, deltaTime is
            // scaled by Time.timeScale and unscaledDeltaTime is not.
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            lock (keysPressed) { keysDown = keysPressed; keysPressed = new HashSet<KeyCode>(); }

            behaviours.RemoveAll(b => b.destroyed);
            var live = behaviours.ToArray();
            // Only Start and Update are sent; no FixedUpdate, LateUpdate or physics step runs,
            // unlike Unity's player loop.
            foreach (var b in live)
                if (!b.started && !b.destroyed && b.isActiveAndEnabled) { b.started = true; b.Call("Start"); }
            foreach (var b in live)
                if (b.started && !b.destroyed && b.isActiveAndEnabled) b.Call("Update");

            var due = invokes.Where(i => i.at <= now + 1e-6).OrderBy(i => i.at).ThenBy(i => i.seq).ToList();
            foreach (var i in due)
            {
                if (!invokes.Remove(i) || !i.target) continue;
                if (!i.target.Call(i.method)) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
            }

            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.frame == frameCount) continue;
                if (co.waitFor != null && !co.waitFor.done || co.waitUntil > now + 1e-6) continue;
                co.waitFor = null;
                co.Step();
            }
            coroutines.RemoveAll(c => c.done);

            try { Tick?.Invoke(deltaTime); } catch (Exception e) { Debug.LogError(e.ToString()); }

            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--)
                try { a(); } catch (Exception e) { Debug.LogError(e.ToString()); }

            var dead = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (var o in dead) o.DestroyNow();
            keysDown.Clear();
        }

        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (double end = now + seconds - 1e-6; now < end;) Frame(deltaTime);
        }

        public static void Post(Action a) => posted.Enqueue(a);
        public static void PressKey(KeyCode k) { lock (keysPressed) keysPressed.Add(k); }
        public static void RegisterPrefab(string resourcesPath, GameObject prefab) => prefabs[resourcesPath] = prefab;

        public static void Reset()
        {
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)   // OnDestroy may make new objects
                foreach (var g in objects.ToArray()) g.DestroyNow();
            objects.Clear(); behaviours.Clear(); invokes.Clear(); coroutines.Clear(); destroyQueue.Clear(); prefabs.Clear();
            while (posted.TryDequeue(out _)) { }
            lock (keysPressed) keysPressed.Clear();
            keysDown.Clear();
            now = 0; frameCount = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0;
            QuitRequested = false;
            lock (Log) Log.Clear();
            Resources.cache.Clear();
            PlayerPrefs.data = null;
            EventSystems.EventSystem.current = new EventSystems.EventSystem();
        }

        internal static void StopCoroutines(Behaviour owner) { foreach (var c in coroutines) if (c.owner == (object)owner) c.done = true; }

        internal static void Print(string line)
        {
            Console.WriteLine(line);
            lock (Log) Log.Add(line);
        }
    }

    public static class Time
    {
        public static float time => (float)EngineLoop.now;
        /// <summary>
        /// Equal to time here; in Unity it is the start time of the latest FixedUpdate and moves in
        /// fixed steps.
        /// </summary>
        public static float fixedTime => (float)EngineLoop.now;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineLoop.Print(message?.ToString() ?? "Null");
        /// <summary>
        /// Warnings and errors print as plain lines with no level marker, unlike Unity's separate
        /// severities.
        /// </summary>
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log(message);
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => EngineLoop.keysDown.Contains(key);
    }

    public static class Application
    {
        /// <summary>
        /// Fixed string; Unity returns the version from the player settings.
        /// </summary>
        public static string version => "1.0.0";
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PROGRAM_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "program-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// Only prints; Unity opens the URL in the system browser.
        /// </summary>
        public static void OpenURL(string url) => EngineLoop.Print("OpenURL: " + url);
        /// <summary>
        /// Only sets the flag for the host; Unity shuts the player down.
        /// </summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
    }

    public enum ScreenOrientation { Portrait = 1, AutoRotation = 5 }
    public struct Resolution { public int width, height; }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes; Unity reports the real display.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 480f;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }

    // No Android here: the objects can be made, every call throws as it does off-device.
    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject() { }
        static Exception NoAndroid() => new Exception("AndroidJavaObject: Android is not available");
        public T Call<T>(string methodName, params object[] args) => throw NoAndroid();
        public T CallStatic<T>(string methodName, params object[] args) => throw NoAndroid();
        public T GetStatic<T>(string fieldName) => throw NoAndroid();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
