// Stand-in for the Dravinor backend: a running server as tests see it (its URLs, what it printed), stopped by Dispose.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;

namespace Dravinor.StandIn.Server
{
    public static partial class ServerHost
    {
        public sealed class Handle : IDisposable
        {
            private readonly WebApplication app;
            private readonly Store store;
            private readonly string ownedDir;
            private bool disposed;

            internal Handle(WebApplication app, Store store, string baseUrl, string ownedDir)
            {
                this.app = app;
                this.store = store;
                this.ownedDir = ownedDir;
                BaseUrl = baseUrl;
            }

            /// <summary>e.g. "http://127.0.0.1:41234".</summary>
            public string BaseUrl { get; }
            public string CoreApiUrl => BaseUrl + ServerApp.CorePrefix;
            public string QuizApiUrl => BaseUrl + ServerApp.QuizPrefix;
            public string EulaUrl => BaseUrl + "/downloads/EULA.pdf";
            /// <summary>The folder that holds the uploaded file bytes.</summary>
            public string DataDir => store.BlobDir;
            /// <summary>Lines the server printed, e.g. "Password reset code for a@b.c: 123456".</summary>
            public IReadOnlyList<string> Console => store.Console.Lines;
            /// <summary>Requests received so far, of any kind.</summary>
            public int RequestCount => store.RequestCount;

            /// <summary>Lifetime of access tokens given from now on (expires_in); 1 hour by default.</summary>
            public TimeSpan TokenLifetime
            {
                get { lock (store.Gate) return store.TokenLifetime; }
                set { lock (store.Gate) store.TokenLifetime = value; }
            }

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                using (var timeout = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(5))) app.StopAsync(timeout.Token).GetAwaiter().GetResult();
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
                if (ownedDir != null) try { Directory.Delete(ownedDir, true); } catch (IOException) { }
            }
        }
    }
}
