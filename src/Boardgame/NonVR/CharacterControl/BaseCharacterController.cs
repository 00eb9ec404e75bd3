/*
 * Provides shared setup and on/off switching for desktop character control modes. The constructor
 * stores the control type and GameContext, copies the highlight controller, settings, control
 * system, camera targets and HUD out of the context, then calls the overridable Initialize, which
 * leaves the controller disabled. Enable runs ActivateController or DeactivateController only when
 * the requested state differs from the current one. Activation makes every local character
 * grabbable and listens for newly spawned own pieces so they get the same state, and deactivation
 * reverses both.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR.CameraControl;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.CharacterControl
{
    public abstract class BaseCharacterController
    {
        public readonly CharacterControlType ControlType;
        
        protected GameContext gameContext;
        protected CharacterControlSystem characterControl;
        protected CharacterControlSettings settings;
        protected NonVrHudView hudView;
        protected TileHighlightController tileHighlightController;
        
        private CameraTargetsData cameraTargetsData;
        
        public bool CanPickUpPiece { get; set; } = true;

        protected BaseCharacterController(CharacterControlType characterControlType, GameContext gameContext)
        {
            ControlType = characterControlType;
            
            this.gameContext = gameContext;
            // Initialize is virtual and runs from here, so an override executes before the derived
            // constructor body; the references it needs from GameContext are already cached by
            // InternalInitialize.
            InternalInitialize();
        }

        protected bool IsEnabled { get; private set; }

        private void InternalInitialize()
        {
            tileHighlightController = gameContext.tileHighlightController;
            settings = gameContext.nonVr.settings.characterControlSettings;
            characterControl = gameContext.nonVr.characterControlSystem;
            cameraTargetsData = gameContext.nonVr.cameraBehaviour.TargetsData;
            hudView = gameContext.nonVr.nonVrGameHud;

            Initialize();
        }
        
        protected virtual void Initialize()
        {
            IsEnabled = false;
        }

        public void Enable(bool enable)
        {
            // Repeated calls with the same value are ignored, so the OnMyPieceSpawned handler is
            // added or removed at most once per switch.
            if (IsEnabled == enable)
            {
                return;
            }

            IsEnabled = enable;
            if (IsEnabled)
            {
                ActivateController();
            }
            else
            {
                DeactivateController();
            }
        }

        protected virtual void ActivateController()
        {
            SetCharacterToBeGrabbable(true);
            PieceAndTurnController.OnMyPieceSpawned += OnMyPieceAddedToGame;
        }

        protected virtual void DeactivateController()
        {
            SetCharacterToBeGrabbable(false);
            PieceAndTurnController.OnMyPieceSpawned -= OnMyPieceAddedToGame;
        }
        
        private void OnMyPieceAddedToGame()
        {
            // Reapplies the current state to every local character, including the newly spawned
            // one.
            SetCharacterToBeGrabbable(IsEnabled);
        }

        private void SetCharacterToBeGrabbable(bool isGrabbable)
        {
            int mask = (int)gameContext.nonVr.settings.desktopInputSettings.sceneDetectionLayerMask;
            for (int i = 0, count = cameraTargetsData.localCharacters.Count; i < count; i++)
            {
                Grabbable grabbable = cameraTargetsData.localCharacters[i].grabbable;
                grabbable.isGrabbable = isGrabbable;
                // Grabbable characters drag against the scene detection layers; otherwise the mask
                // is -1, which has every bit set.
                grabbable.preferredDragLayerMask = isGrabbable ? mask : -1;
            }
        }

        public abstract bool CancelDrag();
        
        protected void Log(string text)
        {
        }
        
        protected void LogWarning(string text)
        {
        }
        
        protected void LogError(string text)
        {
            RG.LogError(GetType().Name, text);
        }
    }
}
