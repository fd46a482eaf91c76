// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer (Unity engine): keeps the response body in memory.
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();
        public override byte[] data { get { lock (m_Stream) return m_Stream.ToArray(); } }
        internal override bool Receive(byte[] buffer, int count, out string err) { lock (m_Stream) m_Stream.Write(buffer, 0, count); err = null; return true; }
    }
}
