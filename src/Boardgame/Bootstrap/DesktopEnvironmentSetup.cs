/*
 * Prepares the desktop platform by uncapping the frame rate and polling, once per frame in a
 * coroutine, for up to ten seconds until the Steam manager reports both initialized and running.
 * Progress is exposed through Result, which starts incomplete and unsuccessful. Result.completed
 * only becomes true at the end of the coroutine, so success is meaningful only after that.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

namespace Boardgame.Bootstrap
{
  public class DesktopEnvironmentSetup : PlatformEnvironmentSetup
  {
    private const string steamworksFailureLocalizedId = "Ui/errors/steamworksFailure";
    
    public override void Initialize()
    {
      Result = new SetupResult { completed = false, success = false, messageStringID = string.Empty };
      // -1 lets Unity use the platform's default frame rate rather than a fixed target.
      Application.targetFrameRate = -1;
      
      StartCoroutine(InitializeSteamworks());
    }

    private IEnumerator InitializeSteamworks()
    {
      Log("Initialize SteamWorks");
      // In milliseconds, so ten seconds.
      float bootTimeout = 10000;
      Stopwatch bootWatch = new Stopwatch();
      bootWatch.Start();
      while ((!MotherbrainSteamManager.Initialized || !MotherbrainSteamManager.IsRunning()))
      {
        if (bootWatch.Elapsed.TotalMilliseconds >= bootTimeout)
        {
          break;
        }

        yield return null;
      }

      bootWatch.Stop();
      yield return null;

      // Success only requires Initialized; a manager that initialized but never reported running
      // before the timeout still counts as success.
      if (MotherbrainSteamManager.Initialized)
      {
        Log($"SteamVR initialization completed in {bootWatch.Elapsed.TotalMilliseconds}ms");
        Result.success = true;
      }
      else
      {
        Result.messageStringID = steamworksFailureLocalizedId;
        // The message records whether the wait ended by timeout.
        LogError("Steamworks Failure, TIMEOUT: " + (bootWatch.Elapsed.TotalMilliseconds >= bootTimeout ? "True" : "false"));
      }
      
      Result.completed = true;
      yield return null;
    }
    
    private void InitializeEpicGamesSDK()
    {
      UnityEngine.GameObject epicGamesManagerGO =
        new UnityEngine.GameObject("EpicGamesManager");
      UnityEngine.Object.DontDestroyOnLoad(epicGamesManagerGO);

      // Completion arrives through the callback, which sets both success and completed on the
      // current Result.
      MotherbrainEpicGamesManager.Initialize(success =>
      {
        Result.success = success;
        Result.completed = true;
      }, epicGamesManagerGO);
    }
  }
}
