// Stand-in only, not Unity API: the host's and tests' handle on the engine stand-in: frames (Step/Run), build settings
// (scene builders), Resources assets, device settings (platform, data folder, screen), Reset between tests.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        public const float DefaultDeltaTime = 1f / 60f;
        internal static readonly List<(string name, Action build)> s_sceneBuilders = new List<(string, Action)>();
        internal static readonly List<(string path, Object asset)> s_assets = new List<(string, Object)>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_lastWall = -1;

        // Settings (environment variables give the defaults).
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
        public static string PersistentDataPath { get; set; } = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string p && p.Length > 0 ? p : Path.Combine(Path.GetTempPath(), "standin-game-data");
        public static bool IsDebugBuild { get; set; } = Environment.GetEnvironmentVariable("DEBUG_BUILD") is string d && (d == "1" || d.Equals("true", StringComparison.OrdinalIgnoreCase));
        public static string ProductName { get; set; } = "KartGame";
        public static string Version { get; set; } = "1.0";
        public static string Identifier { get; set; } = "com.standin.kartgame";
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 1920;
        // Real-time mode (host): Step follows the wall clock instead of its argument.
        public static bool RealTime { get; set; }

        public static void RegisterScene(string name, Action build)
        {
            int i = FindSceneBuilder(name);
            if (i >= 0) s_sceneBuilders[i] = (name, build); else s_sceneBuilders.Add((name, build));
        }
        public static void RegisterAsset(string resourcesPath, Object asset) => s_assets.Add((resourcesPath.Trim('/'), asset));
        internal static int FindSceneBuilder(string name) => s_sceneBuilders.FindIndex(s => s.name == name);

        // Runs build with every object created inside it made an asset: no scene, no lifecycle calls.
        public static T Asset<T>(Func<T> build)
        {
            Lifecycle.s_assetDepth++;
            try { return build(); }
            finally { Lifecycle.s_assetDepth--; }
        }
        public static GameObject CreatePrefab(string name, Action<GameObject> build = null)
            => Asset(() => { var go = new GameObject(name); build?.Invoke(go); return go; });

        // Loads a registered scene at once, replacing every loaded scene (the first scene of the host or a test), then
        // calls the [RuntimeInitializeOnLoadMethod] methods, as Unity does once the game's first scene is loaded.
        public static void LoadScene(string name)
        {
            int index = FindSceneBuilder(name);
            if (index < 0) { Debug.LogError($"Scene '{name}' is not registered"); return; }
            Lifecycle.UnloadAll();
            BuildScene(index);
            var stubs = typeof(Engine).Assembly.GetName().Name;
            foreach (var method in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs))
                .SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
                Lifecycle.Guard(() => method.Invoke(null, null));
        }
        internal static void BuildScene(int index)
        {
            var (name, build) = s_sceneBuilders[index];
            var scene = new SceneData(name, index) { m_building = true };
            Lifecycle.s_scenes.Add(scene);
            if (Lifecycle.s_activeScene == null || !Lifecycle.s_activeScene.m_loaded) Lifecycle.s_activeScene = scene;
            var previous = Lifecycle.s_buildScene;
            Lifecycle.s_buildScene = scene;
            try { Lifecycle.Guard(build); }
            finally { Lifecycle.s_buildScene = previous; scene.m_building = false; }
            foreach (var root in scene.m_roots.ToArray())
                if (root.m_activeSelf && !root.m_destroyed) Lifecycle.Activate(root);
        }

        // One frame: Start, fixed steps (FixedUpdate then Physics.Simulate), mouse over, Update, invokes, coroutines,
        // LateUpdate, cameras (OnRenderImage), OnGUI, end of frame (WaitForEndOfFrame, pending Destroy).
        public static void Step(float dt)
        {
            if (RealTime)
            {
                double now = s_clock.Elapsed.TotalSeconds;
                dt = s_lastWall < 0 ? DefaultDeltaTime : (float)(now - s_lastWall);
                s_lastWall = now;
            }
            dt = Math.Max(0f, Math.Min(dt, 1f / 3f));
            Time.s_frameCount++;
            Time.s_unscaledDeltaTime = dt;
            Time.s_unscaledTime += dt;
            Time.s_deltaTime = dt;
            Time.s_time += Time.s_deltaTime;
            Lifecycle.RunPosted();
            Lifecycle.RunOperations();
            Lifecycle.RunStarts();
            while (Time.s_fixedDeltaTime > 0f && Time.s_fixedTime + Time.s_fixedDeltaTime <= Time.s_time + 1e-5f)
            {
                Time.s_fixedTime += Time.s_fixedDeltaTime;
                Time.s_inFixedStep = true;
                try
                {
                    Lifecycle.Broadcast("FixedUpdate");
                    Lifecycle.Guard(() => Physics.Simulate(Time.s_fixedDeltaTime));
                }
                finally { Time.s_inFixedStep = false; }
            }
            Lifecycle.RunStarts();
            Lifecycle.Guard(Input.UpdateMouseOver);
            Lifecycle.Broadcast("Update");
            Lifecycle.RunInvokes();
            Lifecycle.RunCoroutines(false);
            Lifecycle.Broadcast("LateUpdate");
            Camera.RenderAll();
            Lifecycle.Broadcast("OnGUI");
            Lifecycle.RunCoroutines(true);
            Lifecycle.RunDestroys();
            Input.EndFrame();
        }

        // Steps frames of DefaultDeltaTime until that much game time passed (in real-time mode, wall time).
        public static void Run(float seconds)
        {
            float end = Time.s_unscaledTime + seconds;
            while (Time.s_unscaledTime < end - 1e-6f)
            {
                if (RealTime) { Step(0f); Thread.Sleep(Math.Max(1, (int)(Math.Min(DefaultDeltaTime, end - Time.s_unscaledTime) * 1000f))); }
                else Step(Math.Min(DefaultDeltaTime, end - Time.s_unscaledTime));
            }
        }

        // Application quit: OnApplicationQuit to the live behaviours, every scene torn down (OnDisable, OnDestroy), then PlayerPrefs are saved.
        public static void Quit()
        {
            Lifecycle.Broadcast("OnApplicationQuit", null, false);
            Lifecycle.UnloadAll();
            PlayerPrefs.Save();
        }

        // Drops every object, scene, asset, scene builder, invoke, coroutine, pending destroy, network server and client, the FMOD system and the clock.
        public static void Reset()
        {
            UnityEngine.Networking.NetworkLoop.ResetAll();
            Lifecycle.Reset();
            s_sceneBuilders.Clear();
            s_assets.Clear();
            Time.Reset();
            PlayerPrefs.Forget();
            Input.Reset();
            UnityEngine.XR.ARFoundation.ARDevice.Reset();
            FMODUnity.RuntimeManager.s_studioSystem = default(FMOD.Studio.System);
            s_lastWall = -1;
        }
    }
}
