// Stand-in for Unity's build settings scene list: scene names in build order, each with the action that builds its objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public sealed class SceneTable
    {
        internal readonly List<(string name, Action build)> m_Scenes = new List<(string, Action)>();
        public void Add(string sceneName, Action build) => m_Scenes.Add((sceneName, build));
        internal int IndexOf(string name) => m_Scenes.FindIndex(s => s.name == name || System.IO.Path.GetFileNameWithoutExtension(s.name) == name);
    }
}
