/*
 * Drives the non-VR end-of-game rank strip: the base class supplies rank, XP text, XP bar progress
 * and the cards to show, and this class draws them on a row of cosmetic cards under a scaled XP
 * mask. A card is revealed only once its rank has been reached. Picking a revealed card by pointer
 * or by submit opens an equip page, and that page's equip button equips the card's cosmetic.
 * Controller input moves a slot index across the cards and scrolls the strip by a rank at either
 * edge. The handlers share the selected item, the previous selection, the slot index and an
 * inControllerMode flag.
 */
using System;
using Boardgame;
using Boardgame.NonVR.Ui.Cosmetics;
using Fidelity;
using Fidelity.VectorExtensions;
using Fidelity.Localization;
using Fidelity.Singleton;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui {
public class NonVrProgressBarController : ProgressBarControllerBase {
    public TMP_Text movingXPText;

    public Image movingXPIndicator;

    public GameObject movingXPLeftArrow;

    public GameObject movingXPRightArrow;

    public RectTransform xpMask;

    public NonVrWinScreenCosmeticCard[] winScreenCosmeticCards;

    public NonVrButton leftProgressButton;

    public NonVrButton rightProgressButton;

    public TMP_ColorGradient unlockedTextGradient;

    public TMP_ColorGradient lockedTextGradient;

    public TMP_Text rankText;

    public LocalizedText rankDescriptionLocalizedText;

    public ParticleSystem unlockVFX;

    /// <summary>
    /// Passed with maskDiffScalePerRank and the card count to
    /// ProgressBarControllerBase.CalculateXPMaskScaleX, which returns the x scale of xpMask.
    /// </summary>
    public float maskStartScale;

    public float maskDiffScalePerRank;

    [Header("Equip Page")]
    public GameObject equipPage;

    public NonVrButton equipButton;

    public NonVrButton cancelEquipButton;

    public LocalizedText equipTitleLocalizer;

    public LocalizedText equipDescriptionLocalizer;

    public Image equipImage;

    [SerializeField]
    private DefaultSelection defaultSelector;

    /// <summary>
    /// Set by navigation, by default selection and by selection resets, and cleared only by
    /// ExitControllerMode. While it is set, a pointer-style card selection does not open the equip
    /// page, and the equip button is shown as selected by its animator.
    /// </summary>
    private bool inControllerMode;

    /// <summary>
    /// Both delegates are built once in Awake, so SetCardsDisplay hands the same instances to every
    /// revealed card.
    /// </summary>
    private Action<NonVrCosmeticItem> cosmeticItemSelectedDelegate;

    private Action<NonVrCosmeticItem> cosmeticItemSubmittedDelegate;

    private CosmeticsArtConfig cosmeticsArtConfig;

    /// <summary>
    /// Reused buffer for GetWorldCorners, which fills it in Unity's order: bottom-left, top-left,
    /// top-right, bottom-right.
    /// </summary>
    private Vector3[] xpMaskCorners;

    private NonVrCosmeticItem selectedCosmeticItem;

    /// <summary>
    /// Holds the value that SelectedCosmeticItem had before its latest change, so
    /// AllowControllerInput can restore it.
    /// </summary>
    private NonVrCosmeticItem lastSelectedCosmeticItem;

    private const float equipButtonSelectDelay = 0.1f;

    /// <summary>
    /// Toggling off and on restores the selection. With A selected, false sets last to A and
    /// selected to null; true then sets selected back to A.
    /// </summary>
    public bool AllowControllerInput
    {
        get
    {
        return this.allowControllerInput;
    }
        set
    {
        this.allowControllerInput = value;
        if (this.allowControllerInput)
        {
            this.SelectedCosmeticItem = this.lastSelectedCosmeticItem;
            return;
        }
        this.SelectedCosmeticItem = null;
    }
    }

    protected override int DisplayedCardCount
    {
        get
    {
        return this.winScreenCosmeticCards.Length;
    }
    }

    /// <summary>
    /// Reads activeSelf, so the page counts as open even when a parent object is inactive.
    /// </summary>
    public bool IsEquipPageOpen
    {
        get
    {
        return this.equipPage.activeSelf;
    }
    }

    private void Awake()
    {
        this.cosmeticItemSelectedDelegate = new Action<NonVrCosmeticItem>(this.OnCosmeticItemSelected);
        this.cosmeticItemSubmittedDelegate = new Action<NonVrCosmeticItem>(this.OnCosmeticItemSubmitted);
        this.xpMaskCorners = new Vector3[4];
    }

    /// <summary>
    /// The arrow and cancel buttons are wired on every platform. Input events, default selection
    /// and navigation style changes are subscribed only when running non-VR. The art config cached
    /// here is needed by SetCardsDisplay and ShowEquipPage.
    /// </summary>
    public override void Init(GameContext gameContext, ProgressionViewBase progressionView = null)
    {
        base.Init(gameContext, progressionView);
        this.cosmeticsArtConfig = gameContext.commonRegistry.cosmeticsArtConfigRegistry;
        this.leftProgressButton.clickCallback = delegate
        {
            this.UpdateUnlockPosition(-1);
        };
        this.rightProgressButton.clickCallback = delegate
        {
            this.UpdateUnlockPosition(1);
        };
        this.cancelEquipButton.clickCallback = delegate
        {
            this.SetEquipPageVisible(false);
            // Cancelling drops the selection, so the next navigation starts again from the slot
            // index alone.
            this.SelectedCosmeticItem = null;
        };
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            return;
        }
        InputSystem.MenuInputs menu = SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Menu;
        menu.navigate.performed += this.HandleNavigateInput;
        menu.submit.performed += this.HandleSubmitInput;
        menu.changeSelection.performed += this.HandleTriggerInput;
        this.defaultSelector.onDefaultSelected += this.ApplyDefaultSelection;
        // When the navigation style resets the selection, the equip button is shown as selected
        // again. When the style clears the selection, controller mode ends.
        SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection += this.ForceResetUiSelection;
        SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection += this.ExitControllerMode;
    }

    /// <summary>
    /// Only the horizontal axis moves the selection; it is rounded, so 0.7 gives 1 and moves a
    /// slot, while 0.3 gives 0.
    /// </summary>
    private void HandleNavigateInput(Vector2 input)
    {
        // A zero vector is ignored, so releasing the stick does not re-run the selection logic.
        if (!this.isActiveAndEnabled || !this.allowControllerInput || input == Vector2.zero)
        {
            return;
        }
        int delta = Mathf.RoundToInt(input.x);
        this.ChangeSelectionByDelta(delta);
    }

    private void HandleTriggerInput(float input)
    {
        if (!this.isActiveAndEnabled || !this.allowControllerInput)
        {
            return;
        }
        // Only the sign is used. An input of exactly 0 gives a delta of 0, which still enters
        // controller mode and reselects the current slot.
        int delta = 0;
        if (input < 0f)
        {
            delta = -1;
        }
        else if (input > 0f)
        {
            delta = 1;
        }
        this.ChangeSelectionByDelta(delta);
    }

    /// <summary>
    /// Moving onto the first or last card scrolls the strip by one rank instead of moving the slot,
    /// unless the strip is already at that end. With 5 cards, lastSlot is 4, so slot 0 or 4 triggers a
    /// scroll while slots 1 to 3 move directly.
    /// </summary>
    private void ChangeSelectionByDelta(int delta)
    {
        // Controller mode is entered even when the equip page blocks the move.
        this.inControllerMode = true;
        if (this.IsEquipPageOpen)
        {
            return;
        }
        // The selection is cleared first so that the loop in SelectCurrentUnlockSlot does not pull
        // the slot back to the previously selected card. The old item is then kept as the last
        // selection.
        this.SelectedCosmeticItem = null;
        int lastSlot = this.DisplayedCardCount - 1;
        int targetSlot = Mathf.Clamp(this.selectedUnlockSlot + delta, 0, lastSlot);
        bool isAtStart = this.LeftUnlockIndex <= 0;
        // With 5 cards, lastSlot is 4. If MaxLevelCount is 30, the strip is at its end once
        // LeftUnlockIndex reaches 26.
        bool isAtEnd = this.LeftUnlockIndex >= this.MaxLevelCount - lastSlot;
        // At the start of the strip a move onto slot 0 does nothing, so the slot stays where it
        // was. For example, slot 1 with delta -1 stays at 1.
        if (targetSlot < 1)
        {
            if (!isAtStart)
            {
                this.UpdateUnlockPosition(-1);
            }
        }
        else if (targetSlot >= lastSlot && !isAtEnd)
        {
            this.UpdateUnlockPosition(1);
        }
        else if (targetSlot != this.selectedUnlockSlot)
        {
            this.selectedUnlockSlot = targetSlot;
        }
        this.SelectCurrentUnlockSlot();
        this.UpdateEquippedStates();
    }

    /// <summary>
    /// A revealed card that already holds the selected item wins the slot, and the last such match
    /// counts. The item in the resulting slot then becomes both the tracked selection and the
    /// EventSystem selection, whether or not that card is revealed.
    /// </summary>
    private void SelectCurrentUnlockSlot()
    {
        for (int i = 0; i < this.DisplayedCardCount; i++)
        {
            NonVrWinScreenCosmeticCard nonVrWinScreenCosmeticCard = this.winScreenCosmeticCards[i];
            if (nonVrWinScreenCosmeticCard.CosmeticItem == this.selectedCosmeticItem && nonVrWinScreenCosmeticCard.card.IsRevealed)
            {
                this.selectedUnlockSlot = i;
            }
        }
        NonVrCosmeticItem cosmeticItem = this.winScreenCosmeticCards[this.selectedUnlockSlot].CosmeticItem;
        this.SelectedCosmeticItem = cosmeticItem;
        NonVrUiUtils.SetCurrentSelectedObject(cosmeticItem.gameObject);
    }

    /// <summary>
    /// Cards with no item are skipped. A hidden card is always shown as not equipped, even if its
    /// cosmetic is equipped.
    /// </summary>
    private void UpdateEquippedStates()
    {
        for (int i = 0; i < this.DisplayedCardCount; i++)
        {
            NonVrWinScreenCosmeticCard nonVrWinScreenCosmeticCard = this.winScreenCosmeticCards[i];
            NonVrCosmeticItem cosmeticItem = nonVrWinScreenCosmeticCard.CosmeticItem;
            if (!(cosmeticItem == null))
            {
                bool isEquipped = false;
                if (nonVrWinScreenCosmeticCard.card.IsRevealed)
                {
                    isEquipped = this.IsUnlockableEquipped(cosmeticItem.Cosmetic);
                }
                cosmeticItem.IsEquipped = isEquipped;
            }
        }
    }

    /// <summary>
    /// Submit does nothing without a selected item. While the equip page is open, submit runs the
    /// equip button's callback, which ShowEquipPage bound to the shown cosmetic. Otherwise it opens
    /// the equip page for the selected item.
    /// </summary>
    private void HandleSubmitInput()
    {
        if (!this.isActiveAndEnabled || !this.allowControllerInput || this.selectedCosmeticItem == null)
        {
            return;
        }
        if (this.IsEquipPageOpen)
        {
            Action onClick = this.equipButton.clickCallback;
            if (onClick == null)
            {
                return;
            }
            onClick.Invoke();
        }
        else
        {
            this.OnCosmeticItemSubmitted(this.selectedCosmeticItem);
        }
    }

    private void ApplyDefaultSelection(GameObject selectedObject)
    {
        this.inControllerMode = true;
        if (!this.isActiveAndEnabled)
        {
            return;
        }
        if (this.IsEquipPageOpen)
        {
            return;
        }
        // Slot 0 is not chosen at the start of the strip. ChangeSelectionByDelta never lands there
        // either, and SetCardsDisplay hides the first card when rank 0 is displayed.
        if (this.LeftUnlockIndex <= 0 && this.selectedUnlockSlot <= 0)
        {
            this.selectedUnlockSlot = 1;
        }
        this.SelectCurrentUnlockSlot();
    }

    /// <summary>
    /// The selection is cleared even when the object is inactive, but the animator is only touched
    /// while it is active.
    /// </summary>
    private void ExitControllerMode()
    {
        this.inControllerMode = false;
        this.SelectedCosmeticItem = null;
        if (!this.isActiveAndEnabled)
        {
            return;
        }
        this.equipButton.animator.SetBool("Selected", false);
    }

    private void ForceResetUiSelection()
    {
        this.inControllerMode = true;
        if (!this.isActiveAndEnabled)
        {
            this.SelectedCosmeticItem = null;
            return;
        }
        this.TryShowEquipButtonAsSelected();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.SelectedCosmeticItem = null;
        this.UpdateEquippedStates();
    }

    /// <summary>
    /// Both targets are optional. For rank 7 the localization token is "Ui/ranks/rankName/rank7".
    /// </summary>
    protected override void SetCurrentRankDisplay(int rank)
    {
        if (this.rankText != null)
        {
            this.rankText.text = rank.ToString();
        }
        if (this.rankDescriptionLocalizedText != null)
        {
            string token = string.Format("Ui/ranks/rankName/rank{0}", rank);
            this.rankDescriptionLocalizedText.ShowString(token);
        }
    }

    protected override void SetCurrentXPTextDisplay(int xp)
    {
        // The localized format string receives the XP value as argument {0}.
        string rankXPFormat = Singleton<Locale>.Instance.GetString("Ui/endGame/progression/RankXP");
        this.movingXPText.text = string.Format(rankXPFormat, xp);
    }

    /// <summary>
    /// After scaling the mask, the indicator is moved to the mask's right edge in world x. A scale
    /// of exactly 0 counts as the start, and any scale at or beyond maxScale counts as the end. The
    /// arrows and the smaller fill amount are used only at those ends.
    /// </summary>
    protected override void SetCurrentXPProgressDisplay(int firstDisplayedRank, int currentRank, float progressTowardsNextRank)
    {
            var (scale, maxScale) = ProgressBarControllerBase.CalculateXPMaskScaleX(
            this.maskStartScale, this.maskDiffScalePerRank, this.DisplayedCardCount, firstDisplayedRank,
            currentRank, progressTowardsNextRank);
        this.xpMask.localScale = this.xpMask.localScale.WithX(scale);
        this.xpMask.GetWorldCorners(this.xpMaskCorners);
        Vector3 topRightCorner = this.xpMaskCorners[2];
        Transform indicatorTransform = this.movingXPIndicator.transform;
        indicatorTransform.position = indicatorTransform.position.WithX(topRightCorner.x);
        bool isAtStart = scale == 0f;
        bool isAtEnd = scale >= maxScale;
        bool isAtEitherEnd = isAtStart || isAtEnd;
        this.movingXPLeftArrow.SetActive(isAtStart);
        this.movingXPRightArrow.SetActive(isAtEnd);
        this.movingXPIndicator.fillAmount = (isAtEitherEnd ? 0.53f : 1f);
    }

    /// <summary>
    /// Card i shows rank firstDisplayedRank + i, so with 5 cards and a first rank of 3 the cards
    /// show ranks 3 to 7. Rank 0 needs 0 XP. When rank 0 is displayed, its card is hidden and the
    /// empty slot is shown instead.
    /// </summary>
    protected override void SetCardsDisplay(int firstDisplayedRank, int currentRank, GameContext gameContext)
    {
        PlayerData.PlayerDataController playerDataController = gameContext.playerDataController;
        ProgressionDataController progressionDataController = gameContext.progressionDataController;
        this.SelectedCosmeticItem = null;
        for (int i = 0; i < this.winScreenCosmeticCards.Length; i++)
        {
            NonVrWinScreenCosmeticCard nonVrWinScreenCosmeticCard = this.winScreenCosmeticCards[i];
            int rank = i + firstDisplayedRank;
            int xpneededForNextRank = (rank == 0) ? 0 : playerDataController.GetXPNeededForNextRank(rank);
            if (firstDisplayedRank == 0 && i == 0)
            {
                NonVrProgressBarController.SetCardVisible(nonVrWinScreenCosmeticCard, false);
                nonVrWinScreenCosmeticCard.card.IsRevealed = false;
                nonVrWinScreenCosmeticCard.xpLocalizedText.SetTemplateArgument(0, xpneededForNextRank);
            }
            else
            {
                NonVrCosmeticCard card = nonVrWinScreenCosmeticCard.card;
                ProgressionDataController.RankUnlockInfo progressionItemsAtRank = progressionDataController.GetProgressionItemsAtRank(rank);
                // A rank with more than one unlock gets the multi-use card back.
                bool isMultiUseBack = progressionItemsAtRank.Unlocks.Count > 1;
                CosmeticsArtConfig.CosmeticsArt artForCategory = this.cosmeticsArtConfig.GetArtForCategory(progressionItemsAtRank, true);
                NonVrProgressBarController.SetCardVisible(nonVrWinScreenCosmeticCard, true);
                nonVrWinScreenCosmeticCard.rankText.text = NonVrProgressBarController.GetCardRankText(rank);
                nonVrWinScreenCosmeticCard.xpLocalizedText.SetTemplateArgument(0, xpneededForNextRank);
                card.SetBackDisplay(artForCategory.sprite, isMultiUseBack);
                // Revealing needs both conditions: the rank is at or below the current rank, and
                // the saved XP has reached that rank's range maximum.
                if (rank <= currentRank && playerDataController.GetSavedExperience() >= playerDataController.GetRangeMaxForExperience(rank))
                {
                    CosmeticsArtConfig.CosmeticsArt artForCosmetic = this.cosmeticsArtConfig.GetArtForCosmetic(progressionItemsAtRank, false);
                    card.SetFrontDisplay(artForCosmetic.sprite, artForCosmetic.title);
                    card.SelectedCallback = this.cosmeticItemSelectedDelegate;
                    card.SubmittedCallback = this.cosmeticItemSubmittedDelegate;
                    card.IsRevealed = true;
                    // Only the first unlock of the rank is bound to the card, and it is what the
                    // equip page will offer.
                    card.Cosmetic = progressionItemsAtRank.Unlocks[0];
                    nonVrWinScreenCosmeticCard.rankText.colorGradientPreset = this.unlockedTextGradient;
                    nonVrWinScreenCosmeticCard.unlockedRank.enabled = true;
                    nonVrWinScreenCosmeticCard.lockedRank.enabled = false;
                }
                else
                {
                    // Locked cards lose their callbacks, so selecting or submitting them never
                    // reaches the equip page.
                    card.SelectedCallback = null;
                    card.SubmittedCallback = null;
                    card.IsRevealed = false;
                    nonVrWinScreenCosmeticCard.rankText.colorGradientPreset = this.lockedTextGradient;
                    nonVrWinScreenCosmeticCard.unlockedRank.enabled = false;
                    nonVrWinScreenCosmeticCard.lockedRank.enabled = true;
                }
            }
        }
        this.UpdateEquippedStates();
    }

    /// <summary>
    /// Cards are walked in rank order and the walk stops once it passes cardRank. Only an active
    /// card is returned, so the hidden rank-0 slot gives null.
    /// </summary>
    [CanBeNull]
    private NonVrWinScreenCosmeticCard GetWinScreenCosmeticCard(int firstDisplayedRank, int cardRank)
    {
        for (int i = 0; i < this.winScreenCosmeticCards.Length; i++)
        {
            NonVrWinScreenCosmeticCard nonVrWinScreenCosmeticCard = this.winScreenCosmeticCards[i];
            int rank = i + firstDisplayedRank;
            if (rank > cardRank)
            {
                break;
            }
            if (rank == cardRank && nonVrWinScreenCosmeticCard.card.gameObject.activeSelf)
            {
                return nonVrWinScreenCosmeticCard;
            }
        }
        return null;
    }

    /// <summary>
    /// Setting the current value again changes nothing, so the last selection is not overwritten.
    /// Setting null does not clear the EventSystem selection.
    /// </summary>
    private NonVrCosmeticItem SelectedCosmeticItem
    {
        set
        {
            if (value == this.selectedCosmeticItem)
            {
                return;
            }
            if (value != null)
            {
                NonVrUiUtils.SetCurrentSelectedObject(value.gameObject);
            }
            this.lastSelectedCosmeticItem = this.selectedCosmeticItem;
            this.selectedCosmeticItem = value;
        }
    }

    /// <summary>
    /// This is the pointer path. It is ignored in controller mode, so moving over cards with a
    /// controller does not open the page. The card's highlight and the EventSystem selection are
    /// cleared before the page opens.
    /// </summary>
    private void OnCosmeticItemSelected(NonVrCosmeticItem cosmeticItem)
    {
        if (this.inControllerMode)
        {
            return;
        }
        if (!cosmeticItem.isRevealed)
        {
            return;
        }
        cosmeticItem.IsSelected = false;
        NonVrUiUtils.SetCurrentSelectedObject(null);
        this.ShowEquipPage(cosmeticItem.Cosmetic, this.cosmeticsArtConfig);
    }

    /// <summary>
    /// The item is recorded as selected even when it is not revealed, but only a revealed item
    /// opens the page.
    /// </summary>
    private void OnCosmeticItemSubmitted(NonVrCosmeticItem cosmeticItem)
    {
        this.SelectedCosmeticItem = cosmeticItem;
        if (!cosmeticItem.isRevealed)
        {
            return;
        }
        this.ShowEquipPage(cosmeticItem.Cosmetic, this.cosmeticsArtConfig);
    }

    /// <summary>
    /// The scroll arrows are hidden while the page is open and shown again when it closes.
    /// </summary>
    protected override void SetEquipPageVisible(bool visible)
    {
        this.equipPage.SetActive(visible);
        this.leftProgressButton.gameObject.SetActive(!visible);
        this.rightProgressButton.gameObject.SetActive(!visible);
        if (this.isActiveAndEnabled && this.inControllerMode && visible)
        {
            this.TryShowEquipButtonAsSelected();
        }
    }

    public void HideEquipPage()
    {
        this.SetEquipPageVisible(false);
    }

    private void TryShowEquipButtonAsSelected()
    {
        if (!this.IsEquipPageOpen || !this.inControllerMode)
        {
            return;
        }
        this.equipButton.animator.SetBool("Selected", true);
    }

    /// <summary>
    /// If no active card shows the unlocked rank, no animation plays.
    /// </summary>
    protected override void TriggerNewUnlockVFX(int firstDisplayedRank, int unlockedRank)
    {
        NonVrWinScreenCosmeticCard winScreenCosmeticCard = this.GetWinScreenCosmeticCard(firstDisplayedRank, unlockedRank);
        if (winScreenCosmeticCard != null)
        {
            winScreenCosmeticCard.card.TriggerUnlockAnimation();
        }
    }

    private static string GetCardRankText(int rank)
    {
        return string.Format("{0}", rank);
    }

    private static void SetCardVisible(NonVrWinScreenCosmeticCard winCard, bool visible)
    {
        winCard.card.gameObject.SetActive(visible);
        winCard.rankText.gameObject.SetActive(visible);
        winCard.emptySlot.SetActive(!visible);
        winCard.rankElements.SetActive(visible);
    }

    /// <summary>
    /// The equip button's callback is rebound to this cosmetic every time the page opens. A click
    /// or a controller submit therefore equips the cosmetic currently shown.
    /// </summary>
    private void ShowEquipPage(Enum cosmetic, CosmeticsArtConfig cosmeticsArtConfigRegistry)
    {
        CosmeticsArtConfig.CosmeticsArt artForCosmetic = cosmeticsArtConfigRegistry.GetArtForCosmetic(cosmetic, false);
        this.equipImage.sprite = artForCosmetic.sprite;
        this.equipTitleLocalizer.ShowString(artForCosmetic.titleID);
        this.equipDescriptionLocalizer.ShowString(artForCosmetic.descriptionID);
        this.equipButton.clickCallback = delegate
        {
            this.EquipCosmetic(cosmetic);
        };
        this.leftProgressButton.gameObject.SetActive(false);
        this.rightProgressButton.gameObject.SetActive(false);
        this.SetEquipPageVisible(true);
    }

    /// <summary>
    /// In controller mode the selection is kept so navigation continues from the same card.
    /// Equipped markers are refreshed after equipping.
    /// </summary>
    private void EquipCosmetic(Enum cosmetic)
    {
        this.EquipUnlockable(cosmetic);
        this.SetEquipPageVisible(false);
        if (!this.inControllerMode)
        {
            this.SelectedCosmeticItem = null;
        }
        this.UpdateEquippedStates();
    }

    private bool allowControllerInput = true;

    /// <summary>
    /// Starts at 1 because slot 0 is skipped at the start of the strip.
    /// </summary>
    private int selectedUnlockSlot = 1;
}
}
