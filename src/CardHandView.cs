/*
 * Lays out and animates the player's card hand as a fan that follows a hand, the camera or
 * nothing. ChangeCards, called directly or after the Flip transition coroutine, rebuilds the hand:
 * it reuses pooled CardHolder entries, computes slot poses in CalculateMovableElements, then
 * places each card on its slot or on the centre slot for a fan-out. Tick, called from outside,
 * eases each card toward its slot or toward a selected or split pose, using one shared lerpTime
 * that restarts whenever the selection or the hand changes. Touch callbacks set per-holder flags,
 * which CheckIfAnythingTouchedOrGrabbed combines into anyCardSelected and anyCardGrabbed.
 * Initialize must run before cards are shown, since it fetches the prefab, the hero buttons and
 * the view helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using Boardgame.Haptic;
using Boardgame.Networking;
using Boardgame.Ui;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using TMPro;
using UnityEngine;
using Grabbable = Prototyping.Grabbable;

public class CardHandView : MonoBehaviour {
    public enum CardHandAnimation {
        Fan,
        Flip,
        None,
    }

    public enum Display {
        LeftHand,
        RightHand,
        Camera,
        None,
    }

    /// <summary>
    /// Handed to Card.BuildCardOnHand for every pooled card that EnsureCardHolderCapacity creates.
    /// </summary>
    public delegate Grabbable OnGrabCard(Card card);

    public Transform cardTrashTransform;
    public Transform heroSelectTransform;
    public Transform heroTurnMarkerTransform;
    public Transform menuButtonTransform;
    public Transform actionPointsTransform;

    /// <summary>
    /// True from ChangeCards until the next ResetCardHand; EnableTrashingCard reads it to decide
    /// whether the trash area appears.
    /// </summary>
    public bool IsShowing { get; private set; }

    /// <summary>
    /// SetUpHeroSelectionButtons sets this to true only when there are two or more pieces;
    /// ChangeCards then shows the hero buttons and refreshes their state.
    /// </summary>
    public bool shouldShowCharacterSelect;
    /// <summary>
    /// Per-card spacing, interpolated from maxCardSpace for an empty hand to minCardSpace for a
    /// full one, so cards move closer together as the hand fills.
    /// </summary>
    [SerializeField]
    float minCardSpace;
    [SerializeField]
    float maxCardSpace;
    /// <summary>
    /// Gap inserted between card categories; it grows from minEmptySpace to maxEmptySpace as the
    /// hand fills.
    /// </summary>
    [SerializeField]
    float minEmptySpace;
    [SerializeField]
    float maxEmptySpace;
    /// <summary>
    /// Fan shape: cards tilt from cardAngleZ at the left end to -cardAngleZ at the right and rise
    /// along a sine arc scaled by cardFanOffsetY, and both effects are scaled by how full the hand
    /// is.
    /// </summary>
    [SerializeField]
    float cardFanOffsetY;
    [SerializeField]
    float cardAngleZ;
    [SerializeField]
    float cardAngleY;
    /// <summary>
    /// While a card is selected, this curve is sampled at each other card's signed relative
    /// distance from it and multiplied by fanSplitMultiplier to push that card sideways.
    /// </summary>
    [SerializeField]
    AnimationCurve cardSplitCurve;
    [SerializeField]
    float fanSplitMultiplier;
    /// <summary>
    /// How fast lerpTime grows per second; it also sets the Flip wait of 1 / cardMoveSpeed seconds
    /// plus WaitTimeAfterTransition.
    /// </summary>
    [SerializeField]
    float cardMoveSpeed;
    [SerializeField]
    GameObject infoBox;
    [SerializeField]
    TextMeshPro handSizeText;
    [SerializeField]
    TextMeshPro moneyText;
    [SerializeField]
    TextMeshPro APText;
    [SerializeField]
    ActionPoint3dUI[] APList;
    [SerializeField]
    ActionPoint3dUI corruptionAP;

    /// <summary>
    /// Scale multiplier for the selected hero button; each frame Tick lerps every button toward its
    /// target using ScaleAnimationFactor * deltaTime as the fraction.
    /// </summary>
    [SerializeField]
    float selectedScaleFactor;
    const float ScaleAnimationFactor = 10;

    public CardViewConfig config;
    [SerializeField]
    CardManaUI cardManaUI;
    [SerializeField]
    GameObject cardTrashX;
    public ClickableButton showHandMenuButton;

    Vector3 originalLocalScale;
    Vector3 selectedLocalScale;

    /// <summary>
    /// Depth gap between neighbouring cards while they are stacked during the Flip transition.
    /// </summary>
    const float CardStackStepDistance = 0.1f;
    const float WaitTimeAfterTransition = 0.1f;

    Transform cameraTransform;
    GameObject cardPrefab;
    Transform followTransform;
    ViewHelper viewHelper;
    /// <summary>
    /// Interpolation fraction shared by all cards. It is reset to 0 when the hand is rebuilt or the
    /// selected index changes, and Lerp and Slerp clamp it once it passes 1.
    /// </summary>
    float lerpTime;
    /// <summary>
    /// Number of cards in the current hand; cardHolders can hold more pooled entries than this.
    /// </summary>
    int numCards;

    bool trashCardIsAllowed = true;
    /// <summary>
    /// -1 means no card is selected; previousSelectedCardIndex lets Tick notice a change once.
    /// </summary>
    int selectedCardIndex = -1;
    int previousSelectedCardIndex = -1;
    /// <summary>
    /// OR of every holder's isSelected and isGrabbed, recomputed by CheckIfAnythingTouchedOrGrabbed
    /// after each flag change.
    /// </summary>
    bool anyCardSelected = false;
    bool anyCardGrabbed = false;
    const float HeroButtonsZShift = -0.2f;

    IEnumerator flipAnimationCoroutine;
    CardHandHeroButton[] heroSelectionButtons;

    ICardCategoryProvider cardCategoryProvider;
    Piece currentPiece;
    OnGrabCard onGrab;
    int selectedHeroIndex = 0;
    
    /// <summary>
    /// Pooled pair of a card and a separate empty slot object; the slot's local pose is the target
    /// the card eases toward, and show decides whether Tick activates the card.
    /// </summary>
    class CardHolder {
        public Card card;
        public GameObject cardSlot;
        public bool isGrabbed;
        public bool isSelected;
        public bool show;
    }

    List<CardHolder> cardHolders = new List<CardHolder>();

    /// <summary>
    /// The X marker and the trash collider exclude each other: showing the X turns the collider
    /// off. The trash area itself is shown only when trashing is allowed and the hand is showing.
    /// </summary>
    public void EnableTrashingCard(bool flag, bool showWithX = false) {
        this.trashCardIsAllowed = flag;
        this.cardTrashX.SetActive(showWithX);
        this.cardTrashTransform.GetComponent<BoxCollider>().enabled = !showWithX;

        if (flag && this.IsShowing) {
            this.cardTrashTransform.gameObject.SetActive(true);
        } else {
            this.cardTrashTransform.gameObject.SetActive(false);
        }
    }

    public void Reparent(Transform cameraTransform) {
        this.cameraTransform = cameraTransform;
    }

    /// <summary>
    /// Returns the first grabbed card's transform, or this view's transform when no card is
    /// grabbed.
    /// </summary>
    public Transform GrabbedCardPositionInHand {
        get {
            foreach (var cardHolder in this.cardHolders) {
                if (cardHolder.isGrabbed) {
                    return cardHolder.card.Transform;
                }
            }

            return this.transform;
        }
    }

    /// <summary>
    /// Only the first numCards holders are included, so pooled cards that are not in use are left
    /// out.
    /// </summary>
    public Grabbable[] GetCardGrabbables() {
        var grabbables = new Grabbable[numCards];

        for (int i = 0; i < numCards; i++) {
            grabbables[i] = cardHolders[i].card.Grabbable;
        }

        return grabbables;
    }

    /// <summary>
    /// The hero button scale is read from the first button, so at least one CardHandHeroButton,
    /// active or not, must exist under heroSelectTransform.
    /// </summary>
    public void Initialize(Transform cameraTransform, OnGrabCard onGrab, ICardCategoryProvider cardCategoryProvider) {
        this.cardCategoryProvider = cardCategoryProvider;
        this.onGrab = onGrab;
        this.Reparent(cameraTransform);

        cardPrefab = CommonRegistry.Instance.cardPrefab;
        heroSelectionButtons =
            heroSelectTransform.GetComponentsInChildren<CardHandHeroButton>(true);
        originalLocalScale = heroSelectionButtons[0].transform.localScale;
        selectedLocalScale = originalLocalScale * selectedScaleFactor;
        infoBox.SetActive(false);
        IsShowing = false;
        // ps5Manager is created only here and only in this mode; each later use checks the same
        // flag first.
        if (MotherbrainGlobalVars.IsRunningOnPresto) {
            ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
        }

        viewHelper = new ViewHelper(transform);
    }

    /// <summary>
    /// Grows the pool until it holds size entries and never shrinks it. Each new card starts
    /// inactive and gets its own empty CardFan_n object as its target slot, and its pool position
    /// is the index passed to the card.
    /// </summary>
    private void EnsureCardHolderCapacity(int size) {
        while (cardHolders.Count < size) {
            CardHolder cardHolder = new CardHolder();

            int cardSlotIndex = cardHolders.Count;

            var rawCardObject = Instantiate(cardPrefab, this.transform);
            var card = Card.BuildCardOnHand(rawCardObject, cardSlotIndex, onGrab);

            // A touch selects the card only while nothing is grabbed; any other change clears this
            // holder's selection. The flags are then recombined so that Tick and the trigger
            // feedback see the new state.
            card.Grabbable.OnLocalTouchStatusChanged += (who, handId, isLocalTouched) => {
                if (isLocalTouched && !anyCardGrabbed) {
                    SetSelectedCardIndex(card.indexInHand);
                    cardHolder.isSelected = true;
                }
                else {
                    cardHolder.isSelected = false;
                }

                CheckIfAnythingTouchedOrGrabbed();

                // While a card is selected, the touching hand is remembered for hover audio. When
                // nothing is selected or grabbed, the remembered hand is reset to Invalid and the
                // triggers are updated with the cleared state.
                if(MotherbrainGlobalVars.IsRunningOnPresto) {
                    if(anyCardSelected) {
                        handTypeTouchingCard = handId.HandType;
                        ps5Manager.UseAdaptiveTriggers(handId.HandType, anyCardSelected, HapticId.CardFeedback, AdaptiveTriggerType.CardPickup);
                    } else if(anyCardGrabbed == false) {
                        handTypeTouchingCard = HandType.Invalid;
                        ps5Manager.UseAdaptiveTriggers(handId.HandType, anyCardSelected, HapticId.CardFeedback, AdaptiveTriggerType.CardPickup);
                    }
                }

            };

            rawCardObject.SetActive(false);
            cardHolder.card = card;
            cardHolder.show = false;
            var cardFan = new GameObject(string.Format("CardFan_{0}", cardSlotIndex));
            cardFan.transform.parent = transform;
            cardHolder.cardSlot = cardFan;
            cardHolders.Add(cardHolder);
        }
    }

    /// <summary>
    /// Tick compares these two fields so that hover audio plays and the lerp restarts once per
    /// change.
    /// </summary>
    public void SetSelectedCardIndex(int index) {
        previousSelectedCardIndex = selectedCardIndex;
        selectedCardIndex = index;
    }

    /// <summary>
    /// Clears the selection, grows the pool so the index exists, and marks as grabbed only the
    /// holders whose indexInHand equals index.
    /// </summary>
    public void SetGrabbedCardIndex(int index) {
        selectedCardIndex = -1;
        EnsureCardHolderCapacity(index + 1);
        foreach (var cardHolder in cardHolders) {
            if(cardHolder.card.indexInHand == index) {
                cardHolder.isGrabbed = true;
            }
            else {
                cardHolder.isGrabbed = false;
            }
        }
        CheckIfAnythingTouchedOrGrabbed();
    }

    HandType handTypeTouchingCard;

    public Card GetCardByIndex(int index) {
        return this.cardHolders[index].card;
    }

    /// <summary>
    /// Does nothing until ChangeCards sets a follow target, so with Display.None the hand stays
    /// still.
    /// </summary>
    public void Tick() {
        if (followTransform == null) {
            return;
        }

        viewHelper.UpdateTransformWhileActive();

        // A change of selection plays hover audio for the touching hand and restarts the shared
        // lerp, so every card eases from wherever it currently is.
        if (selectedCardIndex != previousSelectedCardIndex) {
            var activeHand = HapticHandConverter.GetHapticHand(handTypeTouchingCard);
            MotherbrainAudio.OnCardHover(transform, activeHand);

            previousSelectedCardIndex = selectedCardIndex;
            lerpTime = 0;
        }

        var deltaTime = Time.deltaTime;
        // After a reset to 0 with a cardMoveSpeed of 4, for example, the fraction reaches 1 after
        // a quarter second, and from then on cards sit exactly on their targets.
        this.lerpTime += deltaTime * this.cardMoveSpeed;

        for (int i = 0; i < this.cardHolders.Count; i++) {
            var cardHolder = this.cardHolders[i];
            var card = cardHolder.card;
            // Each frame the card's activation follows show, and hidden cards skip the pose
            // update.
            card.GameObject.SetActive(cardHolder.show);
            card.ShowUI(!cardHolder.isGrabbed);
            if (card.GameObject.activeInHierarchy == false) {
                continue;
            }

            var targetCardSlot = cardHolder.cardSlot.transform;
            var cardTransform = card.Transform;

            cardTransform.localRotation = Quaternion.Slerp(cardTransform.localRotation, targetCardSlot.localRotation, this.lerpTime);

            var targetPosition = 0f;

            if (anyCardSelected == false) {
                cardTransform.localPosition = Vector3.Lerp(cardTransform.localPosition, targetCardSlot.localPosition, this.lerpTime);
                card.ShowAsSelected(false);
            }
            else {
                // Signed distance from the selected card as a fraction of the hand. With 5 cards
                // and card 2 selected, card 0 gets -0.4 and card 4 gets 0.4, so the curve can push
                // neighbours apart on both sides.
                targetPosition = (float)(i - this.selectedCardIndex) / this.numCards;
                var fanSplitAmount = this.cardSplitCurve.Evaluate(targetPosition) * this.fanSplitMultiplier;

                var fanningCardPosition = targetCardSlot.localPosition + this.transform.InverseTransformDirection(targetCardSlot.right) * fanSplitAmount;
                // The selected card lifts 0.25 units along the slot's backward direction,
                // converted into this view's local space.
                var selectedCardPosition = targetCardSlot.localPosition + this.transform.InverseTransformDirection(-targetCardSlot.forward) * 0.25f;

                if (cardHolder.isSelected && !cardHolder.isGrabbed) {
                    cardTransform.localPosition = Vector3.Lerp(cardTransform.localPosition, selectedCardPosition, this.lerpTime);
                    card.ShowAsSelected(true);
                }
                else {
                    cardTransform.localPosition = Vector3.Lerp(cardTransform.localPosition, fanningCardPosition, this.lerpTime);
                    card.ShowAsSelected(false);
                }
            }
        }

        // The hero buttons scale toward the selected or normal size whether or not any cards are
        // shown.
        for (int i = 0; i < heroSelectionButtons.Length; i++) {
            Vector3 target = i == selectedHeroIndex ? selectedLocalScale : originalLocalScale;
            heroSelectionButtons[i].transform.localScale =
                Vector3.Lerp(heroSelectionButtons[i].transform.localScale, target,
                    ScaleAnimationFactor * deltaTime);
        }
    }

    /// <summary>
    /// Fan rebuilds at once, with the cards spreading out from the centre slot. Flip first runs
    /// TransitionOut and replaces any flip already running. Any other value rebuilds with each card
    /// placed straight on its slot.
    /// </summary>
    public void Show(Display displayMode, CardHandController.SortedCardHandItems sortedItems, CardHandAnimation animationType, Piece piece, bool isOnboarding, bool isInTurn = true) {
        switch (animationType) {
            case CardHandAnimation.Fan:
                ChangeCards(displayMode, sortedItems, true, piece, isOnboarding, isInTurn);
                break;
            case CardHandAnimation.Flip:
                if (flipAnimationCoroutine != null) {
                    StopFlipAnimationCoroutine();
                }

                flipAnimationCoroutine = TransitionOut(displayMode, sortedItems, piece, isOnboarding, isInTurn);
                StartFlipAnimationCoroutine();
                break;
            default:
                ChangeCards(displayMode, sortedItems, false, piece, isOnboarding, isInTurn);
                break;
        }
    }

    /// <summary>
    /// Moves every slot onto a stack at the centre card's position, turned 180 degrees about Y, so
    /// the cards ease into the stack over the next Tick calls. After one full lerp plus
    /// WaitTimeAfterTransition it rebuilds the hand with a fan, but only while
    /// flipAnimationCoroutine is still set.
    /// </summary>
    private IEnumerator TransitionOut(Display displayMode, CardHandController.SortedCardHandItems sortedItems, Piece piece, bool isOnboarding, bool isInTurn = true) {
        var centerCardIndex = this.numCards / 2;
        this.lerpTime = 0;
        if (this.numCards > 0) {
            var cardPosition = this.cardHolders[centerCardIndex].cardSlot.transform.localPosition;
            var flipTargetRotation = Quaternion.Euler(0, -180, 0);

            for (int i = 0; i < this.numCards; i++) {
                var cardT = this.cardHolders[i].card.Transform;
                var originalPosition = cardT.position;
                var originalRotation = cardT.rotation;

                // Because i - numCards is negative, slot i lands (numCards - i) * 0.1 units along
                // +Z from the centre: with 3 cards, slots 0, 1 and 2 sit at 0.3, 0.2 and 0.1.
                this.cardHolders[i].cardSlot.transform.SetLocalPositionAndRotation(cardPosition - (i - this.numCards) * CardStackStepDistance * Vector3.forward, flipTargetRotation);
                cardT.SetPositionAndRotation(originalPosition, originalRotation);
            }

            // 1 / cardMoveSpeed is the time lerpTime needs to climb from the 0 set above to 1.
            yield return new WaitForSeconds(1 / this.cardMoveSpeed + WaitTimeAfterTransition);
        }

        if (flipAnimationCoroutine != null) {
            ChangeCards(displayMode, sortedItems, true, piece, isOnboarding, isInTurn);
        }

        flipAnimationCoroutine = null;
    }


    /// <summary>
    /// Rebuilds the whole hand from the sorted items. The slots are laid out before cards are
    /// placed, because cards copy slot poses. Without a piece, the gold amount is shown as zero,
    /// which hides it.
    /// </summary>
    public void ChangeCards(Display displayMode, CardHandController.SortedCardHandItems sortedItems, bool doFanAnimation, Piece piece, bool isOnboarding, bool isInTurn = true) {
        // Hides every pooled card and side widget first; the rest of this method re-enables what
        // the new state needs.
        this.ResetCardHand();

        this.currentPiece = piece;

        // Without a piece, the layout assumes room for 10 cards.
        var maxNumberOfCards = piece != null ? piece.inventory.MaxNumberOfCards : 10;
        numCards = sortedItems.Count;
        lerpTime = 0;
        this.EnsureCardHolderCapacity(numCards);
        this.CalculateMovableElements(displayMode, sortedItems, maxNumberOfCards);

        if (this.shouldShowCharacterSelect) {
            this.UpdateSelectHeroButtons(this.currentPiece);
        }

        var centerCardIndex = numCards / 2; // middle of the hand, not necessarily middle of the deck
        for (var i = 0; i < numCards; i++) {
            var card = cardHolders[i].card;
            this.cardHolders[i].show = true;
            var itemData = sortedItems.GetInventoryItem(i);
            card.SetAbility(itemData, this.cardCategoryProvider.GetCardCategory(itemData.abilityKey), piece);

            // In multiplayer with two heroes, cards never appear inactive; otherwise they appear
            // inactive when it is not this player's turn.
            if(GameHub.GetGameMode == GameHub.GameMode.Multiplayer && GameHub.ControlType == LevelSequence.ControlType.TwoHeroes ) {
                card.ShowAsInActive(false);
            }
            else {
                card.ShowAsInActive(!isInTurn);
            }

            // For the fan, every card starts on the centre slot and Tick spreads the cards out to
            // their own slots.
            if (doFanAnimation) {
                card.Transform.SetLocalPositionAndRotation(cardHolders[centerCardIndex].cardSlot.transform.localPosition, cardHolders[centerCardIndex].cardSlot.transform.localRotation);
            }
            else {
                card.Transform.SetLocalPositionAndRotation(cardHolders[i].cardSlot.transform.localPosition, cardHolders[i].cardSlot.transform.localRotation);
            }
        }

        cardTrashTransform.gameObject.SetActive(this.trashCardIsAllowed);
        heroSelectTransform.gameObject.SetActive(this.shouldShowCharacterSelect);

        // The count badge appears only from 7 cards on and turns red at or above capacity, for
        // example 10/10.
        if (numCards >= 7) {
            infoBox.SetActive(true);
            handSizeText.text = string.Format("{0}/{1}", numCards, maxNumberOfCards);
            handSizeText.color = Color.black;
            if (numCards >= maxNumberOfCards) {
                handSizeText.color = Color.red;
            }
        }

        actionPointsTransform.localPosition = this.config.actionPointsOffset;
        // The action points use the same visibility flag as the trash area.
        actionPointsTransform.gameObject.SetActive(this.trashCardIsAllowed);

        menuButtonTransform.gameObject.SetActive(!isOnboarding);

        // Chooses the transform that Tick follows and the matching config offsets; the camera uses
        // desktopScale and the hands use scale.
        switch (displayMode) {
            case Display.LeftHand: {
                    this.followTransform =
                        AvatarController.Instance.GetLeftHand(PlayerHub.MyPlayerSlot);
                    var positionOffset = this.config.positionOffsetLeftHand;
                    var rotationOffset = this.config.rotationOffsetLeftHand;

                    viewHelper.UpdateTransformOnShow(followTransform, positionOffset, Quaternion.Euler(rotationOffset), this.config.scale);
                    break;
                }
            case Display.RightHand: {
                    this.followTransform =
                        AvatarController.Instance.GetRightHand(PlayerHub.MyPlayerSlot);
                    var positionOffset = this.config.positionOffsetRightHand;
                    var rotationOffset = this.config.rotationOffsetRightHand;

                    viewHelper.UpdateTransformOnShow(followTransform, positionOffset, Quaternion.Euler(rotationOffset), this.config.scale);
                    break;
                }
            case Display.Camera: {
                    this.followTransform = this.cameraTransform;
                    var positionOffset = this.config.positionOffsetCamera;
                    var rotationOffset = this.config.rotationOffsetCamera;

                    viewHelper.UpdateTransformOnShow(followTransform, positionOffset, Quaternion.Euler(rotationOffset), this.config.desktopScale);
                    break;
                }

            // With no follow target Tick returns early, so the hand keeps its current pose.
            default:
                followTransform = null;
                viewHelper.UpdateTransformOnShow(followTransform, Vector3.zero, Quaternion.Euler(Vector3.zero), 1f);
                break;
        }

        this.IsShowing = true;

        this.ShowGoldAmount(this.currentPiece != null ? this.currentPiece.GetGoldAmount() : 0);

        if (doFanAnimation) {
            MotherbrainAudio.OnCardHandShow(transform);
        }
    }

    /// <summary>
    /// Stops any pending flip first so that it cannot rebuild the hand after the hand is hidden.
    /// </summary>
    public void Hide() {
        StopFlipAnimationCoroutine();
        ResetCardHand();
        MotherbrainAudio.OnCardHandHide(transform);

        if(MotherbrainGlobalVars.IsRunningOnPresto) {
            ps5Manager.UseAdaptiveTriggers(HandType.Invalid, false, HapticId.CardFeedback, AdaptiveTriggerType.CardPickup);
        }
    }

    /// <summary>
    /// Resets the selection indices and hides the cards and all side widgets, but keeps the pool
    /// and the per-holder grab and select flags.
    /// </summary>
    private void ResetCardHand() {
        this.selectedCardIndex = -1;
        this.previousSelectedCardIndex = -1;
        infoBox.SetActive(false);

        foreach (var cardHolder in this.cardHolders) {
            cardHolder.show = false;
            cardHolder.card.GameObject.SetActive(false);
        }

        this.IsShowing = false;

        this.cardManaUI.HideManaPreview();
        cardTrashTransform.gameObject.SetActive(false);
        heroSelectTransform.gameObject.SetActive(false);
        menuButtonTransform.gameObject.SetActive(false);
        actionPointsTransform.gameObject.SetActive(false);
        moneyText.gameObject.SetActive(false);
    }

    private void StartFlipAnimationCoroutine() {
        if (this.flipAnimationCoroutine == null) return;
        StartCoroutine(this.flipAnimationCoroutine);
    }

    private void StopFlipAnimationCoroutine() {
        if (this.flipAnimationCoroutine == null) return;
        StopCoroutine(this.flipAnimationCoroutine);
        this.flipAnimationCoroutine = null;
    }

    /// <summary>
    /// Any amount at or below zero hides the label, although the text is still updated.
    /// </summary>
    public void ShowGoldAmount(int gold) {
        this.moneyText.gameObject.SetActive(gold > 0);
        this.moneyText.text = gold.ToString() + " <sprite=0>";
    }

    public void UpdateManaLevel(float manaLevel) {
        this.cardManaUI.SetManaLevel(manaLevel);
    }

    public void ShowManaPreview(float manaLevel) {
        this.cardManaUI.ShowManaPreview(manaLevel);
    }

    public void HideManaPreview() {
        this.cardManaUI.HideManaPreview();
    }

    public void HideHeroInTurnMarker() {
        heroTurnMarkerTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the marker to that hero button's height while keeping its x and z; pieceIndex must be
    /// a valid button index.
    /// </summary>
    public void SetHeroInTurnMarker(int pieceIndex) {
        var heroLocalPosition = this.heroTurnMarkerTransform.localPosition;
        heroLocalPosition.y = this.heroSelectionButtons[pieceIndex].transform.localPosition.y;
        this.heroTurnMarkerTransform.localPosition = heroLocalPosition;
        heroTurnMarkerTransform.gameObject.SetActive(true);
    }

    void CheckIfAnythingTouchedOrGrabbed() {
        anyCardSelected = false;
        anyCardGrabbed = false;
        foreach (var cardHolder in this.cardHolders) {
            anyCardSelected |= cardHolder.isSelected;
            anyCardGrabbed |= cardHolder.isGrabbed;
        }
    }


    /// <summary>
    /// Lays the slots out from left to right. fillUpFactor is cards divided by capacity: 5 of 10
    /// gives 0.5, so the spacing lies halfway between max and min and the arc and tilt run at half
    /// strength. totalLength covers the cards, the category gaps and both widget offsets, and every
    /// position is centred by subtracting half of it.
    /// </summary>
    void CalculateMovableElements(Display displayMode, CardHandController.SortedCardHandItems inventoryData,
        int maxNumberOfCards) {
        // For RightHand and None the trash sits at the left end and the hero buttons at the right;
        // LeftHand and Camera mirror this, and the starting offset reserves room for whichever
        // widget is on the left.
        var displayOnRight = (displayMode != Display.LeftHand && displayMode != Display.Camera);
        var fillUpFactor = inventoryData.Count / (float)maxNumberOfCards;
        var cardSpace = Mathf.Lerp(maxCardSpace, minCardSpace, fillUpFactor);
        var emptySpace = Mathf.Lerp(minEmptySpace, maxEmptySpace, fillUpFactor);

        var xPositions = new List<float>(inventoryData.Count);

        var dynamicOffset = this.config.trashOffset.x + this.config.heroSelectOffset.x;

        var totalLength = inventoryData.Count * cardSpace +
                          inventoryData.GetNumberOfSpacesBetweenCategories() * emptySpace +
                          dynamicOffset;
        var halfTotalLength = totalLength / 2;

        var moveStep = cardSpace * 0.5f +
                       (displayOnRight ? this.config.trashOffset.x : this.config.heroSelectOffset.x);
        for (var i = 0; i < inventoryData.Count; i++) {
            if (inventoryData.EmptySlotToLeftOfCard(i))
                moveStep += emptySpace;

            xPositions.Add(moveStep);
            moveStep += cardSpace;
        }

        this.EnsureCardHolderCapacity(inventoryData.Count);
        for (var i = 0; i < inventoryData.Count; i++) {
            var cardX = xPositions[i];
            // xPosForSin runs from 0 to 1 across the length, so Sin(PI * x) - 0.5 goes from -0.5
            // at the ends to 0.5 in the middle, which puts the middle cards highest.
            var xPosForSin = cardX / totalLength;

            var zRot = Mathf.Lerp(cardAngleZ, -cardAngleZ, xPosForSin);
            var yPosOffset = (Mathf.Sin(Mathf.PI * xPosForSin) - 0.5f) * cardFanOffsetY;

            var cardSlotObject = this.cardHolders[i].cardSlot;
            cardSlotObject.SetActive(true);
            cardSlotObject.transform.SetLocalPositionAndRotation(
                new Vector3(cardX - halfTotalLength, yPosOffset * fillUpFactor, 0),
                Quaternion.Euler(0, cardAngleY, zRot * fillUpFactor));
        }


        // Trash can
        var trashXPosForSin = displayOnRight ? 0 : 1;
        // The widgets reuse the fan formulas at its ends: 0 gives the left-end tilt and height,
        // and 1 gives the right-end ones.
        var trashRotationX = displayOnRight ? 1 : 0;
        var trashXPos = displayOnRight ? halfTotalLength : -halfTotalLength;

        var trashZRot = Mathf.Lerp(cardAngleZ, -cardAngleZ, trashXPosForSin);
        var trashYPosOffset = (Mathf.Sin(Mathf.PI * trashXPosForSin) - 0.5f) * cardFanOffsetY;


        this.cardTrashTransform.SetLocalPositionAndRotation(new Vector3(-trashXPos, trashYPosOffset * fillUpFactor, 0),
            Quaternion.Euler(0, 0, trashZRot * fillUpFactor));

        trashZRot = Mathf.Lerp(cardAngleZ, -cardAngleZ, trashRotationX);
        trashYPosOffset = (Mathf.Sin(Mathf.PI * trashRotationX) - 0.5f) * cardFanOffsetY;

        // The hero buttons go at the end opposite the trash and are shifted in depth by
        // HeroButtonsZShift.
        this.heroSelectTransform.SetLocalPositionAndRotation(
            new Vector3(trashXPos, trashYPosOffset * fillUpFactor, HeroButtonsZShift),
            Quaternion.Euler(0, 0, trashZRot * fillUpFactor));
    }

    /// <summary>
    /// With one piece or none, hero selection is turned off and the buttons are left as they are;
    /// otherwise buttons beyond the piece count are hidden.
    /// </summary>
    public void SetUpHeroSelectionButtons(List<Piece> playerPieces, GameContext gameContext) {
        if (playerPieces.Count <= 1) {
            this.shouldShowCharacterSelect = false;
            return;
        }

        this.shouldShowCharacterSelect = true;

        for (int i = 0; i < heroSelectionButtons.Length; i++) {
            heroSelectionButtons[i].SetGameContext(gameContext);
            if (i < playerPieces.Count) {
                heroSelectionButtons[i].gameObject.SetActive(true);
                heroSelectionButtons[i].SetHeroData(playerPieces[i]);
            }
            else {
                heroSelectionButtons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// If several buttons match, the last one wins; with no match or a null piece,
    /// selectedHeroIndex keeps its previous value.
    /// </summary>
    public void UpdateSelectHeroButtons(Piece piece) {
        for (int i = 0; i < heroSelectionButtons.Length; i++) {
            heroSelectionButtons[i].UpdateColorBasedOnturn();
            if (piece != null && heroSelectionButtons[i].IsForPiece(piece.networkID)) {
                this.selectedHeroIndex = i;
            }
        }
    }

    public bool IsViewingPiece(int pieceid) {
        if (currentPiece == null) return false;
        return currentPiece.networkID == pieceid;
    }

    /// <summary>
    /// Clears only the cached flag; each holder's isGrabbed stays until the next
    /// SetGrabbedCardIndex call.
    /// </summary>
    public void OnPutBackCardInHand() {
        this.anyCardGrabbed = false;
    }

    /// <summary>
    /// Each frame, when a piece is set, refreshes the action point text and icons. The icons are
    /// offset by the corruption count: with 3 action points, 1 corruption point and 5 icons, the
    /// loop shows icons 1 to 3, hides icon 4 and leaves icon 0 alone. The corruption branch below
    /// then adjusts icons 0 and 1.
    /// </summary>
    void Update() {
        if(currentPiece != null) {
            int AP = currentPiece.GetActionPoints();
            int corruption = currentPiece.GetCorruptionAP();
            this.APText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/cardHand/actionsRemaining"), AP);
            for(int i=0; i + corruption < this.APList.Length; ++i) {
                this.APList[i + corruption].gameObject.SetActive(i < AP);
            }
            this.corruptionAP.gameObject.SetActive(false);
            if(corruption > 0) {
                this.corruptionAP.gameObject.SetActive(true);
                if(AP > 0) {
                    this.APList[1].gameObject.SetActive(true);
                    this.APList[0].gameObject.SetActive(false);
                }
            }
        }
    }

    IPs5Manager ps5Manager;

}
