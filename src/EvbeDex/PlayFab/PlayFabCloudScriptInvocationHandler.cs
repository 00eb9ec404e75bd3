/*
 * Sends queued cloud script requests one at a time while the player is logged in. Each Tick first
 * retries a failed request whose delay has passed, and only then takes the next request from the
 * shared queue. Both happen only if no request is still Sending. The facade's callbacks set each
 * request's state and response. Errors either schedule a retry in pendingRetries or mark the
 * request Failed once its error count reaches retryCount. The facade wraps PlayFab's
 * ExecuteCloudScript. It treats a missing function result as an error and resets the connectivity
 * error counter on success.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Assertions;

namespace EvbeDex.PlayFab
{
    public class PlayFabCloudScriptInvocationHandler
    {
        private readonly PlayFabCloudScriptInvocationData playFabCloudScriptInvocationData;
        private readonly PlayFabLoginData playFabLoginData;
        private readonly IPlayFabCloudScriptFacade playFabCloudScriptFacade;
        private readonly ITimeProvider timeProvider;

        /// <summary>
        /// This is the most recent request sent. A new send is allowed once its state leaves
        /// Sending.
        /// </summary>
        private CloudScriptInvocationRequest currentRequest;
        private List<CloudScriptInvocationRequest> pendingRetries = new List<CloudScriptInvocationRequest>();

        public PlayFabCloudScriptInvocationHandler(PlayFabCloudScriptInvocationData playFabCloudScriptInvocationData, PlayFabLoginData playFabLoginData, IPlayFabCloudScriptFacade playFabCloudScriptFacade, ITimeProvider timeProvider)
        {
            this.playFabCloudScriptInvocationData = playFabCloudScriptInvocationData;
            this.playFabLoginData = playFabLoginData;
            this.playFabCloudScriptFacade = playFabCloudScriptFacade;
            this.timeProvider = timeProvider;
        }

        public void Tick()
        {
            // Nothing is sent or retried while logged out. Queued requests and due retries wait
            // for a later tick.
            if (playFabLoginData.state == LoginData.LoginState.LoggedIn)
            {
                CloudScriptInvocationRequest requestToRemove = null;
                // The loop stops once a retry is sent, because SendRequest sets currentRequest to
                // Sending. So at most one retry goes out per tick, and only that one is removed
                // afterwards.
                for (int i = 0; i < pendingRetries.Count && NoRequestInFlight(); i++)
                {
                    // The strict less-than check means a retry waits until its timestamp has
                    // passed.
                    if (pendingRetries[i].nextRetryTimestamp < timeProvider.GetTime())
                    {
                        Debug.Log("[PlayFabCloudScriptInvocationHandler] retrying " + pendingRetries[i].functionName);
                        SendRequest(pendingRetries[i]);
                        requestToRemove = pendingRetries[i];
                    }
                }
                if (requestToRemove != null)
                {
                    pendingRetries.Remove(requestToRemove);
                }

                // A retry sent in this tick blocks the queue, so retries take priority over new
                // requests.
                if (playFabCloudScriptInvocationData.requests.Count > 0 && NoRequestInFlight())
                {
                    var request = playFabCloudScriptInvocationData.requests.Dequeue();
                    Debug.Log("[PlayFabCloudScriptInvocationHandler] invoking " + request.functionName);
                    SendRequest(request);
                }
            }
        }

        private bool NoRequestInFlight()
        {
            return currentRequest == null || (currentRequest.state != CloudScriptInvocationRequest.State.Sending);
        }

        private void SendRequest(CloudScriptInvocationRequest request)
        {
            playFabCloudScriptFacade.InvokeCouldScript(request, OnSuccess, OnError);
            request.state = CloudScriptInvocationRequest.State.Sending;
            currentRequest = request;
        }

        private void OnSuccess(CloudScriptInvocationRequest cloudScriptInvocationRequest, string responseData)
        {
            Debug.Log("[PlayFabCloudScriptInvocationHandler] successfully invoked " + cloudScriptInvocationRequest.functionName);
            cloudScriptInvocationRequest.state = CloudScriptInvocationRequest.State.Sent;
            cloudScriptInvocationRequest.responseData = responseData;
        }

        private void OnError(CloudScriptInvocationRequest cloudScriptInvocationRequest, string responseData)
        {
            // Example with retryCount 5: errors 1 to 4 set the state to Error and schedule a retry
            // after retryTimeout. The fifth error sets the state to Failed.
            cloudScriptInvocationRequest.errorCount++;
            if (cloudScriptInvocationRequest.errorCount < cloudScriptInvocationRequest.retryCount)
            {
                cloudScriptInvocationRequest.state = CloudScriptInvocationRequest.State.Error;
                cloudScriptInvocationRequest.nextRetryTimestamp = timeProvider.GetTime() + cloudScriptInvocationRequest.retryTimeout;
                pendingRetries.Add(cloudScriptInvocationRequest);
            }
            else
            {
                cloudScriptInvocationRequest.state = CloudScriptInvocationRequest.State.Failed;
                
            }
            
            // For a transport error this is null. For a missing function result it is that result
            // cast to a string.
            cloudScriptInvocationRequest.responseData = responseData;
        }

        public interface IPlayFabCloudScriptFacade
        {
            void InvokeCouldScript(CloudScriptInvocationRequest request, Action<CloudScriptInvocationRequest, string> OnSuccess, Action<CloudScriptInvocationRequest, string> OnError);
        }
        
        public class PlayFabCloudScriptFacade : IPlayFabCloudScriptFacade
        {
            private readonly ILogger logger;

            public PlayFabCloudScriptFacade(ILogger logger)
            {
                this.logger = logger;
            }

            public void InvokeCouldScript(CloudScriptInvocationRequest request, Action<CloudScriptInvocationRequest, string> OnSuccess, Action<CloudScriptInvocationRequest, string> OnError)
            {
                PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
                {
                    FunctionName = request.functionName,
                    FunctionParameter = request.functionParameter
                }, result =>
                {
                    // A call that reaches the server but returns no usable function result goes
                    // down the error path, so it counts toward the retry limit.
                    if (PlayFabUtil.ResponseIsMissing(result))
                    {
                        Debug.LogError(
                            $"[PlayFabCloudScriptInvocationHandler] No valid response from {request.functionName}: {result.FunctionResult}");
                        var errorResponse = result.FunctionResult as string;
                        OnError(request, errorResponse);
                        return;
                    }

                    var response = PlayFabUtil.ExtractJsonResponse(result);

                    OnSuccess(request, response);

                    // Only a successful call resets the connectivity error counter.
                    PlayFabErrorReporter.ReportSuccessfulPlayFabInteraction();
                }, error =>
                {
                    Debug.LogError(
                        "[PlayFabCloudScriptInvocationHandler] Error when invoking " + request.functionName + ": " +
                        error.ErrorMessage);
                    OnError(request, null);
                }, null, null);
            }
        }
    }
}
