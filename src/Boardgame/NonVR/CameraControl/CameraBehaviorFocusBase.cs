/*
 * Provides the shared focus-camera logic: cycling the focus target through
 * targetsData.allCharacters, jumping to the piece whose turn it is, and easing the camera distance
 * from input. Most behavior hooks are empty virtuals; NextTarget, PreviousTarget and FocusHero end
 * in SetTarget, while out-of-range slots and the RefocusThisTurnHero event end in
 * RefocusCurrentTarget. currentSlot is the shared cursor: it is set to 0 on construction and on
 * Initialize, and it moves with every successful slot switch. Distance changes take two steps:
 * UpdateDistanceInput moves data.targetDistanceInterpolation, then ProcessDistanceInput eases
 * data.Distance toward it each frame.
 */
using System;
using System.Linq;
using Boardgame;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
    public class CameraBehaviorFocusBase : CameraBehaviorBase
    {
        private int currentSlot = 0;
        protected bool initialized = false;
        
        /// <summary>
        /// Subscribing RefocusCurrentTarget to the RefocusThisTurnHero event means that raising the
        /// event reaches whatever override a derived behavior provides.
        /// </summary>
        protected CameraBehaviorFocusBase(NonVrCameraUtils utils) : base(utils)
        {
            currentSlot = 0;
            NonVRCameraHighlight.RefocusThisTurnHero += RefocusCurrentTarget;
        }

        /// <summary>
        /// Nothing in this class sets initialized to true: Reset clears it, and Initialize here
        /// only rewinds the slot.
        /// </summary>
        public bool IsActiveAndInitialized => initialized && IsActive;

        public override void Activate(bool activate)
        {}

        public override void Cancel(Action onComplete)
        {}

        public override void OnGrabStatusChanged(Prototyping.Grabbable who, bool status)
        {}

        public override void Update(float deltaTime)
        {}

        public virtual void Reset()
        {
            initialized = false;
        }
        
        public virtual void Initialize(CameraTargetBase target, LevelDefinition.LevelType levelType, Action onComplete)
        {
            currentSlot = 0;
        }

        private void OnRefocusTarget()
        {
            RefocusCurrentTarget(CameraHighlightPriority.Immediately);
        }
        
        public virtual void SetupInitialFocusPosition(CameraTargetBase target)
        {}

        public virtual void SetTarget(CameraTargetBase target, CameraHighlightPriority priority)
        {}

        public virtual void SetFocusFreeTargetMode()
        {}

        public virtual void RunFixedFocusAnimation(Vector3 newTargetPosition, float toYawRotation, float toDistance)
        {}

        public virtual void SetFocus(Vector3 position)
        {}

        protected void PreviousTarget()
        {
            if (!IsActive)
                return;

            int maxChars = targetsData.allCharacters.Count;
            if (maxChars == 0)
                return;
            
            // In FreeTarget mode this call can consume the press, either keeping the current slot
            // or jumping to the piece whose turn it is.
            if (TryToRefocusCurrentPiece()) 
                return;
            
            // Adding maxChars before the modulo keeps the index non-negative when currentSlot is
            // 0. For example, with 3 characters, (0 - 1 + 3) % 3 = 2, so the cursor wraps to the
            // last slot.
            int toLook = (currentSlot - 1 + maxChars) % maxChars;
            int slot = Mathf.Abs(toLook);
            SwitchToCharacterInSlot(slot);
        }

        protected void NextTarget()
        {
            if (!IsActive)
                return;
            
            if (targetsData.allCharacters.Count == 0)
                return;
            
            if (TryToRefocusCurrentPiece()) return;
            // The cursor wraps forward: with 3 characters and currentSlot 2, (2 + 1) % 3 = 0.
            int slot =Mathf.Abs((currentSlot + 1) % targetsData.allCharacters.Count);
            SwitchToCharacterInSlot(slot);
        }

        private bool TryToRefocusCurrentPiece()
        {
            // Returning false outside FreeTarget mode lets the caller cycle normally; true means
            // the camera has already been retargeted and the caller must not cycle.
            if (settings.CameraFocusMode != FocusCameraMode.FreeTarget)
                return false;
            
            if (!pieceAndTurnController.IsMyTurn()) 
            {
                SwitchToCharacterInSlot(currentSlot);
                return true; // for free target mode, we dont want to switch to next character when it's not our turn
            }
            
            // The loop looks for the character whose grabbable networkID equals CurrentPieceId. If
            // none matches, it falls through to false and the caller cycles slots as usual.
            for (int i = 0; i < targetsData.allCharacters.Count; i++)
            {
                if (targetsData.allCharacters[i].grabbable.networkID == utils.gameContext.pieceAndTurnController.CurrentPieceId)
                {
                    SetTarget(targetsData.allCharacters[i], CameraHighlightPriority.Immediately);
                    currentSlot = i;
                    return true; // for free target mode, when we press focus on the character, it should focus on the current character (which turn is it)
                }
            }

            return false;
        }

        protected void SwitchToCharacterInSlot(int slot)
        {
            // A slot at or past the end, such as slot 3 with 3 characters, is never indexed; the
            // current target is refocused instead and currentSlot stays unchanged.
            if (targetsData.allCharacters.Count > slot)
            {
                currentSlot = slot;
                
                // The loop counts positions while enumerating and targets the element whose
                // position equals slot.
                var i = 0;
                foreach (CameraTargetBase target in targetsData.allCharacters)
                {
                    if (i == slot)
                    {
                        SetTarget(target, CameraHighlightPriority.Immediately);
                        return;
                    }

                    i++;
                }
            }
            else
            {
                RefocusCurrentTarget(CameraHighlightPriority.Immediately);
            }
        }

        protected void FocusHero(int pieceId)
        {
            // This matches on boardPieceContext.pieceId, not the grabbable networkID that
            // TryToRefocusCurrentPiece uses. With no match nothing changes, and currentSlot is
            // never updated here.
            foreach (CameraTargetBase target in targetsData.allCharacters)
            {
                if (target.boardPieceContext.pieceId == pieceId)
                {
                    SetTarget(target, CameraHighlightPriority.Immediately);
                    return;
                }
            }
        }

        protected virtual void RefocusCurrentTarget(CameraHighlightPriority highlightPriority)
        {}

        protected void UpdateDistanceInput(float value)
        {
            // The dead zone applies to every device. Any value whose magnitude is below
            // distanceDeadZoneForGamepad is dropped, mouse scroll included.
            if (Mathf.Abs(value) < settings.distanceDeadZoneForGamepad)
                return;
            // Positive input moves the target closer. With a gamepad, value 1 and factor 0.4 take
            // a target of 9 to 8.6; the clamp then holds the result within the current pitch
            // profile's MinDistance and MaxDistance.
            data.targetDistanceInterpolation -= value * (NonVrInput.IsGamepad
                    ? settings.distanceFactorForGamepad
                    : settings.distanceFactorForMouse);
            data.targetDistanceInterpolation = Mathf.Clamp(data.targetDistanceInterpolation, settings.MinDistance, settings.MaxDistance);
            settings.UserPreferred.Distance = data.targetDistanceInterpolation;
        }

        protected void ProcessDistanceInput(float deltaTime)
        {
            // Mathf.SmoothStep clamps t to 0..1 and eases it. At deltaTime 0.016 and distanceSpeed
            // 10, t = 0.16 eases to about 0.0686, so a Distance of 9 heading to 5 becomes 8.726
            // after rounding to three decimals.
            data.Distance = Mathf.SmoothStep(data.Distance, data.targetDistanceInterpolation, deltaTime * settings.distanceSpeed);
            data.Distance = (float)Math.Round(data.Distance, 3);
        }

        public void ForceDistance(float distance)
        {
            // Setting both values leaves ProcessDistanceInput nothing to ease, so the jump takes
            // effect at once.
            data.Distance = data.targetDistanceInterpolation = distance;
            UpdatePitchAngleBasedOnDistance();
        }
    }
}
