/*
 * Chooses between the non-VR and VR boot paths at startup. A -nonvr command-line argument loads
 * the configured non-VR boot scene as a single scene. Otherwise XR is restarted through XR
 * Management, and the Boot component is enabled only after StartXR finishes.
 */
using System;
using System.Collections;
using Boardgame;
using UnityEngine;
using UnityEngine.XR.Management;

public class BootSelector : MonoBehaviour
{
    [SerializeField] Boot vrBootComponent = default!;
    [SerializeField] String nonVrBootScene = default!;

    IEnumerator Start()
    {
        if(HasCommandLineArgument("-nonvr"))
        {
            MotherbrainSceneUtil.LoadScene(nonVrBootScene, UnityEngine.SceneManagement.LoadSceneMode.Single);
        } else
        {
            yield return StartXR();
            vrBootComponent.enabled = true;
        }
    }

    IEnumerator StartXR()
    {
        var xrManagerSettings = XRGeneralSettings.Instance.Manager;
        // A loader that is already initialized is stopped and deinitialized first, so that
        // InitializeLoader initializes it afresh.
        if (xrManagerSettings.isInitializationComplete)
        {
            xrManagerSettings.StopSubsystems();
            xrManagerSettings.DeinitializeLoader();
        }
        yield return xrManagerSettings.InitializeLoader();

        // A null activeLoader after initialization means no loader succeeded. The caller still
        // enables the Boot component either way.
        if (xrManagerSettings.activeLoader == null)
        {
            Debug.LogError("Initializing XR Failed. Check Editor or Player log for details.");
        }
        else
        {
            Debug.Log("Starting XR...");
            xrManagerSettings.StartSubsystems();
        }
    }

    static bool HasCommandLineArgument(string argument)
    {
        // Matching is exact and case-sensitive against each element, and the first element is the
        // executable path.
        String[] args = Environment.GetCommandLineArgs();

        foreach(String arg in args)
        {
            if (arg == argument) return true;
        }

        return false;
    }
}
