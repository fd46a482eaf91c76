// Stand-in for RTG (Runtime Transform Gizmos) MonoSingleton<T>: the scene's one T, created on a new GameObject when none exists.
using UnityEngine;

namespace RTG
{
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T s_Instance;

        public static T Get
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                return s_Instance;
            }
        }
    }
}
