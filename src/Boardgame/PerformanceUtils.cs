/*
 * A coroutine waits until the frame rate averages close to the expected display rate, or until a
 * timeout passes, whichever comes first. The target is the platform's frame rate minus
 * allowedFpsDrop, and the average is taken over a sliding window of the last screenFramerate
 * frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame
{
    public static class PerformanceUtils
    {
        public static IEnumerator WaitForStableFPS(int allowedFpsDrop = 2, float timeout = 5f)
        {
            int screenFramerate;
            if (MotherbrainGlobalVars.IsRunningOnQuestOrRift || MotherbrainGlobalVars.IsRunningOnSteamVR)
            {
                screenFramerate = 72;
            } else if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                screenFramerate = UnityEngine.Device.Screen.currentResolution.refreshRate;
            }
            else
            {
                screenFramerate = 30;
            }

            int expectedFPS = screenFramerate - allowedFpsDrop;

            float avrgFPS = 0;

            List<float> frameRates = new List<float>();
            float framesSum = 0;
            float startTime = Time.realtimeSinceStartup;
            float duration = 0;

            while (avrgFPS < expectedFPS && duration < timeout)
            {
                yield return null;
                
                // Each frame's rate is capped at the display rate, so a single fast frame cannot
                // lift the average over the target.
                float newFrameRate = Mathf.Clamp(1 / Time.deltaTime, 0, screenFramerate);
                frameRates.Add(newFrameRate);
                framesSum += newFrameRate;
                
                // Keeps the window at screenFramerate samples by dropping the oldest one and
                // subtracting it from the running sum.
                if (frameRates.Count > screenFramerate)
                {
                    framesSum -= frameRates[0];
                    frameRates.RemoveAt(0);
                }

                // The average is only computed once the window is full, so the loop runs at least
                // screenFramerate frames unless the timeout ends it first.
                if (frameRates.Count == screenFramerate)
                {
                    avrgFPS = framesSum / frameRates.Count;
                }

                // Measured in real time, so time scaling does not stretch the timeout.
                duration = Time.realtimeSinceStartup - startTime;
            }
        }
    }
}
