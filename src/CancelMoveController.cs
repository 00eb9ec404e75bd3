/*
 * Spawns a confirm/cancel view from the prefab registry on Init and shows it under the target tile
 * or the dice when a move awaits confirmation. The base ShowCancelControls runs for every player
 * that passes ShouldShowCancelController, but only the controlling player gets the view moved and
 * shown. Without a registry no view is created, and the null-conditional calls then skip every
 * view operation.
 */
using Boardgame.Data;
using Boardgame.PrefabRegistries;

/// <summary>
/// This class is responsible for the controller that enables players to confirm or cancel their
/// moves. This should be primarily initiated by <see cref="TutorialCancelMoveController"/> or
/// <see cref="NonVrCancelMoveController"/>
/// </summary>
public class CancelMoveController : BaseCancelMoveController
{
    CancelMoveView view = default!;


    public override void InternalSetup() { }

    public override void Init()
    {
        Setup();
    }

    void Setup()
    {
        if (PrefabRegistry.Instance != null)
        {
            var cancelController = UnityEngine.Object.Instantiate(PrefabRegistry.Instance.cancelControllerGUI);
            view = cancelController.GetComponent<CancelMoveView>();
            // The view receives this controller so that its buttons call back into ConfirmAction
            // and CancelAction.
            view?.Init(gameContext, this);
        }
        else
        {
            UnityEngine.Debug.LogWarning("No cancel move view object found. Not throwing because this is required by unit tests. If it happens in a non-unittest then consider it fatal.");
        }
    }

    public override void ShowCancelControls(TileRect targetPosition, TileRect previousPosition, PlayerId playerId, bool isControllingPlayer)
    {
        if (!ShouldShowCancelController())
        {
            return;
        }

        // The base call comes before the controlling-player check, so it runs for every player
        // while only the controlling player sees the view.
        base.ShowCancelControls(targetPosition, previousPosition, playerId, isControllingPlayer);

        if (!isControllingPlayer)
        {
            return;
        }

        view?.gameObject.SetActive(true);
        // The view is placed 2 units below the tile's world center; for example, a center at y=1
        // puts it at y=-1.
        view?.SetPosition(targetPosition.GetWorldCenter(gameContext.boardModel) + (UnityEngine.Vector3.up * -2f));
        // ShowControlsFor enables the confirm and cancel buttons only for a simple move.
        view?.ShowControlsFor(moveType);
    }

    public override void ShowCancelControls(Dice dice, PlayerId playerId, bool isControllingPlayer)
    {
        if (!ShouldShowCancelController())
        {
            return;
        }

        base.ShowCancelControls(dice, playerId, isControllingPlayer);

        if (!isControllingPlayer)
        {
            return;
        }

        view?.gameObject.SetActive(true);
        // This uses the same 2-unit downward offset as the tile overload, measured from the dice's
        // position.
        view?.SetPosition(dice.transform.position + (UnityEngine.Vector3.up * -2f));
        view?.ShowControlsFor(moveType);
    }

    public override void HideCancelControls()
    {
        view?.gameObject.SetActive(false);
    }
}
