// Stand-in for UnityEngine.SceneManagement (Unity is not here): scenes are built by the builders the host
// registered (StandIn.Engine.RegisterScene, the build settings); async loads and unloads finish on a later frame.
using StandIn;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        internal readonly string m_name;
        internal readonly int m_buildIndex;
        internal readonly List<GameObject> m_roots = new List<GameObject>();
        internal bool m_loaded = true, m_building;
        internal SceneData(string name, int buildIndex) { m_name = name; m_buildIndex = buildIndex; }
    }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }

        public string name => m_data?.m_name;
        public bool isLoaded => m_data != null && m_data.m_loaded;
        public bool IsValid() => m_data != null;
        public GameObject[] GetRootGameObjects() => m_data?.m_roots.ToArray() ?? new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
        public override bool Equals(object o) => o is Scene s && s.m_data == m_data;
        public override int GetHashCode() => m_data?.GetHashCode() ?? 0;
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        public static int sceneCount => Lifecycle.s_scenes.Count;
        public static int sceneCountInBuildSettings => Engine.s_sceneBuilders.Count;
        public static Scene GetSceneAt(int index) => new Scene(Lifecycle.s_scenes[index]);
        /// <summary>
        /// Only an exact match on the scene name is found here, while Unity's GetSceneByName also
        /// accepts the scene's path.
        /// </summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (var s in Lifecycle.s_scenes) if (s.m_name == name) return new Scene(s);
            return default;
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) { Debug.LogError("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active"); return false; }
            Lifecycle.s_activeScene = scene.m_data;
            return true;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.m_transform.m_parent != null || !scene.isLoaded) { Debug.LogError("MoveGameObjectToScene: only root GameObjects can be moved to a loaded scene"); return; }
            go.m_scene?.m_roots.Remove(go);
            scene.m_data.m_roots.Add(go);
            Lifecycle.SetScene(go, scene.m_data);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = Engine.FindSceneBuilder(sceneName);
            if (index < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return Lifecycle.QueueOperation(() =>
            {
                if (mode == LoadSceneMode.Single) Lifecycle.UnloadAll();
                Engine.BuildScene(index);
            });
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) { Debug.LogError("Scene to unload is invalid"); return null; }
            return Lifecycle.QueueOperation(() => Lifecycle.Unload(scene.m_data));
        }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// The path is built from a fixed Assets/Scenes folder and the builder's name, while Unity
        /// returns the scene's real asset path from the build settings, so a scene saved in another
        /// folder gets a path here that Unity would not give.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < Engine.s_sceneBuilders.Count ? $"Assets/Scenes/{Engine.s_sceneBuilders[buildIndex].name}.unity" : "";
    }
}
