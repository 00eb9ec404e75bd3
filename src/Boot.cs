/*
 * Runs the VR boot sequence as a coroutine. It waits for the shared steps in BootCommon.Start,
 * optionally spawns a loading screen, marks the boot as completed the first time, and then loads
 * either the intro or the lobby scene. BootCommon reports through a callback whether a clean boot
 * applies, and ShowFailedSetupNotification is handed to it as the handler it calls when platform
 * setup fails.
 */
using System.Collections;
using UnityEngine;
using Boardgame.Ui;

public class Boot : MonoBehaviour
{
    const bool performCleanBoot = true;

    public GameObject loadingScreenPrefab = default!;
    public bool testEnableReleaseMode = false;
    public bool showLoadingScreen;
    public bool isRunningPVP = false;

    [SerializeField] private Boardgame.PlatformEnvironmentSetup platformEnvironmentSetup;
    [SerializeField] private NotificationPromptController notificationPromptPrefab;

    IEnumerator Start()
    {
        var cleanBoot = false;
        // The lambda captures the local cleanBoot so BootCommon can set it. It stays false unless
        // the callback is invoked, and its value decides which scene is loaded at the end.
        yield return StartCoroutine(BootCommon.Start(testEnableReleaseMode, isRunningPVP, platformEnvironmentSetup, ShowFailedSetupNotification, performCleanBoot, val => cleanBoot = val));

        if (showLoadingScreen)
        {
            Instantiate(loadingScreenPrefab, transform).transform.position = Vector3.zero;
        }

        // The guard means the completed flag is set and the platform is logged only by the first
        // boot that reaches this point.
        if (!MotherbrainGlobalVars.BootSequenceCompleted)
        {
            MotherbrainGlobalVars.BootSequenceCompleted = true;
            Debug.Log($"~~~RUNNING PLATFORM {MotherbrainGlobalVars.SelectedPlatform}~~~");
        }

        yield return cleanBoot ? Boardgame.MotherbrainSceneUtil.LoadIntro() : Boardgame.MotherbrainSceneUtil.LoadLobby();
    }

    void ShowFailedSetupNotification(string msg)
    {
        Prototyping.RG.TryFetchSceneCamera();

        if (Prototyping.RG.ActiveCamera != null)
        {
            // The prompt is only created when a scene camera is found; otherwise the message is
            // dropped.
            Instantiate(notificationPromptPrefab).Show(msg);
        }
    }
}
