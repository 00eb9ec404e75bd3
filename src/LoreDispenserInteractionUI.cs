/*
 * Shows a floating dialogue panel above a lore dispenser piece on the board. Init must run first:
 * it finds the exit button and three localized text fields by their child paths, caches the game
 * context and binds the caller's cancel action to the exit button. OnInteractionStarted places the
 * panel above the piece's tile, shows the exit button only to the interacting player, fills in the
 * text based on the piece id and scales the panel in. Hide scales the panel out and deactivates
 * it. OnVRCameraTilted pitches the panel to match the camera tilt.
 */
using System;
using UnityEngine;
using Fidelity.UnityMisc;

public class LoreDispenserInteractionUI : LoreDispenserInteractionUIBase
{
    private Boardgame.GameContext gameContext;

    /// <summary>
    /// The child paths are resolved relative to this transform in Init, so renaming objects in the
    /// prefab hierarchy breaks the lookups.
    /// </summary>
    private const string pathExitButton = "ShopBG/ExitButton";
    private ClickableButton exitButton;
    private GameObject exitButtonGO;

    private const string pathNameLabel = "NpcName";
    private Fidelity.Localization.LocalizedText nameLabel;

    private const string pathNameSubtitle = "NpcSubtitle";
    private Fidelity.Localization.LocalizedText subtitleLabel;

    private const string pathDialogue = "Dialogue";
    private Fidelity.Localization.LocalizedText dialogue;

    /// <summary>
    /// Added to the tile position so that the panel sits 10 units above it.
    /// </summary>
    private Vector3 heightOffset = new Vector3(0.0f, 10.0f, 0.0f);

    public override void Init(Boardgame.GameContext gameContext, Action cancelInteraction)
    {
        this.gameContext = gameContext;

        Transform baseTransform = this.transform;

        // The components are looked up only here, so every other method depends on Init having
        // already run.
        this.exitButton = baseTransform.ComponentOnChild<ClickableButton>(LoreDispenserInteractionUI.pathExitButton);
        this.exitButtonGO = exitButton.gameObject;

        this.nameLabel = baseTransform.ComponentOnChild<Fidelity.Localization.LocalizedText>(LoreDispenserInteractionUI.pathNameLabel);
        this.subtitleLabel = baseTransform.ComponentOnChild<Fidelity.Localization.LocalizedText>(LoreDispenserInteractionUI.pathNameSubtitle);
        this.dialogue = baseTransform.ComponentOnChild<Fidelity.Localization.LocalizedText>(LoreDispenserInteractionUI.pathDialogue);

        this.exitButton.InitButton(0, "CANCEL", cancelInteraction, false);
    }

    public override void OnInteractionStarted(int textVariant, Boardgame.LoreDispenser loreDispenser, PlayerId currentTradingPlayerId)
    {
        // The piece's gridPos.min tile is used as the anchor for the panel.
        this.transform.position = this.gameContext.boardModel.GetLocalPosForTile(loreDispenser.MyPiece.gridPos.min) + heightOffset;
        this.gameObject.SetActive(true);
        // Players who are not interacting still see the panel but get no exit button.
        this.exitButtonGO.SetActive(PlayerHub.MyPlayerID == currentTradingPlayerId);

        // Only the Cleepto sarcophagus has text keys. For any other id the labels keep whatever
        // they showed last. For example, textVariant 2 selects the key ending in LoreDump02.
        switch (loreDispenser.MyPiece.boardPieceId)
        {
            case DataKeys.BoardPieceId.LoreDispenserBlackSarcophagusCleepto:
                this.dialogue.ShowString("Ui/levelLoreDispenser/CryptCleepto/LoreDump0" + textVariant.ToString());
                this.nameLabel.ShowString("Ui/levelLoreDispenser/CryptCleeptoNameVR");
                this.subtitleLabel.ShowString("Ui/levelLoreDispenser/CryptCleeptoSubTitle");
                break;

            default:
                break;

        }

        // Cancelling first stops a hide tween that is still running; otherwise its completion
        // callback would deactivate the panel partway through showing it.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.4f).setEaseOutElastic();
    }

    public override void Hide(bool playAnimation = true)
    {
        LeanTween.cancel(this.gameObject);

        // The animated path deactivates the panel after the 0.4 s shrink finishes. The instant
        // path sets the scale to zero by hand so that the next show grows from zero in the same
        // way.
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
        // This sets only the pitch and replaces any local Y or Z rotation with 0.
        transform.localRotation = Quaternion.Euler(tiltAngle, 0.0f, 0.0f);
    }
}
