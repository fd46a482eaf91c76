// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data asset; CreateInstance runs its Awake and OnEnable.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// An abstract type, or one not derived from ScriptableObject, throws an exception here,
        /// where Unity logs an error and returns null.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            foreach (var message in new[] { "Awake", "OnEnable" })
                for (var t = type; t != null && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    StandIn.Engine.Invoke(so, m, null);
                    break;
                }
            return so;
        }
    }
}
