/*
 * Limits how many requests to one host run at once. Being in the running list is only bookkeeping:
 * each WebRequest polls InWaitingList and starts its transfer as soon as it is not waiting, while
 * CleanUp, called periodically by the manager, drops finished requests and promotes waiting ones
 * in arrival order.
 */
using Dravinor.Collections;

namespace Dravinor.Networking
{
    public class WebRequestQueue
    {
        private readonly int maxParallelRequests;
        private IndexedSet<WebRequest> waitingList = new IndexedSet<WebRequest>();
        private IndexedSet<WebRequest> runningList = new IndexedSet<WebRequest>();

        public WebRequestQueue( int maxParallelRequests )
        {
            this.maxParallelRequests = maxParallelRequests;
        }

        public void Enqueue( WebRequest request )
        {
            if ( request.IsDone )
            {
                return;
            }

            // A request gets a running slot right away while fewer than the maximum run; with a
            // maximum of 8 and 8 running, the ninth waits.
            if ( runningList.Count < maxParallelRequests )
            {
                runningList.Add( request );
            }
            else
            {
                waitingList.Add( request );
            }
        }

        private void RunNext()
        {
            while ( ( waitingList.Count > 0 )
                    && ( runningList.Count < maxParallelRequests ) )
            {
                // Pop(0) takes the oldest waiting request; one that ended while waiting is dropped
                // without using a slot.
                var webRequest = waitingList.Pop( 0 );
                if ( !webRequest.IsDone )
                {
                    runningList.Add( webRequest );
                }
            }
        }

        public void CleanUp()
        {
            // Both loops walk backwards so RemoveAt does not shift entries still to be checked.
            for ( var i = runningList.Count - 1; i >= 0; i-- )
            {
                if ( runningList[i].IsDone )
                {
                    runningList.RemoveAt( i );
                }
            }

            for ( var i = waitingList.Count - 1; i >= 0; i-- )
            {
                if ( waitingList[i].IsDone )
                {
                    waitingList.RemoveAt( i );
                }
            }

            // Promotion happens only here, so a freed slot is filled at the next periodic sweep.
            RunNext();
        }

        public bool InWaitingList( WebRequest webRequest )
        {
            return waitingList.Contains( webRequest );
        }
    }
}
