// Stand-in for the Unity engine (UnityEngine.SceneManagement): the single global scene and its name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string m_Name;
        internal int m_Handle;
        public string name { get => m_Name; set => SceneManager.s_Name = m_Name = value; }
        public string path => "Assets/Scenes/" + m_Name + ".unity";
        public GameObject[] GetRootGameObjects() => EngineLoop.GetRootGameObjects();
        public int handle => m_Handle;
        public override string ToString() => m_Name;
    }

    public static class SceneManager
    {
        internal static string s_Name = "SampleScene";
        public static readonly List<string> buildScenes = new List<string>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static Scene GetActiveScene() => new Scene { m_Name = s_Name, m_Handle = 1 };

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex >= 0 && sceneBuildIndex < buildScenes.Count ? buildScenes[sceneBuildIndex] : "Scene" + sceneBuildIndex);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The load happens within the call, where Unity finishes it in the next frame; an additive
        /// load adds no objects.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in EngineLoop.GetRootGameObjects()) if (!go.m_DontDestroyOnLoad) Object.DestroyImmediate(go);
                sceneUnloaded?.Invoke(old);
                s_Name = sceneName;
            }
            var s = GetActiveScene();
            sceneLoaded?.Invoke(s, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, s);
        }
        internal static void ResetState() { s_Name = "SampleScene"; }
    }
}
