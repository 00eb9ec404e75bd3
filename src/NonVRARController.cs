/*
 * AR controller for non-VR builds. It registers itself as the shared controller, always reports AR
 * as off, and answers camera requests with the active camera; all other calls do nothing.
 */
using Prototyping;
using UnityEngine;

public class NonVRARController : BaseARController
{
    public override void InternalSetup()
    {
        shared = this;
    }

    public override void Init()
    {
    }

    public override void SetAREnabled(bool newEnabled)
    {
    }

    public override void SetAnchorsVisualized(bool newVisualized)
    {
    }

    public override bool IsAREnabled()
    {
        return false;
    }

    public override bool IsAREnabledAndOnPlane()
    {
        return false;
    }

    public override Camera GetContentCamera()
    {
        // With AR never on, content is rendered by the active camera.
        return RG.ActiveCamera;
    }

    public override void RotateOnPlane(float amount)
    {
        
    }

    public override void ReturnToSnap()
    {
    }

    public override void TryDisableAnimationPlacementAnimation()
    {
    }

    public override void TryUnsnap(Vector3 delta)
    {
    }

    public override void ChangeCreatureProp(DataKeys.BoardPieceId boardPieceId)
    {
    }

    public override void InitARState()
    {
    }
}
