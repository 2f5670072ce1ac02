// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes loaded by name through the builders the host registered. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal class SceneData
    {
        internal string name;
        internal int handle;
        internal bool loaded, building;
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public string name { get { return m_Data?.name; } }
        public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }
        public int handle { get { return m_Data?.handle ?? 0; } }
        public bool IsValid() { return m_Data != null; }
        public GameObject[] GetRootGameObjects()
        {
            SceneData data = m_Data;
            return Engine.GameObjects.FindAll(g => g.m_Scene == data && !g.m_Destroyed && g.transform.parent == null).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        static List<SceneData> s_Scenes = new List<SceneData>();
        static SceneData s_Active, s_Building;
        static int s_NextHandle = 1;
        static readonly List<Action> s_Pending = new List<Action>();
        internal static SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };

        internal static SceneData TargetScene
        {
            get
            {
                if (s_Building != null) return s_Building;
                if (s_Active == null)
                {
                    s_Active = new SceneData { name = "Untitled", handle = s_NextHandle++, loaded = true };
                    s_Scenes.Add(s_Active);
                }
                return s_Active;
            }
        }

        internal static void Reset()
        {
            s_Scenes = new List<SceneData>();
            s_Active = s_Building = null;
            s_Pending.Clear();
            DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };
        }

        public static int sceneCount { get { return s_Scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(TargetScene == s_Building ? s_Active : TargetScene); }
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_Data == null || !scene.m_Data.loaded) return false;
            s_Active = scene.m_Data;
            return true;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { if (go != null && scene.m_Data != null) go.MoveToScene(scene.m_Data); }
        public static Scene GetSceneAt(int index) { return new Scene(s_Scenes[index]); }
        public static Scene GetSceneByName(string name) { return new Scene(s_Scenes.Find(s => s.name == name)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(() =>
            {
                Load(sceneName, mode);
                op.Finish();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            if (scene.m_Data == null) return null;
            s_Pending.Add(() =>
            {
                Unload(scene.m_Data);
                op.Finish();
            });
            return op;
        }

        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                Action a = s_Pending[0];
                s_Pending.RemoveAt(0);
                a();
            }
        }

        static void Unload(SceneData data)
        {
            if (!s_Scenes.Contains(data)) return;
            foreach (GameObject go in new Scene(data).GetRootGameObjects()) Engine.DestroyNow(go);
            data.loaded = false;
            s_Scenes.Remove(data);
            if (s_Active == data) s_Active = s_Scenes.Count > 0 ? s_Scenes[0] : null;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in s_Scenes.ToArray()) Unload(old);
            SceneData data = new SceneData { name = sceneName, handle = s_NextHandle++, loaded = true, building = true };
            s_Scenes.Add(data);
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = data;
            SceneData outer = s_Building;
            s_Building = data;
            try
            {
                // In this stub, a name with no registered builder still produces an empty, loaded
                // scene with that name. Unity instead logs an error and loads nothing for a scene
                // that is not in the build settings.
                if (Builders.TryGetValue(sceneName, out Action build)) build();
            }
            finally
            {
                s_Building = outer;
                data.building = false;
            }
            Engine.WakeScene(data);
        }
    }
}
