/*
 * Bundles the desktop camera, input, character, effects and dice settings in one asset. It also
 * carries runtime state, such as the current user action, the active card controller, the local
 * avatar head and screen metrics, which systems read from here instead of from static references.
 * UpdateScreenDensityMuliplier must run before ScreenSize, ScreenCenter or ScreenDensityMuliplier
 * hold real values.
 */
using System;
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.CharacterControl;
using Boardgame.NonVR.DiceHandling;
using Boardgame.NonVR.Cards;
using Boardgame.NonVR.Ui.Settings;
using UnityEngine;
using Prototyping;

namespace Boardgame.NonVR
{
    [CreateAssetMenu(fileName = "NonVrSettings", menuName = "ScriptableObjects/Non VR/Non VR settings", order = 0)]
    public class NonVrSettings : ScriptableObject
    {
        public CameraControlSettings cameraControlSettings;
        public DesktopInputSettings desktopInputSettings;
        public CharacterControlSettings characterControlSettings;
        public NonVREffectsSettings effects;
        public NonVRDiceSettings diceSettings;

        [SerializeField]
        private NonVrUserDefaultSettings defaultUserGraphicsSettings;

        public UserActionType CurrentUserAction { get; private set; }
        private NonVrUserDefaultSettings runtimeDefaultGraphicsSettings;

        public NonVrUserDefaultSettings RuntimeDefaultGraphicsSettings
        {
            get
            {
                // Copies the serialized default asset on first access, so runtime edits go to the
                // copy and leave the asset unchanged.
                if (runtimeDefaultGraphicsSettings == null)
                {
                    runtimeDefaultGraphicsSettings = Instantiate(defaultUserGraphicsSettings);
                }

                return runtimeDefaultGraphicsSettings;
            }
        }

        public event Action<UserActionType> UserActionTypeChanged;

        /// <summary>
        /// Needs CurrentCardsController to be set first.
        /// </summary>
        public CardControlType CardsControlType => CurrentCardsController.controlType;
        public BaseNonVrCardController CurrentCardsController { get; set; }
        public bool PauseCardInteractionFromOnboarding { get; set; }

        //Avatar mask presentation mode
        [Header("Avatar mask presentation mode")]
        public bool avatarMaskDocked=false;
        [Header("Hiding other masks area size calculated based % part of screen height")]
        public float hideAvatarMaskCenterArea = 0.25f;
        [Header("Minimum avatar showing distance, it is multiplied by 30x which is default avatar scale")]
        public float hideAvatarMinDistance=360f;

        //We are using that so there wont be dependancy on static reference from other objects
        public Vector2 ScreenSize { get; set; }
        public Vector2 ScreenCenter { get; set; }
        public const int referenceScreenWidth = 1920;
        public const int referenceScreenHeight = 1080;
        public float ScreenDensityMuliplier { get; private set; }

        public void SetCurrentUserAction(UserActionType newActionType)
        {
            // UserActionTypeChanged fires only when the action actually changes.
            if (CurrentUserAction != newActionType)
            {
                Log(string.Format("Setting user current action to: {0}", newActionType));

                CurrentUserAction = newActionType;
                UserActionTypeChanged?.Invoke(newActionType);
            }
        }

        public Transform LocalAvatarHead { get; private set; }

        public void AssignLocalAvatarHead(Transform head)
        {
            LocalAvatarHead = head;
        }

        public void UpdateScreenDensityMuliplier()
        {
            Vector2 sizes;
            // x is always the longer side and y the shorter, whatever the orientation. A 1080 x
            // 1920 portrait screen gives ScreenSize (1920, 1080), a center of (960, 540) and a
            // multiplier of 1080 / 1080 = 1, and a 2560 x 1440 screen gives 1440 / 1080 ≈ 1.33.
            sizes.x = Screen.width > Screen.height
                ? Screen.width
                : Screen.height;
            sizes.y = Screen.width > Screen.height
                ? Screen.height
                : Screen.width;

            ScreenSize = sizes;
            ScreenCenter = new Vector2(sizes.x * 0.5f, sizes.y * 0.5f);
            // Scales only by the shorter side, measured against the 1080 reference height.
            ScreenDensityMuliplier = ScreenSize.y / (float)referenceScreenHeight;
        }

        private void Log(string text)
        {
            RG.Log("[" + GetType().Name + "] " + text);
        }
    }
}
