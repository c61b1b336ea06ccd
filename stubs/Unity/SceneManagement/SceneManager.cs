// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are builders that the start registers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        private static int nextHandle = 1;

        internal readonly int handle = nextHandle++;
        internal string name;
        internal int buildIndex;
        internal bool isLoaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    /// <summary>
    /// Offers only handle, GetRootGameObjects and Equals; Unity's Scene also has name, buildIndex,
    /// isLoaded, path, IsValid and the == and != operators.
    /// </summary>
    public struct Scene
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public int handle { get { return m_Data == null ? 0 : m_Data.handle; } }

        public GameObject[] GetRootGameObjects()
        {
            return m_Data == null ? new GameObject[0] : m_Data.roots.ToArray();
        }
        public override bool Equals(object other) { return other is Scene s && s.m_Data == m_Data; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        private sealed class Registered
        {
            internal int buildIndex;
            internal string name;
            internal Action build;
        }

        private sealed class Operation
        {
            internal AsyncOperation op;
            internal Registered scene;
            internal LoadSceneMode mode;
            internal SceneData unload;
            internal int startFrame;
        }

        private static readonly Dictionary<int, Registered> byIndex = new Dictionary<int, Registered>();
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
        private static readonly SceneData assets = new SceneData { name = "Assets", buildIndex = -1, isLoaded = false };
        private static readonly List<Operation> operations = new List<Operation>();
        private static readonly List<Operation> immediate = new List<Operation>();
        private static SceneData active;
        private static SceneData building;

        /// <summary>
        /// This is the only scene event here; Unity's sceneLoaded and sceneUnloaded events are not
        /// offered by this stub.
        /// </summary>
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // Stand-in only: the start registers each scene's builder, which creates that scene's root objects.
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            byIndex[buildIndex] = new Registered { buildIndex = buildIndex, name = name, build = build };
        }

        /// <summary>
        /// Before anything loads a scene or asks for the active one, this is 0 here, because the
        /// untitled scene is only made by Active(); in Unity a running game always has at least one
        /// scene.
        /// </summary>
        public static int sceneCount { get { return loaded.Count; } }

        public static Scene GetActiveScene()
        {
            return new Scene(Active());
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_Data == null || !loaded.Contains(scene.m_Data))
            {
                return false;
            }
            ChangeActive(scene.m_Data);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(loaded[index]);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData s in loaded)
            {
                if (s.buildIndex == buildIndex)
                {
                    return new Scene(s);
                }
            }
            return new Scene(null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Registered r = Find(sceneBuildIndex);
            if (r != null)
            {
                immediate.Add(new Operation { op = new AsyncOperation(), scene = r, mode = mode });
            }
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Registered r = Find(sceneName);
            if (r != null)
            {
                immediate.Add(new Operation { op = new AsyncOperation(), scene = r, mode = mode });
            }
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return Queue(Find(sceneBuildIndex), mode);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The last loaded scene can also be unloaded here, which leaves no scene loaded,
            // whereas Unity refuses to unload it and returns null.
            if (scene.m_Data == null || !loaded.Contains(scene.m_Data))
            {
                Debug.LogError("UnloadSceneAsync: the scene is not loaded.");
                return null;
            }
            Operation o = new Operation { op = new AsyncOperation(), unload = scene.m_Data, startFrame = Time.frameCount };
            operations.Add(o);
            return o.op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // An object that has a parent is silently ignored here, whereas Unity throws an
            // ArgumentException for one that is not a root.
            if (go == null || scene.m_Data == null || go.transform.parent != null)
            {
                return;
            }
            RemoveRoot(go);
            AddRoot(go, scene.m_Data);
        }

        private static Registered Find(int buildIndex)
        {
            Registered r;
            if (byIndex.TryGetValue(buildIndex, out r))
            {
                return r;
            }
            Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        private static Registered Find(string name)
        {
            foreach (Registered r in byIndex.Values)
            {
                if (r.name == name)
                {
                    return r;
                }
            }
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        private static AsyncOperation Queue(Registered r, LoadSceneMode mode)
        {
            if (r == null)
            {
                return null;
            }
            Operation o = new Operation { op = new AsyncOperation(), scene = r, mode = mode, startFrame = Time.frameCount };
            operations.Add(o);
            return o.op;
        }

        // Called at the start of each frame: LoadScene calls take effect, and queued async operations
        // advance one at a time, in order; a load waits at 0.9 until allowSceneActivation is true.
        internal static void ProcessOperations()
        {
            while (immediate.Count > 0)
            {
                Operation o = immediate[0];
                immediate.RemoveAt(0);
                Load(o.scene, o.mode);
                o.op.Complete();
            }
            while (operations.Count > 0)
            {
                Operation o = operations[0];
                if (o.unload != null)
                {
                    Unload(o.unload);
                    operations.RemoveAt(0);
                    o.op.Complete();
                    continue;
                }
                // This progress is made up: 0.5 on the frame of the request and the frame after
                // it, then 0.9; Unity reports the real loading progress.
                if (Time.frameCount <= o.startFrame + 1)
                {
                    o.op.m_Progress = 0.5f;
                    return;
                }
                o.op.m_Progress = 0.9f;
                if (!o.op.allowSceneActivation)
                {
                    return;
                }
                operations.RemoveAt(0);
                Load(o.scene, o.mode);
                o.op.Complete();
            }
        }

        private static void Load(Registered r, LoadSceneMode mode)
        {
            SceneData oldActive = Active();
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in loaded.ToArray())
                {
                    Unload(s, false);
                }
                Time.s_LevelLoadTime = Time.time;
            }
            SceneData scene = new SceneData { name = r.name, buildIndex = r.buildIndex, isLoaded = true };
            loaded.Add(scene);
            SceneData previousBuilding = building;
            building = scene;
            Engine.Suspend();
            try
            {
                r.build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = previousBuilding;
                Engine.Resume();
            }
            if (mode == LoadSceneMode.Single || active == null || !loaded.Contains(active))
            {
                active = scene;
            }
            if (active != oldActive)
            {
                RaiseActiveChanged(oldActive, active);
            }
        }

        private static void Unload(SceneData scene)
        {
            Unload(scene, true);
        }

        private static void Unload(SceneData scene, bool pickActive)
        {
            foreach (GameObject root in scene.roots.ToArray())
            {
                Engine.DestroyNow(root);
            }
            scene.roots.Clear();
            scene.isLoaded = false;
            loaded.Remove(scene);
            if (pickActive && active == scene)
            {
                SceneData old = active;
                active = loaded.Count > 0 ? loaded[0] : null;
                if (active != null)
                {
                    RaiseActiveChanged(old, active);
                }
            }
        }

        private static void ChangeActive(SceneData scene)
        {
            SceneData old = active;
            active = scene;
            if (old != scene)
            {
                RaiseActiveChanged(old, scene);
            }
        }

        private static void RaiseActiveChanged(SceneData oldScene, SceneData newScene)
        {
            UnityAction<Scene, Scene> handler = activeSceneChanged;
            if (handler != null)
            {
                Engine.Call(() => handler(new Scene(oldScene), new Scene(newScene)));
            }
        }

        // Objects made outside any load belong to the active scene; before the first load, to an untitled one.
        private static SceneData Active()
        {
            if (active == null)
            {
                active = new SceneData { name = "Untitled", buildIndex = -1, isLoaded = true };
                loaded.Add(active);
            }
            return active;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            SceneData target = scene ?? building ?? Active();
            go.m_Scene = target;
            target.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (go.m_Scene != null)
            {
                Engine.RemoveReference(go.m_Scene.roots, go);
            }
        }

        internal static void MoveToDontDestroyOnLoad(GameObject go)
        {
            if (go.m_Scene == dontDestroy)
            {
                return;
            }
            RemoveRoot(go);
            AddRoot(go, dontDestroy);
        }

        internal static void MoveToAssets(GameObject go)
        {
            RemoveRoot(go);
            AddRoot(go, assets);
        }

        internal static int RootIndex(GameObject go)
        {
            return go.m_Scene == null ? 0 : Engine.IndexOfReference(go.m_Scene.roots, go);
        }

        internal static void SetRootIndex(GameObject go, int index)
        {
            List<GameObject> roots = go.m_Scene == null ? null : go.m_Scene.roots;
            if (roots == null)
            {
                return;
            }
            Engine.RemoveReference(roots, go);
            roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
        }

        internal static IEnumerable<GameObject> AllRoots()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (SceneData s in loaded)
            {
                all.AddRange(s.roots);
            }
            all.AddRange(dontDestroy.roots);
            return all;
        }
    }
}
