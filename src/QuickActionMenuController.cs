/*
 * Opens and drives the quick action menu from the left controller. A thumbstick press toggles the
 * menu, the stick direction picks an item, LeftIndex or A activates the selection, and the menu is
 * ticked every frame. A second component registers four demo console commands at start.
 */
using UnityEngine;
using Prototyping;
using Prototyping.Logging;
using Fidelity.UnityMisc;

public class QuickActionMenuController : MonoBehaviour
{
    QuickActionMenu actionMenu;
    Boardgame.GameContext context;

    /// <summary>
    /// Stick deflections at or below this length leave the current selection unchanged.
    /// </summary>
    private const float detectionMagnitude = 0.9f;

    public void Setup(QuickActionMenu actionMenu, Boardgame.GameContext context)
    {
        this.actionMenu = actionMenu;
        this.context= context;
    }

    void Update()
    {
        if (actionMenu == null) return;

        if (RG.Input.GetButton(Button.LeftThumbPress, ButtonPhase.Released))
        {
            if (!actionMenu.IsShowing)
            {
                int myPlayerSlot = PlayerHub.MyPlayerSlot;
                // Before showing, the menu is moved under the left debug menu holder of this
                // player's avatar.
                var holder = context.avatarController.GetLeftDebugMenuHolder(myPlayerSlot);

                actionMenu.SetMenuParentHolder(holder);

                actionMenu.Show(true);
            }
            else {
                actionMenu.Show(false);
            }
        }

        bool itemSelected = false;

        if (actionMenu.IsShowing)
        {
            Vector2 xyInput = new Vector2(Input.GetAxis("Rift_Left_ThumbX"), Input.GetAxis("Rift_Left_ThumbY"));

            if (xyInput.magnitude > detectionMagnitude)
            {
                // Atan2 gives -180 to 180 degrees counter-clockwise from stick-right. The result
                // is wrapped to 0..360 and then reversed, so angles grow clockwise. Example: stick
                // up gives 90, which is passed as 270; stick right gives 0, passed as 360, which
                // the menu wraps to 0.
                float degs = Mathf.Atan2(xyInput.y, xyInput.x) * Mathf.Rad2Deg;

                if (degs<0) degs = 360f+degs;

                actionMenu.SelectedAngle(360.0f-degs);

                if (RG.Input.GetButton(Button.LeftIndex, ButtonPhase.Released))
                {
                    actionMenu.SelectItem();
                    itemSelected = true;
                }
            }
        }

        actionMenu.Tick();

        if (actionMenu.IsShowing)
        {
            // With the stick pushed, LeftIndex already reached SelectItem above this frame, so it
            // is skipped here.
            if (!itemSelected && (RG.Input.GetButton(Button.A, ButtonPhase.Released) || RG.Input.GetButton(Button.LeftIndex, ButtonPhase.Released)))
            {
                actionMenu.SelectItem();
            }
        }
    }
}

public class InputConsoleSetup : MonoBehaviour
{

    void Start()
    {
        // Setup some command paths
        InputConsole.AddCommand("Sqr",      new InputConsole.ConsoleIntCallback(val => Debug.Log("Square of " + val + " = " + (val * val))), "What is the square of a value?", null);
        InputConsole.AddCommand("hejja",    new InputConsole.ConsoleNoArgsCallback(() => Debug.Log("HEJJA")), "");
        InputConsole.AddCommand("hej-da",   new InputConsole.ConsoleNoArgsCallback(() => Debug.Log("HEJ DA")), "");
        InputConsole.AddCommand("apa",      new InputConsole.ConsoleStrCallback(val => Debug.Log("apa --> " + val)), "", null);
    }
}
