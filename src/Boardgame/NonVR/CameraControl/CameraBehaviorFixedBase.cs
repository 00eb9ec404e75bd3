/*
 * Template for fixed camera shots. On the first Update the camera tweens from its current pose to
 * the pose that subclasses return from GetTargetPosition and GetTargetRotation, then holds that
 * rotation. Cancel tweens back to the pose saved when the shot began and then calls the caller's
 * callback. animationState carries tween progress between the two, so a reversal started midway
 * resumes from that point and runs for the matching share of cameraAdjustmentTime. The defaults
 * return the origin and the identity rotation.
 */
using Fidelity.Singleton;
using Prototyping;
using System;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
  public class CameraBehaviorFixedBase : CameraBehaviorBase
  {
    private bool isInitilized;
    private bool isInitializing;
    private Vector3 cameraRotation;
    private Vector3 cachedPostion;
    private Quaternion cachedRotation;
    private float animationState;
    /// <summary>
    /// Current LeanTween id, or animationCompleteId when none is running; IsAnimating reads it.
    /// </summary>
    private int animationId = animationCompleteId;

    protected CameraBehaviorFixedBase (NonVrCameraUtils utils) : base(utils)
    {
    }

    public bool IsAnimating => animationId != animationCompleteId;

    private void Initialize()
    {
      if (!isInitializing) {
        IsCancelingBehavior = false;
        CancelAnimation();
        isInitializing = true;
        Vector3 targetPosition = GetTargetPosition();

        cachedPostion = mainCameraRoot.position;
        cachedRotation = mainCameraRoot.rotation;
        Quaternion targetRotation = GetTargetRotation();
      
        // Runs from the current progress to 1 over the unused time; with cameraAdjustmentTime 2
        // and animationState 0.25 it lasts 1.5 seconds.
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
      // Rotation easing starts only after the entry tween finishes and stops as soon as cancelling
      // begins.
      if (IsCancelingBehavior || !isInitilized || isInitializing) return;
      mainCameraRoot.rotation = Quaternion.Lerp(mainCameraRoot.rotation, Quaternion.Euler(cameraRotation), deltaTime * settings.fcRotationSpeed);
    }

    protected virtual Vector3 GetTargetPosition() => Vector3.zero;
    protected virtual Quaternion GetTargetRotation() => Quaternion.identity;
    
    public override void Cancel(Action onComplete)
    {
      if (IsCancelingBehavior) return;
      if (!(isInitilized || isInitializing)) return;
      IsCancelingBehavior = true;
      CancelAnimation();
      isInitializing = false;
      Vector3 startPosition = mainCameraRoot.position;
      Quaternion startRotation = mainCameraRoot.rotation;
      // Reverse tween from the current progress down to 0, lasting cameraAdjustmentTime times that
      // progress; at 0 the camera is at the saved pose, and isInitilized is cleared so the next
      // Update starts a fresh entry.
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

    private void CancelAnimation()
    {
      if (animationId <= animationCompleteId) return;
      // Passing true makes LeanTween run the cancelled tween's completion callback, so an
      // interrupted entry still finishes through OnInitializeComplete.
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
    }

    public override void OnGrabStatusChanged(Grabbable who, bool status)
    {
    }
  }
}
