// Stand-in for UnityEngine.Networking.DownloadHandlerFile (Unity engine): streams the response body to a file.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        readonly bool m_Append;
        FileStream m_File;
        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append) { m_Path = path; m_Append = append; }
        public bool removeFileOnAbort { get; set; }

        public override byte[] data => throw new NotSupportedException("Raw data access is not supported");
        public override string text => throw new NotSupportedException("String access is not supported");

        internal override bool Begin(out string err)
        {
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                m_File = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create, FileAccess.Write);
                err = null; return true;
            }
            catch (Exception e) { err = e.Message; error = e.Message; return false; }
        }
        internal override bool Receive(byte[] buffer, int count, out string err)
        {
            try { m_File.Write(buffer, 0, count); err = null; return true; }
            catch (Exception e) { err = e.Message; error = e.Message; return false; }
        }
        internal override void Complete() { Close(); base.Complete(); }
        internal override void Abort()
        {
            Close();
            if (removeFileOnAbort) try { File.Delete(m_Path); } catch { }
            base.Abort();
        }
        void Close() { m_File?.Dispose(); m_File = null; }
        public override void Dispose() => Close();
    }
}
