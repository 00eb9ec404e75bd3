/*
 * Drives the world-space overlay for trading a card with a beggar NPC. Init finds each child
 * element by path, binds the cancel and finalize callbacks, and builds one reward card that every
 * trade reuses. Init must run before the other methods, because they all read the fields it sets.
 * OnInteractionStarted places the overlay and pops it in, OnInteractionProgress switches between
 * the offer state and the accepted state, and Hide shrinks it away. Trade controls appear only
 * when the local player is the one trading, while the side dialogue is shown to everyone.
 */
using Boardgame;
using Boardgame.Cards;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using UnityEngine;

/// <summary>
/// UI for the Beggar interaction. Shows as an overlay with some left and right hand specific things.
/// </summary>
public class BeggarInteractionUI : BeggarInteractionUIBase
{
    public Transform cardSlotRequestedAnchor;
    public GameObject cardSlotRequestedAnchorGO;
    public GameObject cardSlotVisuals;

    private GameContext gameContext;

    private LocalizedText dialogueSide;
    private LocalizedText dialogueCentered;

    private ClickableButton exitButton;
    private ClickableButton confirmButton;
    private GameObject exitButtonGO;
    private GameObject confirmButtonGO;

    private GameObject cardReceivedLabel;

    private Card rewardCard;

    /// <summary>
    /// OnInteractionStarted adds this to the tile position, which lifts the overlay 10 units on Y.
    /// </summary>
    private Vector3 heightOffset = new Vector3(0f, 10f, 0f);

    private const string pathExitButton = "ShopBG/ExitButton";
    private const string pathConfirmButton = "ShopBG/ConfirmButton";
    private const string pathCardSlotRequestedAnchor = "ShopBG/CardSlotTradeAnchor";
    private const string pathCardSlotVisuals = "ShopBG/TradeBox";
    private const string pathDialogueSide = "DialogueSide";
    private const string pathDialogueCentered = "DialogueCentered";
    private const string pathCardReceivedLabel = "ShopBG/CardReceivedLabel";
    private const string pathRewardCardAnchor = "ShopBG/RewardCardAnchor";

    /// <summary>
    /// The main part of the init. Assigns stuff in code that should be assigned in the editor but can't because they are additively loaded
    /// </summary>
    public override void Init(GameContext gameContext, System.Action cancelInteraction, System.Action finalizeInteraction)
    {
        this.gameContext = gameContext;
        
        Transform parent = transform;

        // The paths are relative to this object, and the overlay hierarchy must contain each named
        // child.
        exitButton = Find.ComponentOnChild<ClickableButton>(parent, pathExitButton);
        exitButtonGO = exitButton.gameObject;
        confirmButton = Find.ComponentOnChild<ClickableButton>(parent, pathConfirmButton);
        confirmButtonGO = confirmButton.gameObject;

        // Bind interactions
        exitButton.InitButton(0, "CANCEL", cancelInteraction, false);
        confirmButton.InitButton(0, "FINALIZE", finalizeInteraction, false);

        cardSlotRequestedAnchor = Find.ChildByName(parent, pathCardSlotRequestedAnchor).transform;
        cardSlotRequestedAnchorGO = cardSlotRequestedAnchor.gameObject;
        cardSlotVisuals = Find.ChildByName(parent, pathCardSlotVisuals);
        
        // Load dialogues
        dialogueSide = Find.ComponentOnChild<LocalizedText>(parent, pathDialogueSide);
        dialogueCentered = Find.ComponentOnChild<LocalizedText>(parent, pathDialogueCentered);
        
        //Load reward card
        cardReceivedLabel = Find.ChildByName(parent, pathCardReceivedLabel);
        cardReceivedLabel.SetActive(false);
        Transform rewardCardAnchorTransform = Find.ComponentOnChild<Transform>(parent, pathRewardCardAnchor);
        // The card is created once here and reused for each trade; OnInteractionProgress only
        // changes its ability and whether it is visible.
        GameObject rewardCardVisual = Instantiate(CommonRegistry.Instance.cardPrefab, rewardCardAnchorTransform);
        rewardCardVisual.transform.localPosition = Vector3.zero; // * Careful: It looks like the rewardCardAnchor has a parent with an offset, so we have to reset position
        rewardCard = Card.BuildNpcUiCard(rewardCardVisual);
        
        // The card starts hidden so that no reward shows until a trade is accepted.
        rewardCard.GameObject.SetActive(false);
    }

    public override void OnInteractionStarted(Boardgame.Beggar beggar, PlayerId currentTradingPlayerId, int textVariant)
    {
        // Only the trading local player gets the exit button and the card slot visuals; onlookers
        // see just the dialogue and the requested-card anchor.
        bool isMe = PlayerHub.MyPlayerID == currentTradingPlayerId;

        // The overlay is anchored at the lower corner (min) of the beggar's grid footprint, then
        // raised by heightOffset.
        transform.position = gameContext.boardModel.GetLocalPosForTile(beggar.MyPiece.gridPos.min) + heightOffset;

        this.gameObject.SetActive(true);
        exitButtonGO.SetActive(isMe);
        // The confirm button stays hidden until OnInteractionProgress reports an accepted trade.
        confirmButtonGO.SetActive(false);
        cardSlotRequestedAnchorGO.SetActive(true);
        
        // Make the scaling nice and slow to avoid a deer in the headlights look
        LeanTween.cancel(this.gameObject);
        // The cancel just above stops a running Hide tween, whose completion callback would
        // otherwise deactivate the overlay that was just shown.
        LeanTween.scale(this.gameObject, Vector3.one, 0.4f).setEaseOutElastic();
        
        rewardCard.GameObject.SetActive(false);
        cardReceivedLabel.SetActive(false);

        cardSlotVisuals.SetActive(isMe);

        dialogueSide.gameObject.SetActive(true);
        // Only the side dialogue is used. Its key adds textVariant to a fixed prefix, so variant 2
        // gives "Ui/levelBeggar/TradeInfo02".
        dialogueCentered.gameObject.SetActive(false);

        // Set dialogue
        dialogueSide.ShowString("Ui/levelBeggar/TradeInfo0" + textVariant);
    }

    /// <summary>
    /// With playAnimation, the overlay shrinks to zero over 0.4 s and is deactivated when the tween
    /// completes. Without it, scale and active state are reset at once. Any running tween is
    /// cancelled first, so a show animation can't scale the overlay back up.
    /// </summary>
    public override void Hide(bool playAnimation = true)
    {
        // Smooth scale back to zero and disable when reached
        LeanTween.cancel(gameObject);

        if (playAnimation)
        {
            LeanTween.scale(gameObject, Vector3.zero, 0.4f).setEaseInQuart().addOnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }
        else
        {
            // Zero scale matches the end state of the animated path, so the next show grows from
            // nothing.
            gameObject.transform.localScale = Vector3.zero;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// stringID holds localization keys that are joined into one dialogue, and tradeAccepted
    /// switches the layout between offer and result.
    /// </summary>
    public override void OnInteractionProgress(PlayerId currentTradingPlayerId, DataKeys.AbilityKey reward,
                                               string[] stringID, bool tradeAccepted)
    {
        bool isMe = PlayerHub.MyPlayerID == currentTradingPlayerId;

        // Before acceptance the trader sees the card slot and the exit button; after acceptance
        // they see only confirm. The requested-card anchor hides for everyone once the trade is
        // accepted.
        cardSlotVisuals.SetActive(isMe && !tradeAccepted);
        exitButtonGO.SetActive(isMe && !tradeAccepted);
        confirmButtonGO.SetActive(isMe && tradeAccepted);
        cardSlotRequestedAnchorGO.SetActive(!tradeAccepted);

        // Buildup text from array of concatenation points.
        string text = string.Empty;
        // Each key is localized and the results are joined by newlines, so two keys give the first
        // text, a line break, then the second. An empty array leaves the text empty.
        for (int i = 0; i < stringID.Length; i++)
        {
            if (i > 0)
            {
                text += "\n" + Locale.Instance.GetString(stringID[i]);
            }
            else
            {
                text = Locale.Instance.GetString(stringID[i]);
            }
        }

        dialogueSide.ShowRawText(text);

        if (tradeAccepted)
        {
            // The reward ability is applied only on acceptance. Otherwise the card keeps its
            // previous ability and is hidden just below.
            rewardCard.SetAbility(new Boardgame.BoardEntities.Inventory.Item { abilityKey = reward }, gameContext.cardCategoryProvider.GetCardCategory(reward));
        }

        rewardCard.GameObject.SetActive(tradeAccepted);
        cardReceivedLabel.SetActive(tradeAccepted);
    }

    public override Transform GetCardTradeTransform()
    {
        return cardSlotRequestedAnchor;
    }

    public override void OnVRCameraTilted(float tiltAngle)
    {
        // This replaces the whole local rotation with a pitch of tiltAngle degrees and no yaw or
        // roll.
        transform.localRotation = Quaternion.Euler(tiltAngle, 0, 0);
    }
}
