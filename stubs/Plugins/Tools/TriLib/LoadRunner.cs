// Stand-in for TriLibCore LoadRunner (TriLib's background loading: runs one load on the frame after it was asked for, then removes itself).
using System;
using UnityEngine;

namespace TriLibCore
{
    internal class LoadRunner : MonoBehaviour
    {
        internal Action Work;

        void Update()
        {
            var work = Work;
            Work = null;
            Destroy(gameObject);
            work?.Invoke();
        }
    }
}
