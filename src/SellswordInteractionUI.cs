/*
 * Shows a floating hire panel above a sellsword piece. Init must run first: it finds the exit and
 * hire buttons, the description, the cost label and the no-gold marker by child path, and binds
 * the cancel and finalize actions. OnInteractionStarted places the panel above the piece's tile,
 * shows the buttons only to the interacting player, fills in the cost and description and, when
 * the player is short of gold, disables hiring and shows the marker. Hide scales the panel out and
 * deactivates it, and OnVRCameraTilted pitches it.
 */
using System;
using UnityEngine;
using Fidelity.UnityMisc;

public class SellswordInteractionUI : SellswordInteractionUIBase
{
    private Boardgame.GameContext gameContext;

    private const string pathExitButton = "ShopBG/ExitButton";
    private ClickableButton exitButton;
    private GameObject exitButtonGO;

    private const string pathHireButton = "ShopBG/HireButton";
    private ClickableButton hireButton;
    private GameObject hireButtonGO;

    private const string pathDescription = "Description";
    private Fidelity.Localization.LocalizedText description;

    /// <summary>
    /// The cost label sits inside the hire button, so the button shows the price.
    /// </summary>
    private const string pathCostDisplay = "ShopBG/HireButton/ButtonText";
    private Fidelity.Localization.LocalizedText costDisplay;

    private const string pathInsufficientGold = "NoGold";

    private GameObject noGoldGO;
    /// <summary>
    /// Lifts the panel 10 units above the tile position.
    /// </summary>
    private Vector3 heightOffset = new Vector3(0.0f, 10.0f, 0.0f);

    public override void Init(Boardgame.GameContext gameContext, Action cancelInteraction, Action finalizeInteraction)
    {
        this.gameContext = gameContext;

        Transform baseTransform = this.transform;

        this.exitButton = baseTransform.ComponentOnChild<ClickableButton>(SellswordInteractionUI.pathExitButton);
        this.exitButtonGO = exitButton.gameObject;

        this.hireButton = baseTransform.ComponentOnChild<ClickableButton>(SellswordInteractionUI.pathHireButton);
        this.hireButtonGO = hireButton.gameObject;

        this.description = baseTransform.ComponentOnChild<Fidelity.Localization.LocalizedText>(SellswordInteractionUI.pathDescription);
        this.costDisplay = baseTransform.ComponentOnChild<Fidelity.Localization.LocalizedText>(SellswordInteractionUI.pathCostDisplay);
        // Transform.Find returns null for a missing path, so this line throws if the NoGold child
        // is absent.
        this.noGoldGO = baseTransform.Find(pathInsufficientGold).gameObject;

        this.exitButton.InitButton(0, "CANCEL", cancelInteraction, false);
        // The finalize action is bound with the label key FINALIZE, in the same way the exit
        // button gets CANCEL.
        this.hireButton.InitButton(0, "FINALIZE", finalizeInteraction, false);
    }

    public override void OnInteractionStarted(int textVariant, int costToHire, int playerGoldCount, Boardgame.Sellsword sellsword, PlayerId currentTradingPlayerId)
    {
        this.transform.position = this.gameContext.boardModel.GetLocalPosForTile(sellsword.MyPiece.gridPos.min) + heightOffset;
        this.gameObject.SetActive(true);
        // Both buttons are shown only to the player doing the interaction, and everyone else sees
        // a read-only panel.
        this.exitButtonGO.SetActive(PlayerHub.MyPlayerID == currentTradingPlayerId);
        this.hireButtonGO.SetActive(PlayerHub.MyPlayerID == currentTradingPlayerId);
        // Argument 0 of the localized cost text receives the hire price.
        this.costDisplay.SetTemplateArgument(0, costToHire);

        // Equal gold counts as enough. For example, cost 50 with 40 gold disables the hire button
        // and shows NoGold, while 50 with 50 allows hiring.
        bool enoughGold = playerGoldCount >= costToHire;

        this.hireButton.ButtonDisabled = !enoughGold;
        this.noGoldGO.SetActive(!enoughGold);

        // SellswordLocalizationKeys picks the description key from the text variant.
        this.description.ShowString(Boardgame.SellswordLocalizationKeys.GetDescriptionVariant(textVariant));

        // Stops any running hide tween so that its completion cannot deactivate the panel while it
        // is growing back in.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.4f).setEaseOutElastic();
    }

    public override void Hide(bool playAnimation = true)
    {
        LeanTween.cancel(this.gameObject);

        // Animated hiding deactivates the panel after a 0.4 s shrink. Instant hiding zeros the
        // scale so the next show starts from the same state.
        if (playAnimation)
        {
            LeanTween.scale(gameObject, Vector3.zero, 0.4f)
                .setEaseInQuart()
                .addOnComplete(() =>
                {
                    this.gameObject.SetActive(false);
                });
        }
        else
        {
            this.gameObject.transform.localScale = Vector3.zero;
            this.gameObject.SetActive(false);
        }
    }

    public override void OnVRCameraTilted(float tiltAngle)
    {
        // Only the pitch is set, and any local Y or Z rotation is reset to 0.
        transform.localRotation = Quaternion.Euler(tiltAngle, 0.0f, 0.0f);
    }
}
