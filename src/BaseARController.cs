/*
 * Abstract AR controller contract with a static shared instance that subclasses set during setup.
 * It also carries the snappingEnabled switch, which ARController checks in CanSnap, and optional
 * menu references that are refreshed when the basement state changes.
 */
using Boardgame;
using Boardgame.Ui.LobbyMenu;
using Prototyping;
using UnityEngine;

public abstract class BaseARController : StartupBehaviour
{
    public bool snappingEnabled = true;
    /// <summary>
    /// Set by each subclass's InternalSetup, so the last one set up wins.
    /// </summary>
    public static BaseARController shared;

    public LobbyMenuController LobbyMenuController;
    public HandSettingsPageController HandMenuController;
    
    public abstract void SetAREnabled(bool newEnabled);
    public abstract void SetAnchorsVisualized(bool newVisualized);
    public abstract bool IsAREnabled();
    public abstract bool IsAREnabledAndOnPlane();
    public abstract Camera GetContentCamera();
    public abstract void RotateOnPlane(float amount);
    public abstract void ReturnToSnap();
    public abstract void TryDisableAnimationPlacementAnimation();
    public abstract void TryUnsnap(Vector3 delta);
    public abstract void ChangeCreatureProp(DataKeys.BoardPieceId boardPieceId);

    public abstract void InitARState();
}
