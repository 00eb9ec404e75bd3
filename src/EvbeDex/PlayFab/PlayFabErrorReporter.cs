/*
 * Logs PlayFab errors as either errors or warnings, and sends each one as a "playfab_error"
 * telemetry event. It also counts errors whose message suggests the connection was lost. The
 * static counter is shared by the whole process, and any successful PlayFab interaction sets it
 * back to zero.
 */
using System;
using Fidelity.Telemetry;
using PlayFab;
using UnityEngine;

namespace EvbeDex.PlayFab
{
    public class PlayFabErrorReporter
    {
        /// <summary>
        /// Counts connectivity-type errors since the last success. It is public and static, so
        /// other code can read it.
        /// </summary>
        public static int errorsIndicatingLossOfConnectivity = 0;

        public static void ReportSuccessfulPlayFabInteraction()
        {
            errorsIndicatingLossOfConnectivity = 0;
        }

        public static void ReportPlayFabError(PlayFabError error, string customMessage, bool logAsError) {
            var message = $"[PlayFab] Error when calling playfab {error}. {customMessage}";
            if (logAsError)
            {
                Debug.LogError(message);
            }
            else
            {
                Debug.LogWarning(message);
            }
            TrackError(error);

            CheckForMagicErrorMessageThatIndicatesLossOfConnectivity(error);
        }

        private static void CheckForMagicErrorMessageThatIndicatesLossOfConnectivity(PlayFabError error)
        {
            // The match is exact and case-sensitive. Any other message, including a variant of
            // these two, leaves the counter unchanged.
            if ("Cannot connect to destination host".Equals(error.ErrorMessage) ||
                "Failed to receive data".Equals(error.ErrorMessage))
            {
                errorsIndicatingLossOfConnectivity++;
            }
        }

        private static void TrackError(PlayFabError error)
        {
            var trackingEvent = Fidelity.Telemetry.Tracking.Track("playfab_error")
                .AddParameter("operation", error.ApiEndpoint)
                .AddParameter("message", error.ErrorMessage)
                .AddParameter("response_code", error.HttpCode)
                .AddParameter("playfab_error_code", error.Error.ToString());
            // The details parameter is added only when PlayFab supplies error details.
            if (error.ErrorDetails != null)
            {
                trackingEvent.AddParameter("details", error.ErrorDetails.ToString());
            }

            trackingEvent.Submit();
        }
    }
}
