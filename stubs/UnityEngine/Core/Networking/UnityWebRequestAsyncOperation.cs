// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity engine): what SendWebRequest returns.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        public override float progress => isDone ? 1f : Math.Max(0f, webRequest.downloadProgress);
    }
}
