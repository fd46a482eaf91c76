// Stand-in for the Dravinor backend: the in-process entry for tests and for Program (start, URLs, console lines, stop).
using System;
using System.IO;

namespace Dravinor.StandIn.Server
{
    public static partial class ServerHost
    {
        /// <summary>Starts a fresh server on 127.0.0.1 at a free port. Without dataDir the blobs go to a temporary folder removed on Dispose.</summary>
        public static Handle Start(string quizzesFile = null, string dataDir = null) =>
            Start("http://127.0.0.1:0", quizzesFile, dataDir, echo: true);

        public static Handle Start(string url, string quizzesFile, string dataDir, bool echo)
        {
            string ownedDir = null;
            if (dataDir == null) dataDir = ownedDir = Path.Combine(Path.GetTempPath(), "dravinor-standin-" + Guid.NewGuid().ToString("N"));
            var store = new Store(Path.GetFullPath(dataDir), new ServerConsole(echo));
            try
            {
                var (app, baseUrl) = ServerApp.Start(url, store, quizzesFile);
                return new Handle(app, store, baseUrl, ownedDir);
            }
            catch
            {
                if (ownedDir != null) try { Directory.Delete(ownedDir, true); } catch (IOException) { }
                throw;
            }
        }
    }
}
