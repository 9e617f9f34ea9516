// Stand-in for the Unity engine: scenes. There is one scene ("Main"); loading a scene destroys every root object
// not marked DontDestroyOnLoad (the loaded scene itself is empty, there are no scene files) and fires sceneLoaded.
// AsyncOperation completes at the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int m_DoneFrame;
        internal Action m_OnDone;
        private bool m_Fired;
        public AsyncOperation() { m_DoneFrame = Engine.FrameNumber + 1; }
        public bool isDone { get { bool d = Engine.FrameNumber >= m_DoneFrame && allowSceneActivation; if (d) Fire(); return d; } }
        public float progress => isDone ? 1f : (allowSceneActivation ? 0f : 0.9f);
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Fire()
        {
            if (m_Fired) return; m_Fired = true;
            try { m_OnDone?.Invoke(); completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle => m_Handle;
        public bool IsValid() => m_Handle != 0;
        public string name => SceneManager.NameOf(m_Handle);
        public string path => "Assets/Scenes/" + name + ".unity";
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public bool Equals(Scene other) => other.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        internal static int s_Active = 1;
        private static string s_ActiveName = "Main";
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static void ResetState() { s_Active = 1; s_ActiveName = "Main"; sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
        internal static string NameOf(int handle) => handle == DontDestroyHandle ? "DontDestroyOnLoad" : handle == s_Active ? s_ActiveName : "";
        internal static Scene SceneOf(GameObject go)
        {
            if (!go.InScene) return default;
            return new Scene(go.RootObject.m_DontDestroyOnLoad ? DontDestroyHandle : s_Active);
        }

        /// <summary>
        /// The count stays at one even after an additive load, which adds no scene here and keeps
        /// the active handle; in Unity each additive load raises the count and gives the new scene
        /// its own handle.
        /// </summary>
        public static int sceneCount => 1;
        public static Scene GetActiveScene() => new Scene(s_Active);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// A build index becomes the name "Scene" plus the index, where Unity takes the scene at
        /// that index from the build settings list.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync("Scene" + sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            op.m_OnDone = () => DoLoad(sceneName, mode);
            Engine.AddPendingOperation(op);
            return op;
        }

        private static void DoLoad(string sceneName, LoadSceneMode mode)
        {
            var old = new Scene(s_Active);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in Engine.SceneObjects(true))
                    if ((object)g.transform.parent == null && !g.m_DontDestroyOnLoad) Engine.DestroyNow(g);
                try { sceneUnloaded?.Invoke(old); } catch (Exception e) { Debug.LogException(e); }
                s_Active++;
                s_ActiveName = sceneName;
            }
            var scene = new Scene(s_Active);
            try
            {
                if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
                sceneLoaded?.Invoke(scene, mode);
            }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
