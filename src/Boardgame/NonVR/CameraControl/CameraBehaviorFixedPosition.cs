/*
 * Fixed camera shot at the local avatar's head. On the first Update the camera tweens from its
 * current pose to the head position, turned toward the camera focus point, then eases its rotation
 * toward an angle that look input adjusts. Cancel tweens back to the pose saved when the shot
 * began and then calls the caller's callback. Look input reaches the behavior only between
 * Activate(true) and Activate(false), which subscribe and unsubscribe the handler.
 */
using System;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
  public class CameraBehaviorFixedPosition : CameraBehaviorBase
  {
    private bool isInitilized;
    private bool isInitializing;
    private Vector3 cameraRotation;
    private Vector3 cachedPostion;
    private Quaternion cachedRotation;
    private float animationState;
    private int animationId = animationCompleteId;

    public CameraBehaviorFixedPosition(NonVrCameraUtils utils) : base(utils) { }
    
    public bool IsAnimating => animationId != animationCompleteId;

    private void Initialize()
    {
      if (!isInitializing) {
        IsCancelingBehavior = false;
        CancelAnimation();
        isInitializing = true;
        Vector3 targetPosition = globalSettings.LocalAvatarHead.position;

        cachedPostion = mainCameraRoot.position;
        cachedRotation = mainCameraRoot.rotation;
        // Target position and rotation are fixed when the tween starts, so later moves of the head
        // or focus do not change this entry animation.
        Quaternion targetRotation = Quaternion.LookRotation((settings.CameraFocusPosition - targetPosition).normalized);
      
        // Duration is the unused share of cameraAdjustmentTime: with 2 seconds and animationState
        // 0.4 it runs 1.2 seconds, from 0.4 to 1.
        animationId = LeanTween
                        .value(animationState, 1, settings.focusBehavior.fixedPosition.cameraAdjustmentTime * (1 - animationState))
                        .setEase(settings.focusBehavior.fixedPosition.animationType)
                        .setOnUpdate((time) => {
                          animationState = time;
                          mainCameraRoot.SetPositionAndRotation(Vector3.Lerp(cachedPostion, targetPosition, time), Quaternion.Lerp(cachedRotation, targetRotation, time));
                        })
                        .setOnComplete(() => {
                          OnInitializeComplete();
                        })
                        .id;
      }
    }

    public override void Update(float deltaTime)
    {
      if (!isInitilized) Initialize();
      if (IsCancelingBehavior || !isInitilized || isInitializing) return;
      // Each frame closes part of the gap to the target angle, a fraction of deltaTime times
      // fcRotationSpeed, so look input is smoothed rather than applied at once.
      mainCameraRoot.rotation = Quaternion.Lerp(mainCameraRoot.rotation, Quaternion.Euler(cameraRotation), deltaTime * settings.fcRotationSpeed);
    }

    public override void Cancel(Action onComplete)
    {
      if (IsCancelingBehavior) return;
      if (!(isInitilized || isInitializing)) return;
      IsCancelingBehavior = true;
      CancelAnimation();
      isInitializing = false;
      Vector3 startPosition = mainCameraRoot.position;
      Quaternion startRotation = mainCameraRoot.rotation;
      // Reverses toward 0 over cameraAdjustmentTime times the progress; the end pose is the one
      // cached in Initialize.
      animationId = LeanTween
                      .value(animationState, 0, settings.focusBehavior.fixedPosition.cameraAdjustmentTime * animationState)
                      .setEase(settings.focusBehavior.fixedPosition.animationType)
                      .setOnUpdate((time) => {
                        animationState = time;
                        mainCameraRoot.SetPositionAndRotation(Vector3.Lerp(cachedPostion, startPosition, time), Quaternion.Lerp(cachedRotation, startRotation, time));
                      })
                      .setOnComplete(() => {
                        onComplete?.Invoke();
                        isInitilized = false;
                        animationId = animationCompleteId;
                      })
                      .id;
    }

    private void UpdateLookInput(Vector2 input)
    {
      // Horizontal input turns yaw and vertical input is negated for pitch; with fcRotationFactor
      // 0.5, an input of (4, 2) adds 2 degrees of yaw and subtracts 1 from pitch.
      cameraRotation.y += settings.fcRotationFactor * input.x;
      cameraRotation.x += settings.fcRotationFactor * -input.y;
    }

    private void CancelAnimation()
    {
      if (animationId == animationCompleteId) return;
      // The true argument makes LeanTween run the stopped tween's completion callback, so an
      // interrupted entry still marks the behavior initialized.
      LeanTween.cancel(animationId, true);
      animationId = animationCompleteId;
    }

    private void OnInitializeComplete()
    {
      cameraRotation = mainCameraRoot.rotation.eulerAngles;
      cameraRotation.z = 0;
      animationId = animationCompleteId;
      isInitializing = false;
      isInitilized = true;
    }

    public override void Activate(bool activate)
    {
      IsActive = activate;
      if (activate) {
        SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.FixedCamera.look.updated += UpdateLookInput;
      } else {
        SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.FixedCamera.look.updated -= UpdateLookInput;
      }
    }

    #region implemented abstract members of CameraBehaviorBase

    public override void OnGrabStatusChanged(Grabbable who, bool status)
    {

    }

    #endregion
  }
}
