// Stand-in only, not Unity API: the engine's object registry and Unity's message order (Awake, OnEnable,
// Start, updates, OnDisable, OnDestroy), coroutines, InvokeRepeating, deferred Destroy and scene (un)loads.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class Lifecycle
    {
        sealed class InvokeEntry { public MonoBehaviour Target; public string Method; public float Next, Rate; }
        sealed class PendingOp { public AsyncOperation Op; public Action Run; public int Frame; }

        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static SceneData s_activeScene, s_buildScene;
        internal static int s_assetDepth;
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> s_destroys = new List<(Object, float)>();
        static readonly List<PendingOp> s_ops = new List<PendingOp>();
        static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly object[] s_noArgs = new object[0];

        // Objects and scenes
        internal static IEnumerable<SceneData> LoadedScenes => s_scenes.ToArray();
        internal static SceneData ActiveScene
        {
            get
            {
                if (s_activeScene != null && s_activeScene.m_loaded) return s_activeScene;
                if (s_scenes.Count == 0) s_scenes.Add(new SceneData("Untitled", -1));
                return s_activeScene = s_scenes[0];
            }
        }
        internal static SceneData CreationScene => s_assetDepth > 0 ? null : s_buildScene ?? ActiveScene;
        internal static void Register(GameObject go) => s_gameObjects.Add(go);
        internal static void Register(ScriptableObject so) => s_scriptables.Add(so);
        static bool IsLive(GameObject go) => go.m_scene != null && !go.m_scene.m_building && !go.m_destroyed;

        internal static void SetScene(GameObject go, SceneData scene)
        {
            go.m_scene = scene;
            foreach (var c in go.m_transform.m_children) SetScene(c.m_gameObject, scene);
        }

        internal static List<Object> FindLive(Type type, bool firstOnly = false)
        {
            var found = new List<Object>();
            foreach (var scene in s_scenes.ToArray())
                foreach (var root in scene.m_roots.ToArray())
                    if (CollectLive(root, type, found, firstOnly)) return found;
            return found;
        }
        static bool CollectLive(GameObject go, Type type, List<Object> found, bool firstOnly)
        {
            if (!go.m_activeSelf || go.m_destroyed) return false;
            if (type.IsInstanceOfType(go)) found.Add(go);
            foreach (var c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
            if (firstOnly && found.Count > 0) return true;
            foreach (var child in go.m_transform.m_children)
                if (CollectLive(child.m_gameObject, type, found, firstOnly)) return true;
            return false;
        }
        internal static IEnumerable<Object> AllObjects()
        {
            var all = new List<Object>();
            foreach (var go in s_gameObjects)
            {
                all.Add(go);
                foreach (var c in go.m_components) if (!c.m_destroyed) all.Add(c);
            }
            foreach (var so in s_scriptables) if (!so.m_destroyed) all.Add(so);
            return all;
        }

        // Activation
        internal static void OnComponentAdded(Component c)
        {
            var go = c.m_gameObject;
            if (c is MonoBehaviour mb && IsLive(go) && go.activeInHierarchy) Wake(mb);
        }
        static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
            if (mb.m_enabled && !mb.m_onEnabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) Enable(mb);
        }
        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || !IsLive(go)) return;
            if (now) Activate(go); else Deactivate(go);
        }
        internal static void OnHierarchyChanged(GameObject go, bool wasActive) => OnActiveChanged(go, wasActive);
        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !IsLive(b.m_gameObject) || !b.m_gameObject.activeInHierarchy) return;
            if (mb.m_enabled && !mb.m_onEnabled) Wake(mb);
            else if (!mb.m_enabled && mb.m_onEnabled) Disable(mb);
        }
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.m_destroyed) Wake(mb);
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) Activate(child.m_gameObject);
        }
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_onEnabled) Disable(mb);
                    StopCoroutines(mb);
                }
            // every child: one switched off by a parent's OnDisable still gets its own OnDisable calls
            foreach (var child in go.m_transform.m_children.ToArray()) Deactivate(child.m_gameObject);
        }
        static void Enable(MonoBehaviour mb)
        {
            mb.m_onEnabled = true;
            s_behaviours.Add(mb);
            Call(mb, "OnEnable");
            if (!mb.m_started && !mb.m_startQueued) { mb.m_startQueued = true; s_startQueue.Add(mb); }
        }
        static void Disable(MonoBehaviour mb)
        {
            mb.m_onEnabled = false;
            s_behaviours.Remove(mb);
            Call(mb, "OnDisable");
        }

        // Messages
        static MethodInfo[] Methods(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out var ms)) return ms;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract) list.Add(m);
            return s_methods[(type, name)] = list.ToArray();
        }
        internal static void Call(MonoBehaviour mb, string name)
        {
            foreach (var m in Methods(mb.GetType(), name))
                if (m.GetParameters().Length == 0) { Invoke(mb, m, s_noArgs); return; }
        }
        internal static bool SendMessage(MonoBehaviour mb, string name, object value)
        {
            foreach (var m in Methods(mb.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) { Invoke(mb, m, s_noArgs); return true; }
                var pt = ps[0].ParameterType;
                if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value)) { Invoke(mb, m, new[] { value }); return true; }
            }
            return false;
        }
        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                // Any message whose method returns IEnumerator is started as a coroutine here.
                // Unity does this for Start, but Awake and the update messages cannot act as
                // coroutines there.
                if (m.Invoke(mb, args) is IEnumerator routine && mb.m_gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (Exception e) { LogException(e); }
        }
        internal static void Broadcast(string name, object arg = null, bool startedOnly = true)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (mb.m_onEnabled && (mb.m_started || !startedOnly))
                {
                    if (arg == null) Call(mb, name); else SendMessage(mb, name, arg);
                }
        }
        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Debug.Write(LogType.Exception, $"{e.GetType().Name}: {e.Message}", e.StackTrace ?? "");
        }
        internal static void Guard(Action action)
        {
            try { action(); } catch (Exception e) { LogException(e); }
        }
        internal static void Post(Action action) => s_posted.Enqueue(action);

        // Frame phases
        internal static void RunPosted()
        {
            while (s_posted.TryDequeue(out var a)) Guard(a);
        }
        internal static void RunStarts()
        {
            foreach (var mb in s_startQueue.ToArray())
            {
                if (mb.m_destroyed) { s_startQueue.Remove(mb); continue; }
                if (!mb.m_onEnabled) continue;
                s_startQueue.Remove(mb);
                mb.m_startQueued = false;
                mb.m_started = true;
                Call(mb, "Start");
            }
        }
        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed) co.Stop();
                else if (co.IsReady(endOfFrame)) co.Advance();
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }
        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in s_coroutines) if (co.m_owner == (object)mb) co.Stop();
        }
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
            => s_invokes.Add(new InvokeEntry { Target = mb, Method = method, Next = Time.time + time, Rate = rate });
        internal static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (e.Target.m_destroyed) { s_invokes.Remove(e); continue; }
                if (Time.time < e.Next) continue;
                if (e.Rate > 0f) e.Next += e.Rate; else s_invokes.Remove(e);
                Call(e.Target, e.Method);
            }
        }
        internal static AsyncOperation QueueOperation(Action run)
        {
            var op = new AsyncOperation { m_progress = 0.1f };
            s_ops.Add(new PendingOp { Op = op, Run = run, Frame = Time.frameCount });
            return op;
        }
        internal static void RunOperations()
        {
            foreach (var p in s_ops.ToArray())
            {
                if (p.Frame >= Time.frameCount) continue;
                s_ops.Remove(p);
                Guard(p.Run);
                p.Op.Complete();
            }
        }

        // Destroy and unload
        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj)) return;
            s_destroys.Add((obj, Time.time + delay));
        }
        /// <summary>
        /// Engine.Step calls this at the end of the frame, after cameras render and after OnGUI.
        /// Unity destroys objects after the Update loop, but always before rendering.
        /// </summary>
        internal static void RunDestroys()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = s_destroys.FindAll(d => d.time <= Time.time);
                if (due.Count == 0) return;
                s_destroys.RemoveAll(d => d.time <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (IsLive(go) && go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
                    else go.m_scene?.m_roots.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.m_gameObject.m_components.Remove(c);
                    break;
                default:
                    // A destroyed ScriptableObject gets no OnDisable or OnDestroy call in this
                    // stub. Unity calls both when a ScriptableObject is destroyed.
                    obj.m_destroyed = true;
                    if (obj is ScriptableObject so) s_scriptables.Remove(so);
                    break;
            }
        }
        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_onEnabled) Disable(mb);
                if (mb.m_awoken) Call(mb, "OnDestroy");
                StopCoroutines(mb);
                s_invokes.RemoveAll(e => e.Target == (object)mb);
                s_startQueue.Remove(mb);
            }
            c.m_destroyed = true;
        }
        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray()) DestroyComponent(c);
            foreach (var child in go.m_transform.m_children.ToArray()) DestroyTree(child.m_gameObject);
            go.m_destroyed = true;
            s_gameObjects.Remove(go);
        }
        internal static void Unload(SceneData scene)
        {
            foreach (var root in scene.m_roots.ToArray()) DestroyNow(root);
            scene.m_loaded = false;
            s_scenes.Remove(scene);
            if (s_activeScene == scene) s_activeScene = s_scenes.Count > 0 ? s_scenes[0] : null;
        }
        internal static void UnloadAll()
        {
            foreach (var s in s_scenes.ToArray()) Unload(s);
        }

        internal static void Reset()
        {
            foreach (var go in s_gameObjects)
            {
                go.m_destroyed = true;
                foreach (var c in go.m_components) c.m_destroyed = true;
            }
            foreach (var so in s_scriptables) so.m_destroyed = true;
            foreach (var s in s_scenes) s.m_loaded = false;
            s_scenes.Clear(); s_gameObjects.Clear(); s_scriptables.Clear(); s_behaviours.Clear(); s_startQueue.Clear();
            s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear(); s_ops.Clear();
            while (s_posted.TryDequeue(out _)) { }
            s_activeScene = s_buildScene = null;
            s_assetDepth = 0;
        }
    }
}
