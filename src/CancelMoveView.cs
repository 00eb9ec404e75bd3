using Boardgame;
using UnityEngine;

/// <summary>
/// This class handles the view for the controller (where players can cancel and confirm their
/// move). Component is attached to L_CancelController prefab.
/// </summary>
public class CancelMoveView : MonoBehaviour
{
    GameContext gameContext = default!;
    BaseCancelMoveController cancelMoveController = default!;

    public ClickableButton buttonComfirm = default!;
    public ClickableButton buttonCancel = default!;

    Camera cam = default!;


    public void Init(GameContext context, BaseCancelMoveController cancelMoveController)
    {
        gameContext = context;
        this.cancelMoveController = cancelMoveController;
        // Button clicks route straight into the controller.
        buttonComfirm.clickCallback = cancelMoveController.ConfirmAction;
        buttonCancel.clickCallback = cancelMoveController.CancelAction;

        cam = Camera.main;
    }

    public void SetPosition(Vector3 viewPosition)
    {
        transform.position = viewPosition;
    }

    public void ShowControlsFor(BaseCancelMoveController.MoveType moveType)
    {
        // The button group is shown only for SimpleMove. Other move types hide it.
        var areCancelConfirmationButtonsEnabled = moveType == BaseCancelMoveController.MoveType.SimpleMove;
        buttonComfirm.transform.parent.gameObject.SetActive(areCancelConfirmationButtonsEnabled);
    }

    public void Update()
    {
        // The view hides itself once confirmation is no longer pending, so it closes even without
        // an explicit hide call.
        if (!cancelMoveController.WaitingForConfirmation)
        {
            cancelMoveController.HideCancelControls();
            return;
        }

        FaceCamera();
    }

    void OnEnable()
    {
        // Unity's overloaded bool check on the controller is false both before Init runs and after
        // the controller is destroyed.
        if (!cancelMoveController)
        {
            // Currently this does not affect non-tutorial gameplay or Tests
            // In Tutorial this ensures that this object is only visible on the "no-disable" sections
            gameObject.SetActive(false);
            return;
        }

        if (!cancelMoveController.WaitingForConfirmation)
        {
            gameObject.SetActive(false);
        }
    }

    void FaceCamera()
    {
        // The whole view is rotated toward the camera, measured from the cancel button's position.
        var lookPos = (cam.transform.position - buttonCancel.transform.position).normalized;
        transform.rotation = Quaternion.LookRotation(lookPos, Vector3.up);
    }
}
