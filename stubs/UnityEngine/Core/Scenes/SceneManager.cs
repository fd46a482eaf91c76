// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): scenes come from the player's SceneTable; a load asked for applies at the start of the next frame, before its Updates.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData { public int Handle; public string Name; public int BuildIndex; public bool Loaded; }

        static SceneTable s_Table = new SceneTable();
        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static SceneData s_DontDestroy;
        static int s_NextHandle;
        static (int index, LoadSceneMode mode, AsyncOperation op)? s_Pending;
        internal static int ActiveHandle;

        public static event UnityAction<Scene, Scene> activeSceneChanged;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static SceneData Find(int handle) =>
            handle == 0 ? null : s_DontDestroy != null && s_DontDestroy.Handle == handle ? s_DontDestroy : s_Scenes.FirstOrDefault(s => s.Handle == handle);

        internal static int DontDestroyHandle
        {
            get
            {
                s_DontDestroy ??= new SceneData { Handle = -1, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
                return s_DontDestroy.Handle;
            }
        }

        internal static void Reset(SceneTable table)
        {
            s_Table = table ?? new SceneTable();
            s_Scenes.Clear(); s_DontDestroy = null; s_Pending = null; ActiveHandle = 0; s_NextHandle = 0;
            activeSceneChanged = null; sceneLoaded = null; sceneUnloaded = null;
        }

        public static int sceneCount => s_Scenes.Count;
        public static int sceneCountInBuildSettings => s_Table.m_Scenes.Count;
        public static Scene GetActiveScene() => new Scene(ActiveHandle);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle < 0) return false;
            var old = GetActiveScene();
            ActiveHandle = scene.handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].Handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => s.Name == name)?.Handle ?? 0);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_Scenes.FirstOrDefault(s => s.BuildIndex == buildIndex)?.Handle ?? 0);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(s_Table.IndexOf(sceneName), sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, "#" + sceneBuildIndex, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(s_Table.IndexOf(sceneName), sceneName, mode, new AsyncOperation());
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, "#" + sceneBuildIndex, mode, new AsyncOperation());

        static AsyncOperation Request(int index, string label, LoadSceneMode mode, AsyncOperation op)
        {
            if (index < 0 || index >= s_Table.m_Scenes.Count)
            {
                // A scene missing from the table is only logged as a warning here, where Unity
                // logs an error.
                Debug.LogWarning($"Scene '{label}' is not in the scene table");
                return null;
            }
            // Only one pending request is kept, so a second load asked for before the next frame
            // replaces the first, whereas Unity carries out every queued load.
            s_Pending = (index, mode, op);
            return op;
        }

        internal static void LoadFirst()
        {
            if (s_Table.m_Scenes.Count == 0) return;
            Load(0, LoadSceneMode.Single, null, false);
        }

        internal static void ProcessPendingLoad()
        {
            if (s_Pending is not { } p) return;
            s_Pending = null;
            Load(p.index, p.mode, p.op, true);
        }

        static void Load(int index, LoadSceneMode mode, AsyncOperation op, bool fireActiveChanged)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Engine.Objects.ToArray())
                    if (Object.IsAlive(go) && go.transform.parent == null && go.m_SceneHandle != s_DontDestroy?.Handle) Engine.DestroyNow(go);
                var unloaded = s_Scenes.ToList();
                s_Scenes.Clear();
                foreach (var s in unloaded) { s.Loaded = false; Raise(() => sceneUnloaded?.Invoke(new Scene(s.Handle))); }
            }
            var (name, build) = s_Table.m_Scenes[index];
            var data = new SceneData { Handle = ++s_NextHandle, Name = System.IO.Path.GetFileNameWithoutExtension(name), BuildIndex = index, Loaded = true };
            s_Scenes.Add(data);
            if (mode == LoadSceneMode.Single || ActiveHandle == 0) ActiveHandle = data.Handle;
            int prev = ActiveHandle;
            ActiveHandle = data.Handle;
            Time.s_LevelLoadTime = Time.time;
            try { build?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            ActiveHandle = mode == LoadSceneMode.Single ? data.Handle : prev;
            var scene = new Scene(data.Handle);
            if (fireActiveChanged && mode == LoadSceneMode.Single) Raise(() => activeSceneChanged?.Invoke(old, scene));
            Raise(() => sceneLoaded?.Invoke(scene, mode));
            // Unlike Unity, an async load here completes in the same single step as LoadScene at
            // the start of the next frame, instead of spreading over several frames.
            op?.SetDone();
        }

        static void Raise(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
    }
}
