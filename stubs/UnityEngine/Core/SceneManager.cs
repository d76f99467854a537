// Stand-in for Unity's UnityEngine.SceneManagement: scenes are not written here, so a scene's objects come from
// SceneManager.SceneBuilder, a hook that the Player or a test sets; loading destroys what isn't kept, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        internal string sceneName;

        public string name { get { return sceneName; } }
        public int buildIndex { get { return SceneManager.BuildIndexOf(sceneName); } }
        /// <summary>
        /// The path is built from the name under Assets/Scenes, whereas Unity gives the real path
        /// of the scene asset.
        /// </summary>
        public string path { get { return sceneName == null ? "" : "Assets/Scenes/" + sceneName + ".unity"; } }
        public bool isLoaded { get { int h = handle; return h != 0 && SceneManager.loaded.Any(s => s.handle == h); } }
        public bool IsValid() { return handle != 0; }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return EngineLoop.GameObjects.Where(g => g.transform.parent == null && g.scene.handle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        /// Makes the root objects of the named scene; set by the Player or a test (scenes themselves are not written).
        public static Action<string> SceneBuilder;

        /// Scene names in build order, for buildIndex; a scene not listed has index -1.
        public static List<string> BuildScenes = new List<string>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static readonly List<Scene> loaded = new List<Scene>();
        static int nextHandle = 1;
        static Scene active;
        internal static readonly Scene DontDestroyScene = new Scene { handle = -1, sceneName = "DontDestroyOnLoad" };
        static readonly List<SceneLoad> pending = new List<SceneLoad>();

        class SceneLoad : AsyncOperation
        {
            public string name;
            public LoadSceneMode mode;
            public int frames;
            /// <summary>
            /// Progress is fixed here, at 0.5 while loading and 0.9 while activation is held, where
            /// Unity reports progress rising to 0.9 before activation.
            /// </summary>
            public override float progress { get { return isDone ? 1f : allowSceneActivation ? 0.5f : 0.9f; } }
        }

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            active = new Scene { handle = nextHandle++, sceneName = "Boot" };
            loaded.Add(active);
        }

        internal static int BuildIndexOf(string name) { return BuildScenes.IndexOf(name); }

        public static int sceneCount { get { return loaded.Count; } }

        public static Scene GetActiveScene() { return active; }

        public static Scene GetSceneAt(int index) { return loaded[index]; }

        public static Scene GetSceneByName(string name) { return loaded.FirstOrDefault(s => s.name == name); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Scene previous = active;
            active = scene;
            activeSceneChanged?.Invoke(previous, active);
            return true;
        }

        /// Loads during the next frame, as Unity does.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { pending.Add(new SceneLoad { name = sceneName, mode = mode }); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(BuildScenes[sceneBuildIndex]); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new SceneLoad { name = sceneName, mode = mode, frames = 2 };
            pending.Add(op);
            return op;
        }

        /// <summary>
        /// Unloads at once, even the last loaded scene, and returns a finished operation; Unity
        /// unloads over later frames, returns null for a scene it cannot unload and refuses to
        /// unload the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            var op = new SceneLoad { name = sceneName };
            if (scene.IsValid()) Unload(scene);
            op.Finish();
            return op;
        }

        internal static void ProcessPendingLoads()
        {
            foreach (SceneLoad op in pending.ToList())
            {
                if (op.frames-- > 0 || !op.allowSceneActivation) continue;
                pending.Remove(op);
                Load(op.name, op.mode);
                op.Finish();
            }
        }

        static void Unload(Scene scene)
        {
            foreach (GameObject go in scene.GetRootGameObjects()) EngineLoop.DestroyNow(go);
            loaded.RemoveAll(s => s.handle == scene.handle);
            sceneUnloaded?.Invoke(scene);
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            Scene previous = active;
            if (mode == LoadSceneMode.Single)
                foreach (Scene s in loaded.ToList()) Unload(s);
            Scene scene = new Scene { handle = nextHandle++, sceneName = sceneName };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single) active = scene;
            Time.LevelLoaded();
            Scene builtInto = active;
            active = scene;
            SceneBuilder?.Invoke(sceneName);
            active = mode == LoadSceneMode.Single ? scene : builtInto;
            Debug.Log("Scene loaded: " + sceneName);
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(previous, scene);
        }
    }
}
