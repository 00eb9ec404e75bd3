/*
 * Shared base for non-VR camera behaviors. The constructor caches settings, camera data, target
 * data and controllers from the game context. Subclasses supply per-frame Update, Cancel, Activate
 * and grab handling. The base places a camera on an orbit around a focus point from pitch, yaw and
 * distance. Grab events should arrive through CallGrabStatusChanged, which forwards them only
 * while the behavior is active.
 */
using Fidelity;
using Prototyping;
using System;
using Boardgame.NonVR.CharacterControl;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
  public abstract class CameraBehaviorBase
  {
    public readonly NonVrCameraUtils utils;
    protected readonly NonVrSettings globalSettings;
    protected readonly CameraControlSettings settings;
    protected Transform mainCameraRoot;
    protected NonVrCameraData data;
    protected CameraTargetsData targetsData;
    protected CharacterControlSystem characterControl;
    protected PieceAndTurnController pieceAndTurnController;
    /// <summary>
    /// Sentinel tween id meaning no animation is running; subclasses reset their id to it when a
    /// tween ends or is cancelled.
    /// </summary>
    protected const int animationCompleteId = -1;

    public bool IsCancelingBehavior { get; protected set; }
    public bool IsActive { get; protected set; }

    protected CameraBehaviorBase (NonVrCameraUtils utils)
    {
      this.utils = utils;
      globalSettings = utils.gameContext.nonVr.settings;
      settings = globalSettings.cameraControlSettings;
      mainCameraRoot = RG.ActiveCamera.transform;
      data = settings.Data;
      targetsData = utils.gameContext.nonVr.cameraBehaviour.TargetsData;
      characterControl = utils.gameContext.nonVr.characterControlSystem;
      pieceAndTurnController = utils.gameContext.pieceAndTurnController;
    }

    public abstract void Update(float deltaTime);
    public abstract void Cancel(Action onComplete);
    public abstract void OnGrabStatusChanged(Grabbable who, bool status);
    public abstract void Activate(bool activate);

    /// <summary>
    /// Stores the new focus in the settings first, because the orientation step reads it back from
    /// settings.CameraFocusPosition.
    /// </summary>
    public void ApplyMainCameraOrientation (Vector3 focusPoint)
    {
      settings.UpdateCameraFocusPosition(focusPoint);
      UpdateMainCameraOrientation();
    }

    private void UpdateMainCameraOrientation ()
    {
      ApplyCameraOrientation(settings.CameraFocusPosition, data.PitchAngle, data.YawAngle, data.Distance, mainCameraRoot);
    }

    public string DebugGetCameraAngleAndDistance ()
    {
      return $"YawAngle: {data.YawAngle}, distance: {data.Distance}";
    }

    /// <summary>
    /// Puts the camera distance units from the offset focus, along -forward turned by pitch and
    /// yaw, and aims it there; yaw 0, pitch 0 and distance 10 give the focus plus (0, 0, -10).
    /// </summary>
    public void ApplyCameraOrientation(Vector3 focusPoint, float pitchAngle, float yawAngle, float distance, Transform camera) 
    {
      focusPoint += settings.targetOffset;
      Vector3 camToFocus = Quaternion.Euler(-pitchAngle, yawAngle, 0).normalized * -Vector3.forward;
      Vector3 camPos = focusPoint + camToFocus.normalized * distance;
      camera.position = camPos;
      camera.LookAt(focusPoint);
    }

    public virtual void UpdatePitchAngleBasedOnDistance ()
    {
      // Pitch follows distance only when that option is enabled and manual pitch change is off.
      if (settings.changePitchWithDistance && !settings.allowManualPitchChange) {
        data.PitchAngle = utils.GetPitchAngle(data.Distance);
      }
    }

    public void CallGrabStatusChanged (Grabbable who, bool status) 
    {
      if (IsActive) {
        OnGrabStatusChanged (who, status);
      }
    }

    protected bool IsOnboarding (LevelDefinition.LevelType levelType)
    {
      return levelType == LevelDefinition.LevelType.CustomScene;
    }

    protected void Log (string text)
    {
    }
    
    protected void LogSpam (string text)
    {
    }
    
    protected void LogWarning (string text)
    {
    }
    
    /// <summary>
    /// Only this logger writes output, prefixed with the concrete type name, such as
    /// [CameraBehaviorFixedPosition].
    /// </summary>
    protected void LogError (string text)
    {
      RG.LogError("[" + GetType().Name + "] " + text);
    }
  }
}
