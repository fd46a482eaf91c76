// Stand-in for the Unity engine's native object runtime: object registry, component lifecycle messages, Destroy, Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        internal static readonly ConcurrentQueue<Action> MainThread = new ConcurrentQueue<Action>();
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Messages = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        internal static void Reset()
        {
            // Objects made while the old ones are torn down (an OnDestroy reaching a singleton that creates itself) go as well.
            for (int pass = 0; pass < 8 && Objects.Any(g => Object.IsAlive(g) && g.transform.parent == null); pass++)
                foreach (var go in Objects.ToArray()) if (Object.IsAlive(go) && go.transform.parent == null) DestroyNow(go);
            Objects.Clear(); Behaviours.Clear(); s_PendingDestroy.Clear();
            while (MainThread.TryDequeue(out _)) { }
        }

        internal static void Register(GameObject go) { go.m_SceneHandle = SceneManager.ActiveHandle; Objects.Add(go); }
        internal static IEnumerable<GameObject> ActiveObjects() => Objects.Where(g => g.activeInHierarchy).ToList();
        internal static int RootIndex(Transform t) => Objects.Where(g => !g.m_Destroyed && g.transform.parent == null && g.m_SceneHandle == t.gameObject.m_SceneHandle).ToList().IndexOf(t.gameObject);

        // ---- messages ----
        internal static MethodInfo FindMessage(Type type, string name, int argCount) => s_Messages.GetOrAdd((type, name, argCount), k =>
        {
            for (var t = k.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == k.Item2 && m.GetParameters().Length == k.Item3 && !m.ContainsGenericParameters) return m;
            return null;
        });

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal static void Call(MonoBehaviour mb, string message)
        {
            var m = FindMessage(mb.GetType(), message, 0);
            if (m == null) return;
            var r = Invoke(mb, m, null);
            // Any zero-argument message that returns an IEnumerator is started as a coroutine
            // here; Unity allows this for Start but rejects it for Update and similar per-frame
            // messages.
            if (r is IEnumerator e && Object.IsAlive(mb)) mb.StartCoroutine(e);
        }

        internal static bool SendMessage(MonoBehaviour mb, string message, object value)
        {
            var m = value != null ? FindMessage(mb.GetType(), message, 1) ?? FindMessage(mb.GetType(), message, 0) : FindMessage(mb.GetType(), message, 0) ?? FindMessage(mb.GetType(), message, 1);
            if (m == null) return false;
            Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            return true;
        }

        // ---- lifecycle ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!Object.IsAlive(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            { Debug.LogError($"AddComponent asking for invalid type '{type}'"); return null; }
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform)) { go.UseRectTransform(); return go.transform; }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req == typeof(RectTransform)) go.UseRectTransform();
                    else if (req != null && go.GetComponent(req) == null && !req.IsAbstract) AddComponent(go, req);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            { Debug.LogWarning($"The component {type.Name} can't be added because {go.name} already contains the same component."); return null; }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) Behaviours.Add(mb);
            if (c is Behaviour b) ApplyState(b);
            return c;
        }

        // Brings Awake/OnEnable/OnDisable of one behaviour in line with its object's activity and its enabled flag.
        internal static void ApplyState(Behaviour b)
        {
            if (b is not MonoBehaviour mb || !Object.IsAlive(mb) || mb.m_GameObject == null) return;
            bool active = mb.m_GameObject.activeInHierarchy;
            if (active && !mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); if (!Object.IsAlive(mb)) return; active = mb.m_GameObject.activeInHierarchy; }
            bool want = active && mb.m_Enabled;
            if (want && !mb.m_OnEnabledCalled) { mb.m_OnEnabledCalled = true; Call(mb, "OnEnable"); }
            else if (!want && mb.m_OnEnabledCalled) { mb.m_OnEnabledCalled = false; Call(mb, "OnDisable"); }
            if (!active) Coroutines.StopAll(mb);
        }

        internal static void ApplyHierarchy(GameObject go)
        {
            if (!Object.IsAlive(go)) return;
            foreach (var c in go.m_Components.ToArray()) if (c is Behaviour b) ApplyState(b);
            foreach (var child in go.transform.m_Children.ToArray()) ApplyHierarchy(child.gameObject);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t) => s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));

        internal static void ProcessPendingDestroys()
        {
            var due = s_PendingDestroy.Where(p => p.time <= Time.time).ToList();
            s_PendingDestroy.RemoveAll(p => p.time <= Time.time);
            foreach (var p in due) if (Object.IsAlive(p.obj)) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError($"Destroying the Transform component of '{t.name}' is not permitted. Destroy the GameObject instead."); break;
                case Component c:
                    if (c is MonoBehaviour mb) { Disable(mb); if (mb.m_Awoken) Call(mb, "OnDestroy"); }
                    c.m_GameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour dead) Behaviours.Remove(dead);
                    break;
                default: obj.m_Destroyed = true; break;
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (mb.m_OnEnabledCalled) { mb.m_OnEnabledCalled = false; Call(mb, "OnDisable"); }
            Coroutines.StopAll(mb);
        }

        static void Collect(GameObject go, List<GameObject> into) { into.Add(go); foreach (var c in go.transform.m_Children) Collect(c.gameObject, into); }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour mb && Object.IsAlive(mb)) Disable(mb);
            foreach (var g in all) foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour mb && Object.IsAlive(mb) && mb.m_Awoken) Call(mb, "OnDestroy");
            var p = go.transform.m_Parent;
            if (p != null) p.m_Children.Remove(go.transform);
            foreach (var g in all) { foreach (var c in g.m_Components) c.m_Destroyed = true; g.m_Destroyed = true; }
            Objects.RemoveAll(g => g.m_Destroyed);
            Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Object.IsAlive(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_SceneHandle = SceneManager.DontDestroyHandle;
        }

        // ---- find ----
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var gos = Objects.Where(g => !g.m_Destroyed && (includeInactive || g.activeInHierarchy) && !g.transform.root.gameObject.m_IsPrefab).ToList();
            // Asking for Object yields only the components of scene objects here, while Unity also
            // returns the GameObjects themselves and loaded assets.
            if (type.IsAssignableFrom(typeof(GameObject)) && type != typeof(Object)) return gos;
            return gos.SelectMany(g => g.m_Components).Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).Cast<Object>().ToList();
        }

        internal static GameObject FindGameObject(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool rooted = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var g in ActiveObjects())
            {
                var t = g.transform;
                bool ok = true;
                for (int i = parts.Length - 1; i >= 0; i--)
                {
                    if (t == null || t.gameObject.name != parts[i]) { ok = false; break; }
                    if (i > 0) t = t.parent;
                }
                if (ok && (!rooted || t.parent == null)) return g;
            }
            return null;
        }

        // ---- instantiate ----
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clones = new List<GameObject>();
            var root = CloneTree(srcGo, null, map, clones);
            root.name = srcGo.name + "(Clone)";
            foreach (var g in clones)
                foreach (var c in g.m_Components) if (!(c is Transform)) FixReferences(c, map);
            root.m_SceneHandle = SceneManager.ActiveHandle;
            var rt = root.transform;
            if (parent != null)
            {
                if (pos.HasValue || worldStays)
                {
                    Vector3 wp = pos ?? srcGo.transform.position; Quaternion wr = rot ?? srcGo.transform.rotation;
                    rt.SetParent(parent, false);
                    rt.position = wp; rt.rotation = wr;
                }
                else rt.SetParent(parent, false);
            }
            else if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            else { rt.localPosition = srcGo.transform.position; rt.localRotation = srcGo.transform.rotation; }
            foreach (var g in clones)
            {
                Objects.Add(g);
                foreach (var c in g.m_Components) if (c is MonoBehaviour mb) Behaviours.Add(mb);
            }
            ApplyHierarchy(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> clones)
        {
            var go = new GameObject(src.name, true) { layer = src.layer, tag = src.tag, isStatic = src.isStatic, hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            clones.Add(go);
            var st = src.transform;
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            go.AttachTransform(t);
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st is RectTransform srt) ((RectTransform)t).CopyFrom(srt);
            map[st] = t;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)c.ShallowCopy();
                copy.m_GameObject = go;
                if (copy is MonoBehaviour mb) { mb.m_Awoken = false; mb.m_Started = false; mb.m_OnEnabledCalled = false; }
                if (copy is ITicker ticker) EngineLoop.Tickers.Add(ticker);
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st.m_Children) CloneTree(child.gameObject, t, map, clones);
            return go;
        }

        static void FixReferences(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.DeclaringType.Assembly == typeof(Engine).Assembly) continue;
                    var v = f.GetValue(c);
                    if (v == null) continue;
                    if (v is Object o) { if (map.TryGetValue(o, out var n)) f.SetValue(c, n); }
                    else if (v is Array arr && !f.FieldType.GetElementType().IsPrimitive)
                    {
                        var copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var n)) copy.SetValue(n, i);
                        f.SetValue(c, copy);
                    }
                    else if (v is Array prim) f.SetValue(c, prim.Clone());
                    else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out var n) ? n : e);
                        f.SetValue(c, copy);
                    }
                }
        }
    }
}
