/*
 * Wraps Oculus platform queries in one pattern: if the platform is not initialized, InitPlatform
 * runs first and the internal query runs in its callback. On an init failure, the caller gets
 * false with 0 or a message. InitPlatform reports success synchronously, and isInitialized is
 * never set to true here, so every call takes the init path. Each internal query reports failure,
 * so every public method ends with its callback receiving false. Callers such as
 * OculusAccountIDProvider rely on that false to choose their fallbacks.
 */
using System;
using Boardgame.Networking;
using Logger = Prototyping.RG;

namespace Boardgame.OculusUtil
{
    public static class OculusPlatformUtils
    {
        private const string LOG_TAG = "OculusPlatformUtils";

        static bool isRunning = false;
        static bool isInitialized = false;

        static bool initWasSuccessful = false;

        /// <summary>
        /// The callback is invoked synchronously and must not be null. This does not set
        /// isInitialized.
        /// </summary>
        public static void InitPlatform(Action<bool> callback)
        {
            initWasSuccessful = true;
            callback.Invoke(initWasSuccessful);
        }
        
        public static void GetOculusAccountID(Action<bool, ulong> callback)
        {
            if (!isInitialized)
            {
                Logger.Log(LOG_TAG, "Fetch ID: platform not initialized... do initialize");
                // The lambda parameter hides the static field of the same name, so the check reads
                // the value passed to the callback.
                InitPlatform(initWasSuccessful =>
                {
                    if (!initWasSuccessful)
                    {
                        Logger.Log(LOG_TAG, "Could not fetch account ID, init platform failed");
                        // The ID 0 accompanies failure; callers must check the bool rather than
                        // the ID.
                        callback.Invoke(false, (ulong) 0);
                        return;
                    }

                    Logger.Log(LOG_TAG, "Platform initialized, fetching name!");
                    GetOculusAccountIDInternal(callback);
                });
            }
            else
            {
                GetOculusAccountIDInternal(callback);
            }
        }

        private static void GetOculusAccountIDInternal(Action<bool, ulong> callback)
        {
            // This always reports failure with ID 0, so OculusAccountIDProvider uses its editor
            // fallback.
            callback.Invoke(false, 0);
        }

        public static void GetOculusAccountName(Action<bool, string> callback)
        {
            if (!isInitialized)
            {
                Logger.Log(LOG_TAG, "Fetch name: platform not initialized... do initialize");
                InitPlatform(initWasSuccessful =>
                {
                    if (!initWasSuccessful)
                    {
                        Logger.Log(LOG_TAG, "Could not fetch name, init platform failed");
                        callback.Invoke(false, "could not initialize platform");
                        return;
                    }

                    Logger.Log(LOG_TAG, "Platform initialized, fetching name!");
                    GetOculusAccountNameInternal(callback);
                });
            }
            else
            {
                GetOculusAccountNameInternal(callback);
            }
        }

        private static void GetOculusAccountNameInternal(Action<bool, string> callback)
        {
            // This always reports failure with a message, which OculusAccountNameProvider logs
            // before it falls back.
            callback.Invoke(false, "Could not retrieve user object");
        }

        public static void IsUserEntitledToApplication(Action<bool, string> callback)
        {
            if (!isInitialized)
            {
                Logger.Log(LOG_TAG, "Entitlement Check: platform not initialized... do initialize");
                InitPlatform(initWasSuccessful =>
                {
                    if (!initWasSuccessful)
                    {
                        Logger.Log(LOG_TAG, "Could not init platform, init platform failed");
                        callback.Invoke(false, "could not initialize platform");
                        return;
                    }

                    Logger.Log(LOG_TAG, "Platform initialized, checking entitlement!");
                    IsUserEntitledToApplicationInternal(callback);
                });
            }
            else
            {
                IsUserEntitledToApplicationInternal(callback);
            }
        }

        private static void IsUserEntitledToApplicationInternal(Action<bool, string> callback)
        {
            Logger.Log(LOG_TAG, "Entitlement check started");
            // An exception thrown by the caller's callback is logged here and not rethrown.
            try
            {
                callback.Invoke(false, "Could not retrieve user entitlement");
            }
            catch (Exception ex)
            {
                Logger.LogError(LOG_TAG, $"Entitlement check: Crashed! - {ex}");
            }
        }
    }
}
