using System;
using Prototyping;

namespace Boardgame.ViveportUtil
{
    /// <summary>
    /// Viveport account and licence access. Requests fail or report not entitled without calling
    /// the platform.
    /// </summary>
    public static class ViveportPlatformUtils
    {
        //Attach to an existing pre-registered SDK identity defined by VIVE CMS
        private const string LOG_TAG = "ViveXRPlatformUtils";
        
        private const string VIVEPORT_ID = "YOUR_VIVEPORT_APP_ID";

        private const string VIVEPORT_KEY = "YOUR_VIVEPORT_PUBLIC_KEY";

        /// <summary>
        /// isRunning, isInitialized and userDataCached are only read here, never set.
        /// </summary>
        private static bool isRunning = false;
        private static bool isInitialized = false;
        public static bool initWasSuccessful = false;
        
        //Cached data
        private static bool userDataCached = false;
        private static string userAcountID = "Non-initialized";
        private static string userAccountName = "Non-initialized";

        private static bool isFetchingUserData = false;
        /// <summary>
        /// Every waiting caller's callback is added here and cleared once the result is delivered.
        /// </summary>
        private static Action<bool, string> onUserDataFetched;

        /// <summary>
        /// Initializes the Viveport platform to enable access methods to ids
        /// </summary>
        /// <param name="callback">Function to callback with success/failure in initilization</param>
        public static void InitPlatform(Action<bool> callback)
        {
            // Always reports success, synchronously.
            initWasSuccessful = true;
            callback.Invoke(initWasSuccessful);
        }

        /// <summary>
        /// Fetches the users' account ID from Viveport
        /// </summary>
        /// <param name="callback">Function to return a string from the users' account id</param>
        public static void GetViveportAccountID(Action<bool, string> callback)
        {
            if (userDataCached == true)
            { 
                callback.Invoke(true, userAcountID);
                return;
            }

            // The callback is added before the fetch check, so a caller arriving mid-fetch still
            // gets the result.
            onUserDataFetched += callback;

            // While a fetch runs, later callers are only added and receive its result.
            if (isFetchingUserData == true)
                return; //Will call the callback with the returned value

            if (isInitialized == false)
            {
                RG.Log(LOG_TAG, "Fetch ID: platform not initialized... do initialize");
                InitPlatform((initWasSuccessful) =>
                             {
                                 isFetchingUserData = true;
                                 if (initWasSuccessful == false)
                                 {
                                     RG.Log(LOG_TAG, "Could not fetch account ID, init platform failed");
                                     CompleteUserDataFetch(false, userAcountID);
                                     return;
                                 }
                                 RG.Log(LOG_TAG, "Platform initialized, fetching ID!");

                                 FetchViveAccountDataInternal(succeeded => CompleteUserDataFetch(succeeded, userAcountID));
                             });
            }
            else
            {
                FetchViveAccountDataInternal(succeeded => CompleteUserDataFetch(succeeded, userAcountID));
            }
        }

        /// <summary>
        /// Fetches an account name from the Viveport accounts API
        /// </summary>
        /// <param name="callback">Function to return a string of the users' account name</param>
        public static void GetViveportAccountName(Action<bool, string> callback)
        {
            if (userDataCached == true)
            { 
                callback.Invoke(true, userAccountName);
                return;
            }

            onUserDataFetched += callback;

            // Unlike the ID path, this does not check isFetchingUserData, so each call starts
            // another fetch.
            if (isInitialized == false)
            {
                RG.Log(LOG_TAG, "Fetch account name: platform not initialized... do initialize");
                InitPlatform((initWasSuccessful) =>
                             {
                                 if (initWasSuccessful == false)
                                 {
                                     RG.Log(LOG_TAG, "Could not fetch account name, init platform failed");
                                     CompleteUserDataFetch(false, userAccountName);
                                     return;
                                 }
                                 RG.Log(LOG_TAG, "Platform initialized, fetching name!");

                                 FetchViveAccountDataInternal(succeeded => CompleteUserDataFetch(succeeded, userAccountName));
                             });
            }
            else
            {
                FetchViveAccountDataInternal(succeeded => CompleteUserDataFetch(succeeded, userAccountName));
            }
        }

        /// <summary>
        /// Marks a fetch as running and reports failure at once, so callers receive the placeholder
        /// "Non-initialized" values.
        /// </summary>
        private static void FetchViveAccountDataInternal(Action<bool> callback)
        {
            isFetchingUserData = true;
            callback.Invoke(false);
        }

        private static void CompleteUserDataFetch(bool succeeded, string value)
        {
            Action<bool, string> callbacks = onUserDataFetched;
            onUserDataFetched = null;
            isFetchingUserData = false;
            callbacks.Invoke(succeeded, value);
        }

        /// <summary>
        /// Fetches a licence/entitlement status for the current application
        /// </summary>
        /// <param name="callback">Function to return the entitlement status. On failure, a string is provided with 'APIFailure' or 'EntitlementFailure' </param>
        public static void IsUserEntitledToApplication(Action<bool,string> callback)
        {
            if (isInitialized == false)
            {
                RG.Log(LOG_TAG, "Entitlement Check: platform not initialized... do initialize");
                InitPlatform((initWasSuccessful) =>
                             {
                                 if (initWasSuccessful == false)
                                 {
                                     RG.Log(LOG_TAG, "Could not init platform, entitlement failed");
                                     callback.Invoke(false, "could not initialize platform");
                                     return;
                                 }
                                 RG.Log(LOG_TAG, "Platform initialized, checking entitlement!");
                                 
                                 IsUserEntitledToApplicationInternal(callback);
                             });
            }
            else
            {
                IsUserEntitledToApplicationInternal(callback);
            }
           
        }

        /// <summary>
        /// Always reports not entitled, with an explanatory message.
        /// </summary>
        private static void IsUserEntitledToApplicationInternal(Action<bool, string> callback)
        {
            RG.Log(LOG_TAG, "Entitlement check started");
            // An exception thrown by the caller's callback is caught and logged here, not passed
            // up.
            try{
                callback.Invoke(false, "Could not retrieve user entitlement");
            } catch (Exception e) {
                
                RG.LogError(LOG_TAG, "Entitlement check: Crashed! - " + e);
            }
        }
    }
}
