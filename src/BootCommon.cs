/*
 * Performs the boot steps shared by boot components. It copies the release-mode and PVP switches
 * into global flags, records crash-reporter metadata, instantiates a platform environment setup
 * and waits for it, and detects the platform when none was specified. If platform setup fails, it
 * passes a message ID to a callback, waits 20 real-time seconds and quits. The clean-boot callback
 * fires only when the platform had to be detected and brain tests are not running.
 */
using System;
using System.Collections;
using Boardgame;
using UnityEngine;

public static class BootCommon
{
    public static IEnumerator Start(bool testEnableReleaseMode, bool isRunningPVP, PlatformEnvironmentSetup platformEnvironmentSetup, Action<string> onPlatformSetupFailed, bool performCleanBoot, Action<bool> onCleanBootSetting)
    {
        // This only ever clears the debug-tools flag; a false argument leaves the flag's existing
        // value alone.
        if (testEnableReleaseMode)
        {
            MotherbrainGlobalVars.IsDebugToolsAllowed = false;
        }

        if (isRunningPVP)
        {
            MotherbrainGlobalVars.IsRunningPVP = true;
        }

        DemeoCrashReporter.SetMetaData("Variant", isRunningPVP ? "PVP" : "PVE");

        DemeoCrashReporter.SetMetaData("IsAREnabled", "false");

        Prototyping.RG.Initialize_Ticker_CoroutineRunner();

        if (platformEnvironmentSetup != null)
        {
            var platformSetup = GameObject.Instantiate(platformEnvironmentSetup);
            platformSetup.Initialize();

            // Polls once per frame until the setup reports completion. There is no timeout, so
            // boot waits here for as long as setup takes.
            while (!platformSetup.Result.completed)
            {
                yield return null;
            }
            if (platformSetup.Result.failed)
            {
                onPlatformSetupFailed(platformSetup.Result.messageStringID);
                // The realtime wait keeps the message up for 20 seconds regardless of time scale
                // before quitting. The yield break stops the remaining boot steps from running.
                yield return new WaitForSecondsRealtime(20f);
                Application.Quit();
                yield break;
            }
        }

        if (!MotherbrainGlobalVars.HasSpecifiedPlatform)
        {
            // The platform metadata recorded below reads SelectedPlatform, so detection has to
            // happen first.
            MotherbrainGlobalVars.SelectedPlatform = MotherbrainSceneUtil.TryFigureOutPlatform();
            if (!MotherbrainGlobalVars.isRunningBrainTests)
            {
                onCleanBootSetting(true);
            }
        }

        Prototyping.RG.Initialize_Modding_Input_DummyHandtracking_VRMode_SceneLoaderCallbacks();

        DemeoCrashReporter.SetMetaData("DemeoPlatform", MotherbrainGlobalVars.SelectedPlatform.ToString());

        DemeoCrashReporter.SetMetaData("IsVR", MotherbrainGlobalVars.IsRunningOnNonVRPlatform ? "false" : "true");

        yield return null;
    }
}
