/*
 * Cinematic behavior on the focus base whose own Update, Cancel, grab handler and Activate do
 * nothing, so Activate leaves IsActive unchanged and Cancel never invokes onComplete.
 */
using System;
using UnityEngine;
using Prototyping;

namespace Boardgame.NonVR.CameraControl
{
  [Serializable]
  public class CameraBehaviorCinematic : CameraBehaviorFocusBase
  {
    public CameraBehaviorCinematic(NonVrCameraUtils utils) : base(utils) { }



    #region implemented abstract members of CameraBehaviorBase

    public override void Update(float deltaTime)
    {

    }

    public override void Cancel(Action onComplete)
    {

    }

    public override void OnGrabStatusChanged(Grabbable who, bool status)
    {

    }

    public override void Activate(bool activate)
    {
      
    }

    #endregion
  }
}
