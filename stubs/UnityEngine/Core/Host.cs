// Stand-in for Unity's player (Unity engine): the host's one entry — frames, input, paths, scene builders. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static Dictionary<string, float> Actions = new Dictionary<string, float>();
        internal static Dictionary<string, float> PrevActions = new Dictionary<string, float>();
        internal static HashSet<KeyCode> Keys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> PrevKeys = new HashSet<KeyCode>();
        internal static string ClickedLabel;
        internal static Vector3 Mouse;

        public static float FrameTime = 1f / 60f;
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static Action<LogType, string> Log;
        public static bool QuitRequested { get; internal set; }
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly Dictionary<string, Object> ResourceAssets = new Dictionary<string, Object>();

        public static void RegisterScene(string name, Action build) { SceneManager.Builders[name] = build; }

        public static void SetPaths(string dataPath, string streamingAssetsPath, string persistentDataPath)
        {
            Application.dataPath = dataPath;
            Application.streamingAssetsPath = streamingAssetsPath;
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Load();
        }

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        // A Rewired action (button or axis) or a UnityEngine.Input axis by name.
        public static void SetAction(string name, float value)
        {
            if (value == 0f) Actions.Remove(name);
            else Actions[name] = value;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Keys.Add(key);
            else Keys.Remove(key);
        }

        public static void SetMouse(Vector3 position) { Mouse = position; }

        public static void Click(string label) { ClickedLabel = label; }

        public static void Frame()
        {
            Engine.Frame(FrameTime);
            PrevActions = new Dictionary<string, float>(Actions);
            PrevKeys = new HashSet<KeyCode>(Keys);
            ClickedLabel = null;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Quit()
        {
            Engine.Quit();
            PlayerPrefs.Save();
        }

        // A fresh engine for the next run in the same process (tests).
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Actions.Clear();
            PrevActions.Clear();
            Keys.Clear();
            PrevKeys.Clear();
            ClickedLabel = null;
            Exceptions.Clear();
            OpenedUrls.Clear();
            ResourceAssets.Clear();
            QuitRequested = false;
            Resources.Reset();
            Random.Reset();
            Rewired.ReInput.Reset();
            FMODUnity.RuntimeManager.Reset();
            EventSystems.EventSystem.Reset();
        }
    }

    public static class Time
    {
        static float s_Delta, s_FixedDelta = 0.02f;
        static bool s_InFixed;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static float deltaTime { get { return s_InFixed ? s_FixedDelta : s_Delta; } }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the raw scaled frame delta. Unity smooths this value over several frames.
        /// </summary>
        public static float smoothDeltaTime { get { return s_Delta; } }
        public static float fixedDeltaTime { get { return s_FixedDelta; } set { s_FixedDelta = value; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Here this is the sum of the frame times the host passed in, not wall-clock time as in
        /// Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        /// <summary>
        /// Returns total scaled time and is never reset on a scene load, unlike Unity.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            s_Delta = dt * timeScale;
            time += s_Delta;
        }
        internal static void BeginFixed()
        {
            s_InFixed = true;
            fixedTime += s_FixedDelta;
        }
        internal static void EndFixed() { s_InFixed = false; }
        internal static void Reset()
        {
            time = unscaledTime = fixedTime = unscaledDeltaTime = s_Delta = 0f;
            s_FixedDelta = 0.02f;
            timeScale = 1f;
            frameCount = 0;
            s_InFixed = false;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Host.Mouse; } }
        public static bool anyKeyDown { get { foreach (KeyCode k in Host.Keys) if (!Host.PrevKeys.Contains(k)) return true; return false; } }
        public static bool anyKey { get { return Host.Keys.Count > 0; } }
        public static bool GetKey(KeyCode key) { return Host.Keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Host.Keys.Contains(key) && !Host.PrevKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !Host.Keys.Contains(key) && Host.PrevKeys.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// Returns the raw host value with no smoothing, unlike Unity's keyboard and joystick axes.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
        /// <summary>
        /// An axis name that was never set gives 0 here. Unity throws an ArgumentException for an
        /// axis that is not defined in the input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return Host.Actions.TryGetValue(axisName, out float v) ? v : 0f; }
        public static bool GetButton(string buttonName) { return GetAxisRaw(buttonName) != 0f; }
        public static bool GetButtonDown(string buttonName)
        {
            return GetButton(buttonName) && !Host.PrevActions.ContainsKey(buttonName);
        }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static string dataPath { get; internal set; } = ".";
        public static string streamingAssetsPath { get; internal set; } = "StreamingAssets";
        public static string persistentDataPath { get; internal set; } = ".";
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>
        /// Only records the request for the host to read. Unlike Unity, nothing shuts down.
        /// </summary>
        public static void Quit() { Host.QuitRequested = true; }
        /// <summary>
        /// Records the URL for the host to inspect; no browser is opened.
        /// </summary>
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); }
    }

    // Kept between runs in a file of the persistent data folder: read when the host sets its paths, written on Save and at quit.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Load()
        {
            if (!System.IO.File.Exists(FilePath)) return;
            foreach (string line in System.IO.File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts[1] == "int") s_Values[parts[0]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                else s_Values[parts[0]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static float GetFloat(string key, float defaultValue) { return s_Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static void SetFloat(string key, float value) { s_Values[key] = value; }
        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_Values.Remove(key); }
        public static void DeleteAll() { s_Values.Clear(); }
        /// <summary>
        /// Writes a tab-separated text file under persistentDataPath. Unity uses the platform's own
        /// preference store.
        /// </summary>
        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in s_Values)
                lines.Add(pair.Key + "\t" + (pair.Value is int ? "int" : "float") + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(FilePath, lines);
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) { Host.Log?.Invoke(LogType.Log, message?.ToString() ?? "Null"); }
        /// <summary>
        /// The context object is ignored. Unity uses it to highlight that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Host.Log?.Invoke(LogType.Warning, message?.ToString() ?? "Null"); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Host.Log?.Invoke(LogType.Error, message?.ToString() ?? "Null"); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(System.Exception exception) { Engine.LogException(exception); }
        /// <summary>
        /// Every Draw method is an empty body here, so nothing is drawn. Unity draws these lines in
        /// the editor Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// The refresh rate is fixed at 60. The size comes from the host's SetScreen or
        /// SetResolution.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get; internal set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        /// <summary>
        /// Takes effect at once. Unity applies a resolution change only after the current frame
        /// ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();
        static GameObject s_Holder;
        internal static void Reset()
        {
            Loaded.Clear();
            s_Holder = null;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        // What the game registered under that path, else a blank placeholder of the asked type.
        public static Object Load(string path, Type type)
        {
            if (Host.ResourceAssets.TryGetValue(path, out Object asset)) return asset;
            string key = path + ":" + type.FullName;
            if (Loaded.TryGetValue(key, out asset) && asset) return asset;
            // Unity's Resources.Load returns null for a path with no asset; this stub never
            // returns null here.
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                if (!s_Holder)
                {
                    s_Holder = new GameObject("Resources");
                    s_Holder.SetActive(false);
                    Object.DontDestroyOnLoad(s_Holder);
                }
                GameObject go = new GameObject(path);
                go.transform.SetParent(s_Holder.transform, false);
                asset = type == typeof(GameObject) ? (Object)go : go.AddComponent(type);
            }
            else asset = (Object)Activator.CreateInstance(type == typeof(Object) ? typeof(TextAsset) : type);
            asset.name = path;
            return Loaded[key] = asset;
        }
        /// <summary>
        /// Completes at once and unloads nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
