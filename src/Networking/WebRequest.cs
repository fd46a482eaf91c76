/*
 * Wraps UnityWebRequest in a coroutine-driven request with per-host queueing, retries, an optional
 * SHA-256 check and JSON request and response handling. A constructor or one of the static
 * factories fixes the final URL, token and file paths once; Send then waits for a slot in the
 * host's WebRequestQueue, runs up to maxTrials attempts through SendUnityWebRequest, each with a
 * fresh UnityWebRequest from CreateUnityWebRequest, and finally fires OnSuccess or OnError. All
 * status comes from the shared ProgressTracker, which the queue also reads through IsDone to drop
 * finished requests. GetResult and GetResultField read the stored response after Send ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Dravinor.Base;
using Dravinor.IO;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using File = Dravinor.IO.File;

namespace Dravinor.Networking
{
    public class WebRequest : IHasId
    {
        /// <summary>
        /// Shared by every request; Send checks its queue position once per 0.1 s of scaled game
        /// time.
        /// </summary>
        private static readonly WaitForSeconds WAIT_IN_QUEUE = new WaitForSeconds(0.1f);
        /// <summary>
        /// Set by IsQueueing on the first Send; it stays null before that and when the request was
        /// already done at enqueue time.
        /// </summary>
        private WebRequestQueue requestQueue;
        /// <summary>
        /// Written by each SendUnityWebRequest trial and read by the retry loop in Send to decide
        /// whether to try again.
        /// </summary>
        private bool trialSuccessful;
        public WebApi ApiEndpoint {get; private set;}
        public string ResultString {get; private set;}
        public byte[] ResultByteArray {get; private set;}
        public ProgressTracker Progress {get; private set;}
        /// <summary>
        /// Before Send assigns a tracker the status is Initialized, so IsDone is false and the
        /// queue accepts the request.
        /// </summary>
        public TaskStatus Status => Progress?.Status ?? TaskStatus.Initialized;
        public bool IsDone => Status is TaskStatus.Successful
                              or TaskStatus.Failed or TaskStatus.Cancelled;

        public bool IsSuccessful => Status == TaskStatus.Successful;
        public bool IsFailed => Status == TaskStatus.Failed;
        public bool IsCancelled => Status == TaskStatus.Cancelled;
        public string Error => Progress?.LastError;
        private string hostName;
        /// <summary>
        /// Parsed from the final URL, after placeholder substitution, and cached; the manager uses
        /// it as the queue key, so a relative or malformed URL makes new Uri throw here.
        /// </summary>
        public string HostName => string.IsNullOrEmpty(hostName) ? hostName = new Uri(url).Host : hostName;
        /// <summary>
        /// Assigned once at construction from the manager's wrapping counter, for example
        /// "00000042".
        /// </summary>
        public string Id { get; } = WebRequestManager.GenerateRequestId();
        private static readonly WaitForSeconds WAIT_FOR_PROCESSING = new WaitForSeconds(  0.1f );
        private readonly WebRequestType requestType;
        private readonly string url;
        /// <summary>
        /// Request body: a byte[] is sent raw, anything else is serialized to JSON by
        /// CreateUnityWebRequest.
        /// </summary>
        private readonly object data;
        private readonly string accessToken;
        private readonly int timeoutSeconds;
        private readonly int maxTrials;
        /// <summary>
        /// Expected SHA-256 as hex text; null or empty disables the check in ChecksumMatched.
        /// </summary>
        private readonly string sha256Checksum;
        /// <summary>
        /// Final destination for GetFile; the download reaches it only by a move from tempFilePath
        /// after a successful, verified trial.
        /// </summary>
        private readonly string localFilePath;
        /// <summary>
        /// Download target of GetFile trials; set only when the constructor kept the GetFile type.
        /// </summary>
        private readonly string tempFilePath;

        /// <summary>
        /// Builds the request URL: first fills {Key} placeholders, then appends the leftover
        /// parameters as an escaped query string. With url "items/{id}" and parameters id=33 and
        /// page=2, the result is "items/33?page=2".
        /// </summary>
        private static string AddParametersToUrl(
            string url, 
            Dictionary<string, object> queryParameters = null)
        {
            if ( queryParameters == null ) 
            {
                return url;
            }

            url = AddParametersToUrl( url, queryParameters, out Dictionary<string, object> parameters );

            // Counts appended pairs so the first gets '?' and each later one '&', giving for
            // example "?a=1&b=2".
            var index = 0;

            foreach ( var queryParameter in parameters )
            {
                url += ( index == 0 ? '?' : '&' ).ToString();
                // Key and value are both escaped, so a value "a b&c" is sent as "a%20b%26c";
                // values become text through ToString.
                url +=   Uri.EscapeDataString( queryParameter.Key   ) + "="
                       + Uri.EscapeDataString( queryParameter.Value.ToString() );
                index++;
            }

            return url;
        }

        /// <summary>
        /// Replaces each {Key} occurrence in the URL, matched case-insensitively and with the key
        /// regex-escaped so it is taken literally; "{SLICEID}" matches key SliceId. Keys with no
        /// placeholder are returned in unprocessedParameters for the query string.
        /// </summary>
        private static string AddParametersToUrl(
            string url, 
            Dictionary<string, object> parameters, 
            out Dictionary<string, object> unprocessedParameters )
        {
            unprocessedParameters = new Dictionary<string, object>();

            foreach ( var parameter in parameters )
            {
                System.Text.RegularExpressions.Regex regex 
                    = new System.Text.RegularExpressions.Regex(
                        "({" + System.Text.RegularExpressions.Regex.Escape(parameter.Key)
                        + "})",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase
                    );  // replace variable in url with value (e.g. id={SliceId} => id=33)

                if ( regex.Match( url ).Success )
                {
                    // Every occurrence of the placeholder is replaced, and the value is inserted
                    // as plain ToString text without URL escaping.
                    url = regex.Replace( url, parameter.Value.ToString() );
                }
                else
                {
                    unprocessedParameters.Add( parameter.Key, parameter.Value );
                }
            }

            return url;
        }

        /// <summary>
        /// Shared constructor of the factories and the WebApi overload: it fixes the final URL,
        /// resolves the token, decides whether a file download is possible and attaches the
        /// callbacks.
        /// </summary>
        protected WebRequest(WebRequestType requestType,
                             string url,
                             object data = null,
                             Dictionary<string, object> queryParameters = null,
                             int timeoutSeconds = AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS,
                             int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                             string sha256Checksum = null,
                             string localFilePath = null,
                             string accessToken = null,
                             bool authenticationRequired = false,
                             Action<WebRequest> postSuccessAction = null,
                             Action<WebRequest> postErrorAction = null )
        {
            this.requestType = requestType;
            // The URL is resolved once here, so HostName, logging and every retry use the same
            // final string.
            this.url = AddParametersToUrl(url, queryParameters);
            this.data = data;
            this.timeoutSeconds = timeoutSeconds;
            this.maxTrials = maxTrials;
            this.accessToken = accessToken;

            // A token from AppSession is fetched only when none was given and authentication is
            // required; an explicit token always wins.
            if ( string.IsNullOrEmpty( this.accessToken ) 
                 & authenticationRequired )
            {
                this.accessToken = AppSession.GetAccessToken();
            }

            this.sha256Checksum = sha256Checksum;
            this.localFilePath = localFilePath;

            if ( this.requestType == WebRequestType.GetFile )
            {
                // A file download needs a destination that PrepareFileForWriting accepts; the temp
                // file is then prepared as well, because each trial downloads there first.
                if ( !string.IsNullOrEmpty(this.localFilePath)  && File.PrepareFileForWriting(this.localFilePath, true) )
                {
                    tempFilePath = AppResource.GenerateTempFilePath();
                    File.PrepareFileForWriting( tempFilePath, true );
                }
                else
                {
                    // Without a usable destination the request falls back to a plain Get, so the
                    // body ends up in ResultByteArray and ResultString instead of on disk.
                    this.requestType = WebRequestType.Get;
                }
            }

            // The callbacks are added to the events, so callers can still add more handlers before
            // Send.
            if ( postSuccessAction != null )
            {
                OnSuccess += postSuccessAction;
            }

            if ( postErrorAction != null )
            {
                OnError += postErrorAction;
            }
        }

        /// <summary>
        /// Takes request type, URL and the authentication flag from the WebApi; no token is passed,
        /// so an endpoint that requires authentication gets its token from AppSession.
        /// </summary>
        public WebRequest(WebApi webApi,
                          object data = null,
                          Dictionary<string, object> queryParameters = null,
                          int timeoutSeconds = AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS,
                          int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                          string sha256Checksum = null,
                          string localFilePath = null,
                          Action<WebRequest> postSuccessAction = null,
                          Action<WebRequest> postErrorAction = null )
        : this( webApi.RequestType, webApi.Url, data, queryParameters,
                timeoutSeconds, maxTrials,
                sha256Checksum,
                localFilePath,
                authenticationRequired: webApi.AuthenticationRequired,
                postSuccessAction: postSuccessAction, postErrorAction: postErrorAction )
        {
            // Only this constructor sets ApiEndpoint; requests from the static factories leave it
            // null.
            ApiEndpoint = webApi;
        }

        /// <summary>
        /// The static factories fix the request type and forward to the protected constructor; only
        /// Get and GetFile accept a checksum, and only Post, Put and Patch carry a body.
        /// </summary>
        public static WebRequest Get(string url,
                                     Dictionary<string, object> queryParameters = null,
                                     int timeoutSeconds = AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS,
                                     int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                                     string accessToken = null,
                                     bool authenticationRequired = false,
                                     string sha256Checksum = null,
                                     Action<WebRequest> postSuccessAction = null,
                                     Action<WebRequest> postErrorAction = null )
        => new WebRequest( WebRequestType.Get, url, null,
                           queryParameters, timeoutSeconds, maxTrials,
                           sha256Checksum,
                           null, accessToken, authenticationRequired,
                           postSuccessAction, postErrorAction );

        /// <summary>
        /// GetFile and Put default to the file-request timeout, the other factories to the
        /// API-request timeout.
        /// </summary>
        public static WebRequest GetFile(string url,
                                         string localFilePath,
                                         Dictionary<string, object> queryParameters = null,
                                         int timeoutSeconds = AppConfig.DEFAULT_FILE_REQUEST_TIMEOUT_SECONDS,
                                         int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                                         string accessToken = null,
                                         bool authenticationRequired = false,
                                         string sha256Checksum = null,
                                         Action<WebRequest> postSuccessAction = null,
                                         Action<WebRequest> postErrorAction = null )
        => new WebRequest( WebRequestType.GetFile, url, null,
                           queryParameters, timeoutSeconds, maxTrials,
                           sha256Checksum,
                           localFilePath, accessToken, authenticationRequired,
                           postSuccessAction, postErrorAction );

        public static WebRequest Post(string url,
                                      object data = null,
                                      Dictionary<string, object> queryParameters = null,
                                      int timeoutSeconds = AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS,
                                      int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                                      string accessToken = null,
                                      bool authenticationRequired = false,
                                      Action<WebRequest> postSuccessAction = null,
                                      Action<WebRequest> postErrorAction = null )
        => new WebRequest( WebRequestType.Post, url, data,
                           queryParameters, timeoutSeconds, maxTrials,
                           null, null, accessToken, authenticationRequired,
                           postSuccessAction, postErrorAction );

        public static WebRequest Put(string url,
                                     object data = null,
                                     Dictionary<string, object> queryParameters = null,
                                     int timeoutSeconds = AppConfig.DEFAULT_FILE_REQUEST_TIMEOUT_SECONDS,
                                     int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                                     string accessToken = null,
                                     bool authenticationRequired = false,
                                     Action<WebRequest> postSuccessAction = null,
                                     Action<WebRequest> postErrorAction = null )
        => new WebRequest( WebRequestType.Put, url, data,
                           queryParameters, timeoutSeconds, maxTrials,
                           null, null, accessToken, authenticationRequired,
                           postSuccessAction, postErrorAction );

        public static WebRequest Patch(string url,
                                       object data = null,
                                       Dictionary<string, object> queryParameters = null,
                                       int timeoutSeconds = AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS,
                                       int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                                       string accessToken = null,
                                       bool authenticationRequired = false,
                                       Action<WebRequest> postSuccessAction = null,
                                       Action<WebRequest> postErrorAction = null )
        => new WebRequest( WebRequestType.Patch, url, data,
                           queryParameters, timeoutSeconds, maxTrials,
                           null, null, accessToken, authenticationRequired,
                           postSuccessAction, postErrorAction );

        /// <summary>
        /// Delete sends no body and passes no checksum.
        /// </summary>
        public static WebRequest Delete(string url,
                                        Dictionary<string, object> queryParameters = null,
                                        int timeoutSeconds = AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS,
                                        int maxTrials = AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS,
                                        string accessToken = null,
                                        bool authenticationRequired = false,
                                        Action<WebRequest> postSuccessAction = null,
                                        Action<WebRequest> postErrorAction = null )
        => new WebRequest( WebRequestType.Delete, url, null,
                           queryParameters, timeoutSeconds, maxTrials,
                           null, null, accessToken, authenticationRequired,
                           postSuccessAction, postErrorAction );

        /// <summary>
        /// Builds a fresh UnityWebRequest for one trial, because SendUnityWebRequest disposes each
        /// one after use. A byte[] body is kept raw; any other non-null body is serialized with
        /// JsonConvert's default settings, so Vector2, Vector3 and Color values become arrays; a
        /// null body leaves an empty string.
        /// </summary>
        private UnityWebRequest CreateUnityWebRequest()
        {
            var mimeFile    = false;

            var dataFormat = "";
            byte[] dataBytes = null;
            
            if ( data != null )
            {
                if ( data is byte[] bytes )
                {
                    dataBytes = bytes;
                    mimeFile  = true;
                }
                else
                {
                    dataFormat = JsonConvert.SerializeObject( data );
                    Logger.LogDebug( "Sending JSON data: " + dataFormat, this );
                }
            }
            
            UnityWebRequest unityWebRequest = null;

            switch ( requestType )
            {  
                case WebRequestType.Get: 
                    unityWebRequest = UnityWebRequest.Get( url );
                    break;

                case WebRequestType.GetFile:
                    // The file download writes through a DownloadHandlerFile on the temp path, and
                    // removeFileOnAbort has Unity delete that partial file when the transfer is
                    // aborted.
                    unityWebRequest = new UnityWebRequest( url )
                                      {
                                          method = "GET"
                                      };
                    var downloadHandlerFile = new DownloadHandlerFile( tempFilePath )
                                              {
                                                  removeFileOnAbort = true
                                              };
                    unityWebRequest.downloadHandler = downloadHandlerFile;
                    break;

                case WebRequestType.Post:
                    // Post sends the JSON text with an application/json content type.
                    unityWebRequest = UnityWebRequest.Post( url, dataFormat, "application/json" );
                    break;

                case WebRequestType.Put:
                case WebRequestType.Patch:
                    // Raw bytes get an empty Content-Type value, while JSON text is labelled
                    // application/json.
                    if ( mimeFile )
                    {
                        unityWebRequest = UnityWebRequest.Put( url, dataBytes );
                        unityWebRequest.SetRequestHeader( "Content-Type", "" );
                    }
                    else
                    {
                        unityWebRequest = UnityWebRequest.Put( url, dataFormat );
                        unityWebRequest.SetRequestHeader( "Content-Type", "application/json" );
                    }

                    // Patch is built as a Put with the same upload body and then has its method
                    // changed.
                    if ( requestType == WebRequestType.Patch )
                    {
                        unityWebRequest.method = "PATCH";
                    }
                    break;

                case WebRequestType.Delete:
                    unityWebRequest = UnityWebRequest.Delete( url );
                    // UnityWebRequest.Delete attaches no download handler, so a buffer is added to
                    // make the response text readable after the transfer.
                    unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
                    break;
            }

            if ( unityWebRequest != null )
            {
                // The timeout is in whole seconds.
                unityWebRequest.timeout = timeoutSeconds;

                // Any non-null token is sent as a Bearer Authorization header.
                if ( accessToken != null )
                {
                    unityWebRequest.SetRequestHeader( "Authorization", "Bearer " + accessToken );
                }
            }

            AddCustomHeaders( ref unityWebRequest );

            return unityWebRequest;
        }

        /// <summary>
        /// Adds the same set of device and app identification headers, taken from SystemInfo and
        /// AppInfo, to every request.
        /// </summary>
        private void AddCustomHeaders( ref UnityWebRequest unityWebRequest )
        {
            var customHeaders = new Dictionary<string, string>();
            customHeaders.Add( "C-MAC-Address",
                               SystemInfo.MacAddress );
            customHeaders.Add( "C-Execution-Mode",
                               SystemInfo.ExecutionMode );
            customHeaders.Add( "C-Operating-System",
                               SystemInfo.OperatingSystem );
            customHeaders.Add( "C-Runtime-Platform",
                               SystemInfo.RuntimePlatform );
            customHeaders.Add( "C-Device-Type",
                               SystemInfo.DeviceType );
            customHeaders.Add( "C-Device-Model",
                               SystemInfo.DeviceModel );
            customHeaders.Add( "C-App-Version",
                               AppInfo.AppVersion );

            foreach ( var header in customHeaders )
            {
                unityWebRequest.SetRequestHeader( header.Key, header.Value );
            }
        }

        /// <summary>
        /// This enqueues the request on the first call. A null queue means the request was already
        /// done when it was queued, so the caller stops waiting; otherwise it waits while the
        /// request sits in the waiting list.
        /// </summary>
        private bool IsQueueing()
        {
            // Enqueue runs only on the first call; later calls just ask whether the queue still
            // holds this request in its waiting list.
            if ( requestQueue == null )
            {
                requestQueue = WebRequestManager.Instance.Enqueue( this );
            }
            // Returns false once the queue's CleanUp has moved the request to its running list,
            // which lets Send start the transfer.
            return ( requestQueue != null ) && requestQueue.InWaitingList( this );
        }

        /// <summary>
        /// The events start with an empty handler, so invoking them does nothing when no callback
        /// was added.
        /// </summary>
        public event Action<WebRequest> OnSuccess = webRequest => {};

        public event Action<WebRequest> OnError = webRequest => {};

        /// <summary>
        /// Runs the request as a coroutine: set up the tracker, wait for a queue slot, run up to
        /// maxTrials attempts, then move the downloaded file and fire OnSuccess, or fire OnError,
        /// unless the tracker was cancelled.
        /// </summary>
        public IEnumerator Send( ProgressTracker progressTracker = null )
        {
            var progressTitle = string.Format( "'{0}' request to {1}",
                                                requestType, url );
            // A caller's tracker is reused, for example as a sub-tracker of a larger task;
            // otherwise a new tracker that totals its counts is created.
            Progress = progressTracker
                       ?? new ProgressTracker( progressTitle, "",
                                                     aggregationMethod: ProgressTracker.AggregationMethod.Total );
            if ( string.IsNullOrEmpty(Progress.Description) )
            {
                Progress.Description = progressTitle;
            }

            if ( !Progress.HasParentTracker )
            {
                yield return Progress; // Registers itself if it's the root tracker.
            }

            // Waits in 0.1 s steps while the request sits in the host's waiting list or its
            // tracker still reports Waiting.
            while ( IsQueueing() || Status == TaskStatus.Waiting )
            {
                yield return WAIT_IN_QUEUE;
            }

            // A request that was ended while waiting keeps its state instead of being marked
            // running.
            if ( !IsDone )
            {
                Progress.MarkRunning();
            }

            trialSuccessful = false;
            var trialCounter = 0;

            // Each trial runs one full UnityWebRequest, with no pause between trials. With
            // maxTrials 3 and two connection errors followed by a success, three requests are sent
            // and OnSuccess fires once; with maxTrials 0 no request is sent and the request fails.
            while ( ( trialCounter < maxTrials ) && !trialSuccessful && !Progress.IsEnded )
            {
                trialCounter++;
                Logger.LogDebug( $"'{requestType}' request sent to (trial {trialCounter}): {url}", 
                                       this );

                yield return SendUnityWebRequest();
            }

            // After a cancel neither callback fires and the tracker keeps its cancelled state.
            if ( !Progress.IsCancelled )
            {
                if ( trialSuccessful )
                {
                    if ( requestType == WebRequestType.GetFile )
                    {
                        // The temp file is moved to the destination only now, after a trial passed
                        // its checksum check.
                        File.Move( tempFilePath, localFilePath, true, true );
                    }

                    // Callbacks run before the tracker's final mark is set.
                    OnSuccess?.Invoke( this );

                    Progress.TryMarkSuccessful();
                }
                else
                {
                    OnError?.Invoke( this );

                    // The failure is logged with the last error the trials recorded.
                    Progress.MarkFailed();

                    Logger.LogWarning( Error ?? "", this );
                }

                // Response text is logged only for requests that keep their body in memory.
                if ( requestType != WebRequestType.GetFile )
                {
                    if ( !string.IsNullOrEmpty( ResultString ) )
                    {
                        Logger.LogDebug( $"Result string: {ResultString} ", this );
                    }
                }
            }
        }

        /// <summary>
        /// Runs one attempt and sets trialSuccessful. Results are cleared first so a retry does not
        /// keep the previous trial's data.
        /// </summary>
        private IEnumerator SendUnityWebRequest()
        {
            ResultByteArray   = null;
            ResultString      = null;
            trialSuccessful = false;

            using ( var unityWebRequest = CreateUnityWebRequest() )
            {
                var start      = DateTime.Now;
                Progress.SetCompletionRatio( 0 );
                unityWebRequest.SendWebRequest();

                // Polls every 0.1 s, reporting progress, until Unity finishes or the tracker
                // reaches a final state; leaving the using block then disposes the
                // UnityWebRequest.
                while ( !unityWebRequest.isDone && !IsDone )
                {
                    // Only Put reports upload progress; Patch and all other types report download
                    // progress.
                    if ( requestType == WebRequestType.Put )
                    {
                        Progress.SetCompletionRatio( unityWebRequest.uploadProgress );
                    }
                    else
                    {
                        Progress.SetCompletionRatio( unityWebRequest.downloadProgress );
                    }

                    yield return WAIT_FOR_PROCESSING;
                }

                TimeSpan span           = DateTime.Now - start;
                double   processingTime = span.TotalSeconds;

                Logger.LogDebug( $"'{requestType}' request processed in {processingTime:N} seconds.",
                                 this );

                // Nothing is read or judged when the tracker ended during the transfer.
                if ( !IsDone )
                {
                    // Delete keeps only the text; GetFile's body is on disk, so nothing is read;
                    // other types keep both bytes and text, which ChecksumMatched and GetResult
                    // use.
                    if ( requestType == WebRequestType.Delete )
                    {
                        ResultString = unityWebRequest.downloadHandler.text;
                    }
                    else if ( requestType != WebRequestType.GetFile )
                    {
                        ResultByteArray = unityWebRequest.downloadHandler.data;
                        ResultString    = unityWebRequest.downloadHandler.text;
                    }

                    switch ( unityWebRequest.result )
                    {
                        // A transfer that Unity reports as successful still fails the trial when
                        // the checksum differs, which leads to another attempt if trials remain.
                        case UnityWebRequest.Result.Success:
                            if ( ChecksumMatched() )
                            {
                                trialSuccessful = true;
                            }
                            else
                            {
                                trialSuccessful = false;
                                Progress.RecordError( "Checksums mismatch." );
                            }
                            break;

                        case UnityWebRequest.Result.ConnectionError:
                        // HTTP error statuses come back as ProtocolError and are retried like
                        // connection errors; Unity's error text is recorded and becomes Error.
                        case UnityWebRequest.Result.ProtocolError:
                        case UnityWebRequest.Result.DataProcessingError:
                            trialSuccessful = false;
                            Progress.RecordError( unityWebRequest.error );
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Verifies the response against sha256Checksum: GetFile hashes the temp file on disk,
        /// other types hash ResultByteArray, and a missing body counts as a mismatch.
        /// </summary>
        private bool ChecksumMatched()
        {
            // No expected checksum means every response passes.
            if ( string.IsNullOrEmpty( sha256Checksum ) )
            {
                return true;
            }

            byte[] hash;

            using ( var sha256 = SHA256.Create() )
            {
                if ( requestType == WebRequestType.GetFile )
                {
                    using ( var stream = new FileStream( tempFilePath, FileMode.Open, FileAccess.Read ) )
                    {
                        hash = sha256.ComputeHash( stream );
                    }
                }
                else if ( ResultByteArray != null )
                {
                    hash = sha256.ComputeHash( ResultByteArray );
                }
                else
                {
                    return false;
                }
            }

            // BitConverter gives dash-separated uppercase hex such as "AB-01", reduced here to
            // "AB01"; the comparison ignores case and trims the expected value, so a lowercase
            // checksum with a trailing newline still matches.
            var actual = BitConverter.ToString( hash ).Replace( "-", "" );
            return string.Equals( actual, sha256Checksum.Trim(), StringComparison.OrdinalIgnoreCase );
        }

        /// <summary>
        /// Returns the response as raw bytes for byte[], as text for string, and otherwise
        /// deserializes the response text as JSON into T; it returns null when nothing usable is
        /// stored.
        /// </summary>
        public T GetResult<T>() where T : class
        {
            if ( ( typeof(T) == typeof(byte[]) ) && ( ResultByteArray != null ) )
            {
                return (T) Convert.ChangeType( ResultByteArray, typeof(T) );
            }

            if ( ( typeof(T) == typeof(string) ) && ( ResultString != null ) )
            {
                return (T) Convert.ChangeType( ResultString, typeof(T) );
            }

            if ( ResultString != null )
            {
                var jsonSerializerSettings = new JsonSerializerSettings
                                             {
                                                 DateParseHandling = DateParseHandling.None// to avoid converting (e.g) 1234.1234 (float % second) into local date time
                                             };
                return JsonConvert.DeserializeObject<T>( ResultString,
                                                                jsonSerializerSettings );
            }

            return null;
        }

        /// <summary>
        /// Parses the response text as a JSON object and reads one field through the GetField
        /// extension; null or empty text returns default(T).
        /// </summary>
        public T GetResultField<T>( string fieldName )
        {
            try
            {
                if ( ( ResultString != null ) && ( ResultString.Length > 0 ) )
                {
                    using ( var reader = new JsonTextReader(
                                             new StringReader( ResultString ) ) )
                    {
                        reader.DateParseHandling
                            = DateParseHandling
                                .None; // to avoid converting (e.g) 1234.1234 (float % second) into local date time
                        var jsonObject = JObject.Load( reader );
                        return jsonObject.GetField<T>( fieldName, true, default(T) );
                    }
                }
            }
            catch ( Exception ex )
            {
                // Any parse failure, such as a response that is a JSON array or not JSON at all,
                // is logged and yields default(T) instead of throwing.
                Logger.LogError( ex );
            }

            return default(T);
        }
    }
}
