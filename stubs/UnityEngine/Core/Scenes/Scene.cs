// Stand-in for UnityEngine.SceneManagement.Scene and LoadSceneMode (Unity engine): a handle to a loaded scene.
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal int handle => m_Handle;
        SceneManager.SceneData Data => SceneManager.Find(m_Handle);

        public string name => Data?.Name;
        /// <summary>
        /// The path is built from a fixed Assets/Scenes folder and the scene name, while Unity
        /// reports where the scene asset really lives.
        /// </summary>
        public string path => Data == null ? null : Data.BuildIndex >= 0 ? $"Assets/Scenes/{Data.Name}.unity" : "";
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data != null && Data.Loaded;
        public bool IsValid() => Data != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Engine.Objects.Where(g => !g.m_Destroyed && g.transform.parent == null && g.m_SceneHandle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "";
    }

    public enum LoadSceneMode { Single, Additive }
}
