// Stand-in for UnityEngine.Networking.DownloadHandler (Unity engine): where a request's response body goes.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public string error { get; protected set; }
        public virtual byte[] data => null;
        public virtual string text { get { var d = data; return d == null ? null : Encoding.UTF8.GetString(d); } }

        // Called from the request's worker thread.
        internal virtual bool Begin(out string err) { err = null; return true; }
        internal abstract bool Receive(byte[] buffer, int count, out string err);
        internal virtual void Complete() => isDone = true;
        internal virtual void Abort() => isDone = true;
        public virtual void Dispose() { }
    }
}
