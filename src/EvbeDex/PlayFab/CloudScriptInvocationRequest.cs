/*
 * Mutable record of one cloud script call as the invocation handler tracks it. It holds the
 * function name and parameter, the retry limit and delay, the current state, the error count and
 * the last response. By default a request gets 5 attempts, 30 time units apart.
 */
namespace EvbeDex.PlayFab
{
    public class CloudScriptInvocationRequest
    {
        public string functionName;
        public int retryCount;
        public float retryTimeout;
        public State state;
        public string responseData;
        public int errorCount;
        public float nextRetryTimestamp;
        public object functionParameter;

        public CloudScriptInvocationRequest(string functionName, object functionParameter = null, int retryCount = 5, float retryTimeout = 30)
        {
            this.functionName = functionName;
            this.functionParameter = functionParameter;
            this.retryCount = retryCount;
            this.retryTimeout = retryTimeout;
        }

        public enum State
        {
            NotSent = 0,
            Sending = 1,
            Sent = 2,
            Error = 3,
            Failed = 4,
        }

        /// <summary>
        /// Only Sent and Failed end a request. Error is not terminal, because the handler puts such
        /// a request back in line for a retry.
        /// </summary>
        public static CloudScriptInvocationRequest.State[] TerminalStates = new[]
            {CloudScriptInvocationRequest.State.Sent, CloudScriptInvocationRequest.State.Failed};
    }
}
