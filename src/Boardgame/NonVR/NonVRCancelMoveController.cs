/*
 * Runs the non-VR cancel-move step. It shows a HUD view with a cancel input while the controlling
 * player can still undo, and it confirms simple moves by itself after half a second. Init must run
 * before any show or hide call, because it fetches the view and settings from gameContext.
 * EnableView adds the cancel-input handler and DisableView removes it, so the cancel, hide and
 * grab paths all go through DisableView.
 */
using System.Collections;
using Boardgame.NonVR.Ui;
using DataKeys;
using Fidelity;
using UnityEngine;

namespace Boardgame.NonVR
{
    public class NonVRCancelMoveController : BaseCancelMoveController
    {
        private NonVRCancelMoveView view;
        private NonVrSettings nonVrSettings;
        private bool autoConfirming;

        public override void InternalSetup() { }

        public override void Init()
        {
            view       = gameContext.nonVr.nonVrGameHud.cancelMoveView;
            nonVrSettings = gameContext.nonVr.settings;
        }

        public void Update()
        {
            // The autoConfirming flag stops Update from starting a new coroutine on each frame of
            // the half-second wait.
            if (waitingForConfirmation && moveType == MoveType.SimpleMove && !autoConfirming)
            {
                StartCoroutine(AutoConfirm());
            }
        }

        public IEnumerator AutoConfirm()
        {
            autoConfirming = true;
            yield return new WaitForSeconds(0.5f);
            ConfirmAction();
            // The flag is cleared only after ConfirmAction, so one wait produces one confirmation.
            autoConfirming = false;
        }

        public override void ActionCancelled()
        {
            base.ActionCancelled();
            DisableView();
            // After a cancel, the player's current action goes back to Move.
            nonVrSettings.SetCurrentUserAction(UserActionType.Move);
        }

        public override void ShowCancelControls(Dice dice, PlayerId playerId, bool isControllingPlayer)
        {
            if (!ShouldShowCancelController())
            {
                return;
            }

            base.ShowCancelControls(dice, playerId, isControllingPlayer);
            // Other players get the base behaviour but no view and no input handler.
            if (!isControllingPlayer)
            {
                return;
            }

            EnableView();
        }
        
        protected override void DiceGrabStatusChanged(Prototyping.Grabbable who, Prototyping.HandId handid, bool status)
        {
            base.DiceGrabStatusChanged(who, handid, status);
            DisableView();
        }

        private void OnCancelPressed()
        {
            DisableView();
            CancelAction();
        }

        private void EnableView()
        {
            view.Show();
            NonVrInput.Instance.InputSystem.Interactions.cancelDieRoll.performed += OnCancelPressed;
        }

        private void DisableView()
        {
            view.Hide();
            NonVrInput.Instance.InputSystem.Interactions.cancelDieRoll.performed -= OnCancelPressed;
        }

        public override void HideCancelControls()
        {
            DisableView();
        }
    }
}
