/*
 * Singleton that gives each host its own WebRequestQueue, created on the first request to that
 * host with room for eight parallel requests. WebRequest.Send enqueues itself here and then polls
 * the queue, while Update sweeps all queues every half second of game time to remove finished
 * requests and promote waiting ones. It also hands out request ids from a static counter.
 */
using System.Collections.Generic;
using Dravinor.Base;
using UnityEngine;

namespace Dravinor.Networking
{
    public class WebRequestManager : SingletonBehaviour<WebRequestManager>
    {
        private const int DEFAULT_MAX_PARALLEL_REQUESTS = 8;
        private const float CLEAN_UP_PERIOD_IN_SECONDS = 0.5f;
        private static int totalRequestCount;
        private readonly Dictionary<string, WebRequestQueue> requestQueues = new Dictionary<string, WebRequestQueue>();
        private float nextCleanUpTime;

        public static string GenerateRequestId()
        {
            // The counter runs up to 99999999 and then wraps to 1; it is padded to eight digits,
            // so a count of 42 gives "00000042".
            totalRequestCount = ( totalRequestCount < 99999999 ) ? ( totalRequestCount + 1 ) : 1;
            return $"{totalRequestCount:D8}";
        }

        public WebRequestQueue Enqueue( WebRequest webRequest )
        {
            // A finished request gets no queue, and IsQueueing then treats it as not waiting.
            if ( webRequest.IsDone )
            {
                return null;
            }

            totalRequestCount++;
            var hostName = webRequest.HostName;

            // Queues are keyed by host name, so the limit of eight applies per host, not to all
            // requests together.
            if ( !requestQueues.ContainsKey( hostName ) )
            {
                Logger.LogDebug( $"Creating a new web request queue for '{hostName}'." );
                requestQueues.Add( hostName, new WebRequestQueue( DEFAULT_MAX_PARALLEL_REQUESTS ) );
            }

            WebRequestQueue requestQueue = requestQueues[hostName];
            requestQueue.Enqueue( webRequest );

            return requestQueue;
        }

        private void CleanUpQueues()
        {
            foreach ( WebRequestQueue requestQueue in requestQueues.Values )
            {
                requestQueue.CleanUp();
            }
        }

        private void Update()
        {
            // nextCleanUpTime starts at zero and advances by a fixed half second per sweep, and at
            // most one sweep runs per frame.
            if ( UnityEngine.Time.time > nextCleanUpTime )
            {
                nextCleanUpTime += CLEAN_UP_PERIOD_IN_SECONDS;
                CleanUpQueues();
            }
        }
    }
}
