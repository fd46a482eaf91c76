// Stand-in for UnityEngine.Networking.UploadHandler (Unity engine): a request body and its content type.
using System;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }
}
