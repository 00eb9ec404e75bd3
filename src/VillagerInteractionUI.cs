/*
 * Shows a floating dialogue panel above a villager piece. Init must run first: it finds the exit
 * and accept buttons, a name label and a dialogue text by child path, and binds the cancel and
 * finalize actions. OnInteractionStarted places the panel above the piece's tile, shows both
 * buttons only to the interacting player, picks name and dialogue keys from the villager's piece
 * id and scales the panel in. Hide scales the panel out and deactivates it, and OnVRCameraTilted
 * pitches it to the camera tilt.
 */
using System;
using UnityEngine;
using Fidelity.UnityMisc;

public class VillagerInteractionUI : VillagerInteractionUIBase
{
    private Boardgame.GameContext gameContext;

    private const string pathExitButton = "ShopBG/ExitButton";
    private ClickableButton exitButton;
    private GameObject exitButtonGO;

    /// <summary>
    /// Points at the HireButton child, the same path the sellsword panel uses. Here it is stored as
    /// acceptButton.
    /// </summary>
    private const string pathHireButton = "ShopBG/HireButton";
    private ClickableButton acceptButton;
    private GameObject hireButtonGO;

    private const string pathNameLabel = "NpcName";
    private Fidelity.Localization.LocalizedText nameLabel;

    /// <summary>
    /// The dialogue text is read from the child named Description.
    /// </summary>
    private const string pathDialogue = "Description";
    private Fidelity.Localization.LocalizedText dialogue;

    /// <summary>
    /// Added to the tile position to raise the panel 10 units.
    /// </summary>
    private Vector3 heightOffset = new Vector3(0.0f, 10.0f, 0.0f);

    public override void Init(Boardgame.GameContext gameContext, Action cancelInteraction, Action finalizeInteraction)
    {
        this.gameContext = gameContext;

        Transform baseTransform = this.transform;

        this.exitButton = baseTransform.ComponentOnChild<ClickableButton>(VillagerInteractionUI.pathExitButton);
        this.exitButtonGO = exitButton.gameObject;

        this.acceptButton = baseTransform.ComponentOnChild<ClickableButton>(VillagerInteractionUI.pathHireButton);
        this.hireButtonGO = acceptButton.gameObject;

        this.nameLabel = baseTransform.ComponentOnChild<Fidelity.Localization.LocalizedText>(VillagerInteractionUI.pathNameLabel);

        this.dialogue = baseTransform.ComponentOnChild<Fidelity.Localization.LocalizedText>(VillagerInteractionUI.pathDialogue);

        this.exitButton.InitButton(0, "CANCEL", cancelInteraction, false);
        // The accept button forwards clicks to the finalize action, labelled FINALIZE.
        this.acceptButton.InitButton(0, "FINALIZE", finalizeInteraction, false);
    }

    public override void OnInteractionStarted(int textVariant, Boardgame.Villager villager, PlayerId currentTradingPlayerId)
    {
        // The piece's gridPos.min tile is used as the anchor.
        this.transform.position = this.gameContext.boardModel.GetLocalPosForTile(villager.MyPiece.gridPos.min) + heightOffset;
        this.gameObject.SetActive(true);
        // Both buttons appear only for the player doing the interaction.
        this.exitButtonGO.SetActive(PlayerHub.MyPlayerID == currentTradingPlayerId);
        this.hireButtonGO.SetActive(PlayerHub.MyPlayerID == currentTradingPlayerId);

        // Only the female and male town villagers have keys. For any other id, the name and
        // dialogue keep whatever they showed last. For example, a male villager with textVariant 1
        // uses the key ending GreetingInfoTakeThis01.
        switch (villager.MyPiece.boardPieceId)
        {
            case DataKeys.BoardPieceId.VillagerFemaleTown:
                this.dialogue.ShowString("Ui/levelVillager/Female/GreetingInfoTakeThis0" + textVariant.ToString());
                this.nameLabel.ShowString("Ui/levelVillager/villagerFemaleName");
                break;
            case DataKeys.BoardPieceId.VillagerMaleTown:
                this.dialogue.ShowString("Ui/levelVillager/Male/GreetingInfoTakeThis0" + textVariant.ToString());
                this.nameLabel.ShowString("Ui/levelVillager/villagerMaleName");
                break;
            default:
                break;
        }

        // Cancelling first stops an unfinished hide tween whose completion would otherwise
        // deactivate the panel during the show.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.4f).setEaseOutElastic();
    }

    public override void Hide(bool playAnimation = true)
    {
        LeanTween.cancel(this.gameObject);

        // Animated hiding deactivates the panel only after the 0.4 s shrink finishes. The instant
        // path sets the scale to zero so the next show grows from zero.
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
        // Sets only the pitch, replacing any local Y or Z rotation with 0.
        transform.localRotation = Quaternion.Euler(tiltAngle, 0.0f, 0.0f);
    }
}
