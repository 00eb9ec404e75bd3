using System.Linq;
using Boardgame;
using Prototyping;
using TMPro;
using UnityEngine;
using Fidelity.UnityMisc;
using Prototyping.Internals;
using UnityEngine.Serialization;
using UserAdjustableSettings = Boardgame.UserAdjustableSettings;
using NonVR = Boardgame.NonVR;

/// <summary>
/// Persistent single-player avatar that sets up input, hand tracking and camera control when no
/// networked avatar exists.
/// </summary>
public class StandaloneAvatar : MonoBehaviour
{
    [SerializeField]
    private LaserPointerConfig laserPointerConfig;
    
    private CameraMoveAndScaleControl cameraMoveAndScaleControl;
    
    private static bool StandaloneAvatarExists;

    void Awake()
    {
        // Only the first instance survives; copies brought in by later scene loads destroy
        // themselves.
        if (StandaloneAvatarExists)
        {
            Destroy(gameObject);
            return;
        }

        // Start the shared services only if nothing else has done it yet, so input exists before
        // hand tracking is set.
        if (RG.Input == null)
        {
            RG.InitializeAll();
        }

        StandaloneAvatarExists = true;
        DontDestroyOnLoad(gameObject);

        SetHandTracking(true);
        
        cameraMoveAndScaleControl = Find.ComponentOnGameObject<CameraMoveAndScaleControl>(this);
        GameContext gameContext = new GameContext
        {
            arController = gameObject.AddComponent<NonVRARController>(),
        };
        // The camera control needs its game context before InternalSetup and Init run.
        cameraMoveAndScaleControl.SetGameContext(gameContext);
        cameraMoveAndScaleControl.InternalSetup();
        cameraMoveAndScaleControl.Init();
        RG.Log("Test");
    }
    
    private void Update()
    {
        cameraMoveAndScaleControl.Tick();
    }

    /// <summary>
    /// Sets the hand tracking module. In VR mode a VR module is used with the hand instances from the avatars children
    /// </summary>
    /// <param name="vrMode">If set to true the hand instances from the avatars children are used. If false a non VR or desktop hand input is used.</param>
    private void SetHandTracking(bool vrMode)
    {
        if (vrMode)
        {
            VRHandInstance leftHand = Find.ComponentOnChild<VRHandInstance>(this, "Hands/HandLeft");
            VRHandInstance rightHand = Find.ComponentOnChild<VRHandInstance>(this, "Hands/HandRight");
            RG.SetHandTrackingModule(new VRHandTrackingModule(leftHand, rightHand,
                new UserAdjustableSettings.DummyUserSettingsController(), laserPointerConfig.laserPointerConfigData));
        }
        else
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                RG.SetHandTrackingModule(new NonVR.NonVRHandInput());
            }
            else
            {
                RG.SetHandTrackingModule(new DesktopHand(laserPointerConfig.laserPointerConfigData));
            }
        }

        // Hand offsets are recalculated once a known input controller has been detected.
        if (MotherbrainGlobalVars.connectedInputController != InputControllerType.None)
        {
            InputControllersDetection.Instance.UpdateHandsOffset();
        }
    }
}
