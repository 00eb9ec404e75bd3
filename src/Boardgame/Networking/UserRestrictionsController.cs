/*
 * Tracks which communication restrictions apply to the user by polling platform providers. On PS5
 * it adds the PlayStation provider and starts a coroutine. That coroutine waits up to 20 seconds
 * for the providers to become ready, then every 3 seconds merges their restriction sets, stores
 * the result as Current, and raises UserRestrictionsChanged when it differs from the last one. It
 * keeps polling until the quit listener clears its flag. NotifyProvider asks providers to show
 * their restriction notice, at most once every 3 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Boardgame.Networking.UserRestrictions;
using Prototyping;
using UnityEngine;

namespace Boardgame.Networking
{
    public class UserRestrictionsController
    {
        private const float RestrictionsCheckPause = 3.0f;
        private const float NotifyPause = 3.0f;
        
        private readonly List<IUserRestrictionsProvider> providers = new List<IUserRestrictionsProvider>();

        private bool applicationIsRunning;
        private float lastNotifyTime;
        /// <summary>
        /// Replaced, not changed in place, by each poll; Current and IsRestricted read whichever
        /// set was stored last.
        /// </summary>
        private HashSet<UserRestrictionType> userCurrentRestrictions = new HashSet<UserRestrictionType>();

        public UserRestrictionsController()
        {
            Initialize();
        }

        public event Action<HashSet<UserRestrictionType>> UserRestrictionsChanged; 

        public HashSet<UserRestrictionType> Current => userCurrentRestrictions;
        
        private void Initialize()
        {
            
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                providers.Add( new UserRestrictionsPlayStation5Provider());
            }

            // With no providers nothing polls, so Current stays empty and the event is never
            // raised.
            if (providers.Count > 0)
            {
                RG.StartCoroutine(RestrictionsCheckCoroutine());
                RG.OnApplicationQuitListener += OnApplicationQuit;
            }
        }

        public bool IsRestricted(UserRestrictionType restrictionType)
        {
            return userCurrentRestrictions.Contains(restrictionType);
        }

        public void NotifyProvider(UserRestrictionType restrictionWhichUserIsTryingToBreak)
        {
            // Calls less than 3 seconds after the last accepted one return early. Example: one
            // accepted at 10.0 s, so a call at 12.5 s is ignored and one at 13.0 s goes through.
            // Since lastNotifyTime starts at 0, calls in the first 3 seconds after startup are
            // ignored too.
            if (Time.realtimeSinceStartup - lastNotifyTime < RestrictionsCheckPause)
            {
                return;
            }

            lastNotifyTime = Time.realtimeSinceStartup;

            foreach (var provider in providers)
            {
                provider.Notify(restrictionWhichUserIsTryingToBreak);
            }
        }
        
        private void UpdateRestrictionsState(Action<HashSet<UserRestrictionType>> onComplete)
        {
            // Union of every provider's set; onComplete fires only after each provider has called
            // back once.
            var newRestrictions = new HashSet<UserRestrictionType>();
            int providersCounter = 0;
            
            foreach (var provider in providers)
            {
                provider.GetRestrictions(receivedRestriction =>
                {
                    foreach (var restriction in receivedRestriction)
                    {
                        newRestrictions.Add(restriction);
                    }

                    providersCounter++;

                    if (providersCounter == providers.Count)
                    {
                        onComplete?.Invoke(newRestrictions);
                    }
                });
            }
        }
        
        private IEnumerator RestrictionsCheckCoroutine()
        {
            Log("Run RestrictionsCheckCoroutine");

            var timeout = 20f;
            var stopwatch = Stopwatch.StartNew();
            // The stopwatch starts once, so the 20-second limit covers all providers together, not
            // each one.
            foreach (var provider in providers)
            {
                while (!provider.IsReady() && stopwatch.Elapsed.TotalSeconds < timeout)
                {
                    yield return null;
                }
            }
            stopwatch.Stop();

            // If the wait used the full 20 seconds, polling never starts and Current stays empty.
            if (stopwatch.Elapsed.TotalSeconds >= timeout)
            {
                LogError("Unable to initialize the restrictions providers!!!");
            }
            else
            {
                yield return null;
                
                applicationIsRunning = true;
                while (applicationIsRunning)
                {
                    var isFetchingRestrictions = true;
                    var receivedNewRestrictions = new HashSet<UserRestrictionType>();
                    UpdateRestrictionsState(newRestrictions =>
                    {
                        isFetchingRestrictions = false;
                        receivedNewRestrictions = newRestrictions;
                    });
                    
                    // The callback clears this flag; the check repeats every half second of real
                    // time, so a result can be seen up to 0.5 s late.
                    while (isFetchingRestrictions)
                    {
                        yield return new WaitForSecondsRealtime(0.5f);
                    }
                    
                    // Changed unless the counts match and every new type is already present. For
                    // example, {VoiceChat} to {Text} has equal counts, but Text is missing, so it
                    // counts as a change.
                    var userRestrictionsChanged = true;
                    if (receivedNewRestrictions.Count == userCurrentRestrictions.Count)
                    {
                        userRestrictionsChanged = false;
                        foreach (var restriction in receivedNewRestrictions)
                        {
                            if (userCurrentRestrictions.Contains(restriction) == false)
                            {
                                userRestrictionsChanged = true;
                                break;
                            }
                        }
                    }
                    // Stored even when unchanged, so Current holds the latest poll's set.
                    userCurrentRestrictions = receivedNewRestrictions;
                    
                    if (userRestrictionsChanged)
                    {
                        Log($"User restrictions updated: {userCurrentRestrictions.Count}");
                        UserRestrictionsChanged?.Invoke(userCurrentRestrictions);
                        
                        // A change to a non-empty set also asks for the provider notice, limited
                        // by the NotifyProvider throttle; a change to an empty set shows nothing.
                        if (userCurrentRestrictions.Count > 0)
                        {
                            NotifyProvider(UserRestrictionType.VoiceChat);
                        }
                    }
                    
                    // WaitForSecondsRealtime keeps polls 3 seconds apart even when Time.timeScale
                    // changes.
                    yield return new WaitForSecondsRealtime(RestrictionsCheckPause);
                }
            }
        }
        
        private void OnApplicationQuit()
        {
            applicationIsRunning = false;
        }
        
        private void Log(string msg)
        {
        }
        
        private void LogError(string msg)
        {
            RG.LogError(GetType().Name, msg);
        }        
    }
}
