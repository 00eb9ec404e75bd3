/*
 * FIFO queue of requests waiting to be sent, which the invocation handler drains.
 */
using System.Collections.Generic;

namespace EvbeDex.PlayFab
{
    public class PlayFabCloudScriptInvocationData
    {
        public Queue<CloudScriptInvocationRequest> requests = new Queue<CloudScriptInvocationRequest>();
    }
}
