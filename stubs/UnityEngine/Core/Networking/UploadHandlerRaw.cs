// Stand-in for UnityEngine.Networking.UploadHandlerRaw (Unity engine): a byte[] request body.
using System;

namespace UnityEngine.Networking
{
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data ?? Array.Empty<byte>(); }
    }
}
