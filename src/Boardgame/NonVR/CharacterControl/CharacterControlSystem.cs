/*
 * Chooses and switches between the drag-and-drop and gamepad character controllers, and enables
 * the active one only when the player may move a piece. Init builds both controllers and selects
 * one from the current navigation style, then subscribes to turn, action, setting, input and
 * UI-state events. Each of these events feeds back into TryEnableActiveCharacterController, which
 * re-checks canvas state, turn ownership and action type before enabling. The settings asset holds
 * the shared state: the current controller, the pending action and this turn's local character.
 */
using System.Collections.Generic;
using Boardgame.NonVR.BoardPiece;
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.Ui;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.CharacterControl
{
    public class CharacterControlSystem : StartupSingleInstanceBehaviour<CharacterControlSystem>
    {
        /// <summary>
        /// Holds one controller per control type; SwitchController picks from this list by
        /// ControlType.
        /// </summary>
        private readonly List<BaseCharacterController> characterControllers = new List<BaseCharacterController>();
        private GameObject controllersParent;
        public CharacterControlSettings Settings { get; private set; }

        private CameraTargetsData cameraTargetsData;
        private DesktopCameraBehaviorSystem cameraControl;
        public bool IsPieceAutoPickupEnabled => userSettings.GetState(NonVrSettingType.GamepadPieceAutoPickup) > 0;
        private const NonVrSettingType CharacterControlSettingType = NonVrSettingType.CharacterControl;
        private const NonVrSettingType CharacterSnappingSettingType = NonVrSettingType.CharacterSnapping;

        private NonVrUserSettingsController userSettings;
        private NonVrHudView hudView;

        public override void Init()
        {
            userSettings = gameContext.nonVr.userSettings;
            Settings = gameContext.nonVr.settings.characterControlSettings;
            cameraControl = gameContext.nonVr.cameraBehaviour;
            cameraTargetsData = cameraControl.TargetsData;
            hudView = gameContext.nonVr.nonVrGameHud;

            gameContext.nonVr.settings.UserActionTypeChanged += OnUserActionTypeChanged;
            PieceAndTurnController.OnActionEnded += OnActionEnded;
            PieceAndTurnController.OnNewTurn += NewTurn;

            controllersParent = new GameObject("CharacterControllers");
            controllersParent.transform.SetParent(transform, false);

            characterControllers.Add(new DragCharacterController(CharacterControlType.DragAndDrop, gameContext));
            characterControllers.Add(new GamepadCharacterController(CharacterControlType.GamePad, gameContext));

            // A fresh action object is created before any controller is enabled, so controllers
            // find one on the settings asset.
            Settings.characterAction = new CharacterAction();
            // Saved settings are applied only if they have already loaded; later changes arrive
            // through SettingChanged.
            if (userSettings.AreSettingsLoaded)
            {
                OnSettingChanged(userSettings.Current.GetSetting(CharacterControlSettingType));
                OnSettingChanged(userSettings.Current.GetSetting(CharacterSnappingSettingType));
            }

            userSettings.SettingChanged += OnSettingChanged;
            // Applying the current navigation style here assigns currentController right away, so
            // turn events that arrive before any style change still find a controller.
            OnControlSchemeChanged(NonVrInput.CurrentNavigationStyle);
            NonVrInput.Instance.NavigationStyleChanged += OnControlSchemeChanged;
            GlobalCanvasSystem.Instance.UiStateChanged += OnUiStateChanged;
            // Both prompts start hidden; they are shown again only through the controllers.
            hudView.ShowPickUpPrompt(false);
            hudView.ShowCancelPrompt(false);
        }

        private void OnUiStateChanged(NonVrCanvasState canvasState)
        {
            TryEnableActiveCharacterController();
        }

        /// <summary>
        /// The null checks let teardown proceed when the input or canvas singletons have already
        /// been destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            PieceAndTurnController.OnActionEnded -= OnActionEnded;
            PieceAndTurnController.OnNewTurn -= NewTurn;
            if (userSettings != null)
            {
                gameContext.nonVr.settings.UserActionTypeChanged -= OnUserActionTypeChanged;
                userSettings.SettingChanged -= OnSettingChanged;
            }
            if (NonVrInput.Instance != null)
                NonVrInput.Instance.NavigationStyleChanged -= OnControlSchemeChanged;
            if (GlobalCanvasSystem.Instance != null)
                GlobalCanvasSystem.Instance.UiStateChanged -= OnUiStateChanged;

            base.OnDestroy();
        }

        /// <summary>
        /// The local miniature's selection is cleared only on the local player's turn, and the user
        /// action is always reset to Move, so each action ends back in movement mode.
        /// </summary>
        private void OnActionEnded()
        {
            Log("OnActionEnded");
            if (gameContext.pieceAndTurnController.IsMyTurn())
            {
                Settings.ThisTurnLocalMiniature?.ResetActionSelect();
            }

            gameContext.nonVr.settings.SetCurrentUserAction(UserActionType.Move);
        }

        /// <summary>
        /// For a local piece, the controller is enabled and the first character target whose piece
        /// passes the same local-turn check becomes this turn's character; any other piece disables
        /// the controller and hides the prompts.
        /// </summary>
        private void NewTurn(int pieceId)
        {
            if (gameContext.pieceAndTurnController.IsMyPieceAndMyTurn(pieceId))
            {
                TryEnableActiveCharacterController();
                foreach (var characterTarget in cameraTargetsData.allCharacters)
                {
                    if (gameContext.pieceAndTurnController.IsMyPieceAndMyTurn(characterTarget.boardPieceContext.pieceId))
                    {
                        Settings.SetThisTurnLocalCharacter(characterTarget);
                        break;
                    }
                }
            }
            else
            {
                DisableActiveCharacterController();
            }
        }

        /// <summary>
        /// Choosing UseCard clears the miniature's action selection; with a non-Move action,
        /// TryEnable has already disabled the controller.
        /// </summary>
        private void OnUserActionTypeChanged(UserActionType newActionType)
        {
            TryEnableActiveCharacterController();
            if (newActionType == UserActionType.UseCard)
            {
                Settings.ThisTurnLocalMiniature.ResetActionSelect();
            }
        }

        public void DisableActiveCharacterController()
        {
            Settings.currentController?.Enable(false);
            hudView.ShowPickUpPrompt(false);
            hudView.ShowCancelPrompt(false);
        }

        /// <summary>
        /// Enables only when the canvas is in Playing, it is the local player's turn, and the
        /// current user action is Move; any failed condition disables the controller and hides both
        /// prompts instead.
        /// </summary>
        public void TryEnableActiveCharacterController()
        {
            if (GlobalCanvasSystem.CurrentState != NonVrCanvasState.Playing ||
                !gameContext.pieceAndTurnController.IsMyTurn() ||
                gameContext.nonVr.settings.CurrentUserAction != UserActionType.Move)
            {
                DisableActiveCharacterController();
                return;
            }

            Settings.currentController?.Enable(true);
        }

        /// <summary>
        /// The flag is set on every controller, not just the active one, so it carries over when
        /// the control scheme switches.
        /// </summary>
        public void SetWhetherPiecePickupAllowed(bool isAllowed)
        {
            for (int i = 0, count = characterControllers.Count; i < count; i++)
            {
                characterControllers[i].CanPickUpPiece = isAllowed;
            }
        }

        /// <summary>
        /// The old controller is disabled before the swap. If no controller matches newType,
        /// currentController keeps its previous value, stays disabled and an error is logged.
        /// </summary>
        private void SwitchController(CharacterControlType newType)
        {
            Log("Changing character control type to: " + newType.ToString());
            DisableActiveCharacterController();
            for (int i = 0; i < characterControllers.Count; i++)
            {
                if (characterControllers[i].ControlType != newType)
                    continue;
                Settings.currentController = characterControllers[i];
                TryEnableActiveCharacterController();
                return;
            }

            LogError(string.Format("Missing definition for {0} controller", newType));
        }

        /// <summary>
        /// Buttons maps to the gamepad controller; every other navigation style maps to
        /// drag-and-drop.
        /// </summary>
        private void OnControlSchemeChanged(NavigationStyle scheme)
        {
            if (scheme == NavigationStyle.Buttons)
            {
                SwitchController(CharacterControlType.GamePad);
            }
            else
            {
                SwitchController(CharacterControlType.DragAndDrop);
            }
        }

        private void OnSettingChanged(NonVrSetting setting)
        {
        }

        private void Log(string text)
        {
        }

        private void LogWarning(string text)
        {
        }

        /// <summary>
        /// Errors are sent to RG.LogError with a "CharacterControl: " prefix.
        /// </summary>
        private void LogError(string text)
        {
            RG.LogError("CharacterControl: " + text);
        }
    }
}
