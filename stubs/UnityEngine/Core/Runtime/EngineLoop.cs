// Stand-in for the Unity player loop: Boot (RuntimeInitializeOnLoadMethod, first scene) and Frame (a scene asked for in the last frame, Start, Update, coroutines, LateUpdate, end of frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class EngineLoop
    {
        static readonly List<string> s_Log = new List<string>();
        static readonly List<string> s_Urls = new List<string>();

        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static IReadOnlyList<string> Log { get { lock (s_Log) return s_Log.ToList(); } }
        public static IReadOnlyList<string> OpenedUrls { get { lock (s_Urls) return s_Urls.ToList(); } }
        public static Action<string> LogSink;

        /// <summary>Fired by Boot once the old objects are destroyed, so other stand-in modules can drop their state.</summary>
        public static event Action Resetting;
        /// <summary>Fired each Frame after Update and coroutines, before LateUpdate (UI Toolkit scheduling runs here).</summary>
        public static event Action AfterUpdate;

        public static void Boot(SceneTable table, params Assembly[] appAssemblies)
        {
            Engine.Reset();
            Invoke(Resetting);
            Tickers.Clear();
            Coroutines.Reset();
            SceneManager.Reset(table);
            Time.Reset();
            InputState.Reset();
            FrameCount = 0;
            QuitRequested = false;
            lock (s_Log) s_Log.Clear();
            lock (s_Urls) s_Urls.Clear();
            Application.Reset();
            PlayerPrefs.Reload();
            Screen.Reset();
            Cursor.Reset();
            GUIUtility.systemCopyBuffer = "";
            Resources.Reset();
            RenderTexture.active = null;

            var methods = appAssemblies.SelectMany(TypesOf)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null && x.m.GetParameters().Length == 0 && !x.m.ContainsGenericParameters).ToList();
            void Run(params RuntimeInitializeLoadType[] kinds)
            {
                foreach (var k in kinds)
                    foreach (var x in methods.Where(x => x.a.loadType == k)) Engine.Invoke(null, x.m, null);
            }
            Run(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadFirst();
            Run(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static IEnumerable<Type> TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static void Frame()
        {
            FrameCount++;
            Time.Advance();
            InputState.BeginFrame();
            SceneManager.ProcessPendingLoad();

            bool any = true;
            while (any)
            {
                any = false;
                foreach (var mb in Engine.Behaviours.ToArray())
                    if (Object.IsAlive(mb) && !mb.m_Started && mb.m_OnEnabledCalled)
                    { mb.m_Started = true; any = true; Engine.Call(mb, "Start"); }
            }
            // Only Update and LateUpdate are broadcast; unlike Unity's player loop, no
            // FixedUpdate, physics step, OnGUI or rendering callbacks are ever sent.
            Broadcast("Update");
            Coroutines.ResumeUpdatePhase();
            while (Engine.MainThread.TryDequeue(out var a)) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
            foreach (var t in Tickers.ToArray()) if (Object.IsAlive((Object)t)) { try { t.Tick(); } catch (Exception e) { Debug.LogException(e); } }
            Tickers.RemoveAll(t => !Object.IsAlive((Object)t));
            Invoke(AfterUpdate);
            Broadcast("LateUpdate");
            Coroutines.ResumeEndOfFramePhase();
            Engine.ProcessPendingDestroys();
            InputState.EndFrame();
        }

        internal static readonly List<ITicker> Tickers = new List<ITicker>();

        static void Broadcast(string message)
        {
            foreach (var mb in Engine.Behaviours.ToArray())
                if (Object.IsAlive(mb) && mb.m_Started && mb.m_OnEnabledCalled) Engine.Call(mb, message);
        }

        static void Invoke(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList()) { try { h(); } catch (Exception e) { Debug.LogException(e); } }
        }

        internal static void Write(LogType type, string message)
        {
            string prefix = type switch { LogType.Log => "[Info] ", LogType.Warning => "[Warning] ", LogType.Exception => "[Exception] ", _ => "[Error] " };
            string line = prefix + message;
            lock (s_Log) s_Log.Add(line);
            try { LogSink?.Invoke(line); } catch { }
        }

        internal static void AddUrl(string url) { lock (s_Urls) s_Urls.Add(url); }
    }

    // Built-in components that advance each frame (e.g. VideoPlayer).
    internal interface ITicker { void Tick(); }
}
