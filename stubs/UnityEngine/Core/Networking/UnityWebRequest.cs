// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): real HTTP over System.Net.Http.HttpClient, run on the thread pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT",
            kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            AutomaticDecompression = DecompressionMethods.All,
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32
        }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;
        volatile bool m_Aborted;
        long m_Uploaded, m_Downloaded, m_ContentLength = -1;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri.AbsoluteUri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        /// <summary>
        /// Setting redirectLimit has no effect in this stub: every request shares one client that
        /// follows up to 32 redirects, while Unity applies the limit per request and a value of 0
        /// turns redirects off.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => m_Operation != null && m_Operation.isDone;
        public bool isModifiable => m_Operation == null;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref m_Downloaded);
        public ulong uploadedBytes => (ulong)Interlocked.Read(ref m_Uploaded);
        public float downloadProgress
        {
            get
            {
                if (m_Operation == null) return -1f;
                if (isDone) return 1f;
                long len = Interlocked.Read(ref m_ContentLength);
                return len > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_Downloaded) / len) : 0f;
            }
        }
        public float uploadProgress
        {
            get
            {
                if (m_Operation == null) return -1f;
                if (isDone) return 1f;
                long total = uploadHandler?.m_Data?.Length ?? 0;
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_Uploaded) / total) : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null value");
            if (!isModifiable) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            // No header names are refused here; Unity's SetRequestHeader throws for headers it
            // sets itself, such as Content-Length.
            m_RequestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders, StringComparer.OrdinalIgnoreCase);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            m_Operation = new UnityWebRequestAsyncOperation(this);
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var token = m_Cancel.Token;
            Task.Run(() => Run(token));
            return m_Operation;
        }

        async Task Run(CancellationToken token)
        {
            try
            {
                using var req = new HttpRequestMessage(new HttpMethod(method), url);
                byte[] body = uploadHandler?.m_Data;
                if (body != null)
                {
                    var content = new ProgressContent(body, n => Interlocked.Add(ref m_Uploaded, n));
                    string ct = m_RequestHeaders.TryGetValue("Content-Type", out var h) ? h : uploadHandler.contentType ?? "application/octet-stream";
                    if (!string.IsNullOrEmpty(ct)) content.Headers.TryAddWithoutValidation("Content-Type", ct);
                    req.Content = content;
                }
                foreach (var kv in m_RequestHeaders)
                {
                    if (kv.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (req.Content != null && !kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                    else req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
                if (!m_RequestHeaders.ContainsKey("User-Agent"))
                    req.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/6000.0 (UnityWebRequest/1.0)");

                using var resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
                responseCode = (long)resp.StatusCode;
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var hh in resp.Headers.Concat(resp.Content.Headers)) headers[hh.Key] = string.Join(", ", hh.Value);
                m_ResponseHeaders = headers;
                Interlocked.Exchange(ref m_ContentLength, resp.Content.Headers.ContentLength ?? -1);

                var dh = downloadHandler;
                bool sinkOk = true;
                if (dh != null) sinkOk = dh.Begin(out var sinkError) || Fail(Result.DataProcessingError, sinkError);
                using (var stream = await resp.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                {
                    var buf = new byte[81920];
                    int n;
                    while ((n = await stream.ReadAsync(buf, 0, buf.Length, token).ConfigureAwait(false)) > 0)
                    {
                        if (dh != null && sinkOk && !dh.Receive(buf, n, out var writeError)) sinkOk = Fail(Result.DataProcessingError, writeError);
                        Interlocked.Add(ref m_Downloaded, n);
                    }
                }
                dh?.Complete();
                if (!sinkOk) return;
                if (responseCode >= 400) { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {ReasonOf(resp)}"; }
                else result = Result.Success;
            }
            catch (OperationCanceledException)
            {
                downloadHandler?.Abort();
                if (m_Aborted) { result = Result.ConnectionError; error = "Request aborted"; }
                else { result = Result.ConnectionError; error = "Request timeout"; }
            }
            catch (Exception e)
            {
                downloadHandler?.Abort();
                result = Result.ConnectionError;
                // Every HttpRequestException, failed name lookups included, gets this one message
                // here, while Unity reports a host that cannot be resolved as Cannot resolve
                // destination host.
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            finally
            {
                if (result == Result.InProgress) { result = Result.ConnectionError; error ??= "Request failed"; }
                m_Operation.SetDone();
            }
        }

        bool Fail(Result r, string message) { result = r; error = message; return false; }
        static string ReasonOf(HttpResponseMessage r) => string.IsNullOrEmpty(r.ReasonPhrase) ? r.StatusCode.ToString() : r.ReasonPhrase;

        public void Abort()
        {
            if (m_Operation == null || isDone) return;
            m_Aborted = true;
            try { m_Cancel?.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });

        /// <summary>
        /// A space becomes %20 here and UnEscapeURL leaves a plus sign as it is, whereas Unity's
        /// escaping writes a space as a plus sign and reads a plus sign back as a space.
        /// </summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");

        sealed class ProgressContent : HttpContent
        {
            readonly byte[] m_Body; readonly Action<int> m_Progress;
            public ProgressContent(byte[] body, Action<int> progress) { m_Body = body; m_Progress = progress; }
            protected override async Task SerializeToStreamAsync(System.IO.Stream stream, TransportContext context)
            {
                for (int o = 0; o < m_Body.Length; o += 65536)
                {
                    int n = Math.Min(65536, m_Body.Length - o);
                    await stream.WriteAsync(m_Body, o, n).ConfigureAwait(false);
                    m_Progress(n);
                }
            }
            protected override bool TryComputeLength(out long length) { length = m_Body.Length; return true; }
        }
    }
}
