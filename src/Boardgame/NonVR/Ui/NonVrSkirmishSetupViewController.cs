/*
 * Runs the non-VR skirmish setup screen, where the player moves heroes from a scrolling top row
 * into drop slots with the mouse or a gamepad and then starts the chosen adventure. Mouse drags
 * work on pooled clones of the top-row buttons. A press takes a free clone, OnTick moves it with
 * the cursor and checks which slot is under it, and the release either assigns the clone to an
 * empty slot or resets it. Gamepad confirm replays that same press and release with the first open
 * slot preset as the target, so both paths end in AssignHeroToSlot and UpdateHeroesList. A side
 * panel cross-fades between adventure info and hero info based on hover, drag or the info toggle.
 * Initialize must run, through InjectContext, before the view is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Haptic;
using Boardgame.Ui;
using DataKeys;
using Fidelity;
using Fidelity.Localization;
using Fidelity.Singleton;
using Localization;
using Prototyping;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    /// <summary>
    /// Holds the selection state for the two rows that gamepad navigation moves between: the hero
    /// buttons (the add row) and the drop slots (the remove row). The play button is reached by
    /// stepping past the end of either row.
    /// </summary>
    public class NonVrSkirmishSetupViewController : BaseSkirmishSetupViewController
    {
        /// <summary>
        /// Width of the visible window over the hero buttons. UpdateDisplayedHeroes activates only
        /// this many consecutive buttons, starting at firstShownHeroButton.
        /// </summary>
        [SerializeField]
        private int heroButtonCountToShow = 4;
        /// <summary>
        /// Seconds for a panel to fade from alpha 1 to 0 when the side panel switches content; the
        /// fade-in uses showInfoAnimTime.
        /// </summary>
        [SerializeField]
        private float hideInfoAnimTime = 0.3f;
        [SerializeField]
        private float showInfoAnimTime = 0.5f;

        /// <summary>
        /// Filled in Initialize with each top-row button's piece id and the sprite of its first
        /// child Image. SetHeroDescription searches it for the big portrait.
        /// </summary>
        private List<HeroTypeImage> heroImageMappings = new List<HeroTypeImage>();

        private List<SkirmishAdventureLeaf> adventureLeafs = new List<SkirmishAdventureLeaf>();

        /// <summary>
        /// True while gamepad focus is on the hero button row, false while it is on the drop slots;
        /// vertical navigation toggles it.
        /// </summary>
        private bool isAddingHero = true;

        /// <summary>
        /// Target content for the side panel; UpdateShownHeroOrAdventureInfo picks between
        /// ShowHeroInfo and ShowAdventureInfo.
        /// </summary>
        private enum HeroOrAdventureInfoState { ShowAdventureInfo = 0, ShowNeither, ShowHeroInfo }

        [Header("Hero Selection")]
        [SerializeField]
        private GameObject charactersButtonsGrid = null;
        [SerializeField]
        private NonVrButton showPreviousCharacterButton = null;
        [SerializeField]
        private NonVrButton showNextCharacterButton = null;
        [SerializeField]
        private LocalizedText heroSelectInstructionsLocalizer = null;
        [SerializeField]
        private RectTransform dragButtonsCanvas = null;
        /// <summary>
        /// The index order of this array is the order used for gamepad navigation, for
        /// GetFirstOpenSlotIndex and for the hero list sent through heroesSetupUpdated.
        /// </summary>
        [SerializeField]
        private HeroDropSlot[] dropSlots = null;

        [Header("Hero and Adventure Info")]
        [SerializeField]
        private CanvasGroup heroInfoCanvas = null;
        [SerializeField]
        private ControlPromptGlyph normalHeroInfoControlPrompt = null;
        [SerializeField]
        private ControlPromptGlyph demoHeroInfoControlPrompt = null;
        [SerializeField]
        private ControlPromptGlyph adventureControlPrompt = null;
        [SerializeField]
        private Image heroBigImage = null;
        [SerializeField]
        private LocalizedText heroTitleLocalizer = null;
        [SerializeField]
        private LocalizedText heroSubtitleLocalizer = null;
        [SerializeField]
        private LocalizedText heroDescriptionLocalizer = null;
        /// <summary>
        /// Hero under the mouse pointer, either a top-row button or an occupied slot;
        /// BoardPieceId.None when the pointer is over neither.
        /// </summary>
        private BoardPieceId hoveredHero = BoardPieceId.None;
        /// <summary>
        /// State of the last transition that was started; comparing against it stops repeated calls
        /// from restarting the same fade.
        /// </summary>
        private HeroOrAdventureInfoState lastTargetInfoState;
        private HeroOrAdventureInfoState targetInfoState;
        /// <summary>
        /// The running cross-fade coroutine, kept so that a newer transition or
        /// ResetToShowAdventureInfo can stop it before two fades fight over the same canvas alphas.
        /// </summary>
        private IEnumerator activeTransitionAnimation = null;
        /// <summary>
        /// While true, UpdateInfoControlPrompts hides all three control prompts.
        /// </summary>
        private bool isAnimatingInfo = false;

        [Header("Adventure Selection")]
        [SerializeField]
        private CanvasGroup adventureSelectionCanvas = null;
        [Tooltip("As opposed to the demo button")]
        [SerializeField]
        private NonVrButton normalPreviousAdventureButton = null;
        [Tooltip("As opposed to the demo button")]
        [SerializeField]
        private NonVrButton normalNextAdventureButton = null;
        [SerializeField]
        private NonVrButton playButton = null;
        [SerializeField]
        private GameObject adventureLeafHolder = null;
        [SerializeField]
        private GameObject demoAdventureLeafHolder = null;

        [Header("Controller Navigation")]
        [SerializeField]
        private DefaultSelection defaultSelector = default;

        /// <summary>
        /// Offset from the pressed button's position to the cursor at press time. It is subtracted
        /// each frame so the clone keeps the same grab point under the cursor.
        /// </summary>
        private Vector3 cursorOffset = Vector3.zero;

        private SkirmishHeroButton[] heroSelectionButtons = null;
        /// <summary>
        /// A drag in progress takes priority over plain hover when deciding which hero the info
        /// panel shows.
        /// </summary>
        private BoardPieceId HoveredOrDraggedHero => dragSourceButton != null ?
            dragSourceButton.pieceId : hoveredHero;
        /// <summary>
        /// Index of the first hero button in the visible window. The display methods keep it
        /// between 0 and heroSelectionButtons.Length minus heroButtonCountToShow.
        /// </summary>
        private int firstShownHeroButton = 0;
        /// <summary>
        /// Maps each top-row button to a fixed pool of four clones used as the dragged and slotted
        /// copies, so the source button itself never leaves the row.
        /// </summary>
        private Dictionary<NonVrButton, SkirmishHeroButton[]> dragButtonsCache;
        /// <summary>
        /// Clone currently following the cursor. It is null when no drag is in progress, and it is
        /// set to null right after the clone is dropped into a slot.
        /// </summary>
        private SkirmishHeroButton dragButton = null;
        /// <summary>
        /// Holds the clone just assigned to a slot while its move and scale animations are started,
        /// after dragButton has been cleared.
        /// </summary>
        private SkirmishHeroButton dragButtonAnimCache = null;
        /// <summary>
        /// Top-row button that was pressed to start the drag; its alpha stays dimmed toward 0.5
        /// until release.
        /// </summary>
        private SkirmishHeroButton dragSourceButton = null;
        /// <summary>
        /// Slot that would receive the hero if the drag ended now. It is set by
        /// CheckDropSlotsState, by slot pointer events, or directly by HandleConfirmInput.
        /// </summary>
        private HeroDropSlot isDraggedOverDropSlot = null;
        private NonVREffectsSettings settings;
        private LevelSequence.GameType currentGameType;
        /// <summary>
        /// Set when the input reports a navigation style that needs a UI selection, and cleared
        /// when the style clears the selection. While it is true, SetHeroDescription follows the
        /// focused indices instead of the given hero.
        /// </summary>
        private bool inControllerMode = false;
        /// <summary>
        /// True while gamepad focus is on the play button instead of either row.
        /// </summary>
        private bool isSelectingAdventure = false;
        /// <summary>
        /// Index into heroSelectionButtons of the focused hero button in the add row.
        /// </summary>
        private int selectedAddHeroIndex = 0;
        /// <summary>
        /// Index into dropSlots of the focused slot in the remove row.
        /// </summary>
        private int selectedRemoveHeroIndex = 0;
        /// <summary>
        /// Flipped by the info input; while true the panel shows the focused hero even without
        /// hover.
        /// </summary>
        private bool showingHeroInfo = false;
        /// <summary>
        /// Checked by OnEnable, which would otherwise run against null arrays and an empty cache.
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Localization keys for the instruction text; the displayed key changes when the
        /// navigation style changes.
        /// </summary>
        private const string pickHeroPromptMouse = "Ui/mainMenu/play/skirmish/dragChampion";
        private const string pickHeroPromptGamepad = "Ui/mainMenu/play/skirmish/selectChampion";

        /// <summary>
        /// Order matters here. BuildCache needs heroSelectionButtons, and ResetView calls
        /// ResetDragButtons, which only logs an error if the cache is missing.
        /// </summary>
        private void Initialize()
        {
            // The true argument includes inactive buttons, which matters because
            // UpdateDisplayedHeroes deactivates every button outside the visible window.
            heroSelectionButtons = charactersButtonsGrid.GetComponentsInChildren<SkirmishHeroButton>(true);

            BuildCache();
            ResetView();

            // Inactive leaves are included because SetSelectedSkirmishAdventureType hides the
            // non-matching ones. Normal and demo leaves are paired by index, so both holders must
            // list the same adventures in the same order, and the demo holder needs at least as
            // many leaves.
            AdventureLeafletType[] normalLeaves = adventureLeafHolder.GetComponentsInChildren<AdventureLeafletType>(true);
            AdventureLeafletType[] demoLeaves = demoAdventureLeafHolder.GetComponentsInChildren<AdventureLeafletType>(true);
            for (int i = 0, count = normalLeaves.Length; i < count; i++)
            {
                SkirmishAdventureLeaf leaf = new SkirmishAdventureLeaf();
                leaf.gameType = normalLeaves[i].adventureType;
                leaf.normalLeaf = normalLeaves[i].gameObject;
                leaf.demoLeaf = demoLeaves[i].gameObject;
                adventureLeafs.Add(leaf);
            }

            foreach (SkirmishHeroButton heroButton in heroSelectionButtons)
            {
                heroButton.onPointerDown += OnHoldTopRowHeroStarted;
                heroButton.onPointerUp += OnHoldTopRowHeroEnded;
                heroButton.onHoverStarted += OnHoverTopRowHeroStarted;
                heroButton.onHoverEnded += OnHoverTopRowHeroEnded;

                // The portrait for the info panel reuses the sprite already shown on the hero's
                // top-row button.
                HeroTypeImage mapping = new HeroTypeImage();
                mapping.heroType = heroButton.pieceId;
                mapping.sprite = heroButton.GetComponentInChildren<Image>(true).sprite;
                heroImageMappings.Add(mapping);
            }

            foreach (HeroDropSlot dropSlot in dropSlots)
            {
                // Each lambda parameter shadows the loop variable and receives the slot that
                // raised the event.
                dropSlot.PointerEnter += (HeroDropSlot dropSlot) => OnSlotHoverStateChanged(dropSlot, true);
                dropSlot.PointerExit += (HeroDropSlot dropSlot) => OnSlotHoverStateChanged(dropSlot, false);
                dropSlot.SlotCleared += (HeroDropSlot dropSlot, SkirmishHeroButton heroButton) => OnSlotCleared(dropSlot, heroButton);
            }

            showPreviousCharacterButton.clickCallback += DisplayPreviousHero;
            showNextCharacterButton.clickCallback += DisplayNextHero;

            ResetDisplayedHeroes();

            // Of the handlers below, every one except ExitControllerSelectionMode first checks
            // isActiveAndEnabled, because nothing here unsubscribes them while the view is
            // disabled.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                var menuInputs = SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Menu;
                menuInputs.submit.performed += HandleConfirmInput;
                menuInputs.info.performed += HandleInfoInput;
                menuInputs.navigate.performed += HandleNavigateInput;
                menuInputs.changeSelection.performed += HandleChangeAdventureSelection;
                SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection += ForceRestoreUiSelection;
                SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection += ExitControllerSelectionMode;
                // Resets to the starting focus whenever the DefaultSelection reports that its
                // default was selected.
                defaultSelector.onDefaultSelected += (GameObject obj) => ResetSelection();
            }

            isInitialized = true;
        }

        /// <summary>
        /// Vertical input moves focus between the add row and the remove row, and is ignored while
        /// the play button has focus. Horizontal input steps within the current row, with the play
        /// button as one extra element after the last one. When both axes are set, vertical wins
        /// unless the play button is focused.
        /// </summary>
        private void HandleNavigateInput(Vector2 input)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Rounding counts an axis value past half as a step; a smaller stick deflection
            // gives 0 and is ignored.
            int x = Mathf.RoundToInt(input.x);
            int y = Mathf.RoundToInt(input.y);
            int numHeroButtons = heroSelectionButtons.Length;
            int numHeroDropSlots = dropSlots.Length;

            if (y != 0 && !isSelectingAdventure)
            {
                // Holds isAddingHero from before the toggle, so true means focus is coming from
                // the add row.
                bool wasHeroSelectingAdventure = isAddingHero;
                isAddingHero = !isAddingHero;
                // Moving to the slots is cancelled when nothing is slotted, so focus stays on the
                // add row.
                if (!isAddingHero && !IsAnyHeroAdded())
                {
                    isAddingHero = true;
                }
                else if (isAddingHero)
                {
                    // Translate the new hero index
                    if (!wasHeroSelectingAdventure)
                    {
                        // Maps the slot position to the same relative spot in the button row. For
                        // example, slot 2 of 4 with 8 buttons gives 0.5 * 8 = 4, so hero button 4.
                        float fraction = (float)selectedRemoveHeroIndex / numHeroDropSlots;
                        selectedAddHeroIndex = Mathf.Min(numHeroButtons - 1, Mathf.RoundToInt(fraction * numHeroButtons));
                    }
                    SelectCurrentAddHero();
                    dropSlots[selectedRemoveHeroIndex].ShowAsUnselected();
                }
                else
                {
                    // Translate the new hero index
                    if (wasHeroSelectingAdventure)
                    {
                        // Same mapping in the other direction. Min catches rounding past the end:
                        // button 7 of 8 with 4 slots gives 0.875 * 4 = 3.5, which rounds to 4 and
                        // is clamped to slot 3.
                        float fraction = (float)selectedAddHeroIndex / numHeroButtons;
                        selectedRemoveHeroIndex = Mathf.Min(numHeroDropSlots - 1, Mathf.RoundToInt(fraction * numHeroDropSlots));
                    }

                    // An empty slot cannot hold focus, so focus moves to the nearest occupied slot
                    // through SelectNextDropSlotIfAble.
                    if (dropSlots[selectedRemoveHeroIndex].IsOccupied)
                    {
                        SelectCurrentRemoveHero();
                    }
                    else
                    {
                        SelectNextDropSlotIfAble();
                    }
                }
                UpdateInfoControlPrompts();
            }
            else if (x != 0)
            {
                bool heroSelectionChanged = false;
                if (isAddingHero)
                {
                    // Valid indices are buttons 0 to numHeroButtons - 1, plus numHeroButtons for
                    // the play button. Adding numUiElements before the modulo keeps a step of -1
                    // from index 0 non-negative: with 6 buttons, (0 - 1 + 7) % 7 = 6, the play
                    // button.
                    int numUiElements = numHeroButtons + 1;
                    int index = isSelectingAdventure ? numHeroButtons : selectedAddHeroIndex;
                    // With no usable target the loop below would never end, so it is skipped.
                    // Otherwise the loop keeps stepping past non-interactable buttons until one
                    // accepts focus.
                    if (!IsAnyHeroAvailable() && !playButton.interactable)
                    {
                        heroSelectionChanged = true;
                    }
                    while (!heroSelectionChanged)
                    {
                        index = (index + x + numUiElements) % numUiElements;

                        // The play button
                        if (index < 0 || index >= numHeroButtons)
                        {
                            // Landing on a non-interactable play button just continues the loop to
                            // the next index.
                            if (playButton.interactable)
                            {
                                isSelectingAdventure = true;
                                SelectPlayButton();
                                heroSelectionChanged = true;
                            }
                        }
                        else if (heroSelectionButtons[index].interactable)
                        {
                            selectedAddHeroIndex = index;
                            SelectCurrentAddHero();
                            isSelectingAdventure = false;
                            heroSelectionChanged = true;
                        }
                    }
                }
                else
                {
                    // The old slot's highlight is removed first, because focus may move to another
                    // slot or to the play button.
                    dropSlots[selectedRemoveHeroIndex].ShowAsUnselected();
                    int numUiElements = numHeroDropSlots + 1;
                    int index = isSelectingAdventure ? numHeroDropSlots : selectedRemoveHeroIndex;

                    // Same guard as for the add row: with no occupied slot and no usable play
                    // button, nothing can take focus.
                    if (!IsAnyHeroAdded() && !playButton.interactable)
                    {
                        heroSelectionChanged = true;
                    }
                    while (!heroSelectionChanged)
                    {
                        index = (index + x + numUiElements) % numUiElements;

                        // The play button
                        if (index < 0 || index >= numHeroDropSlots)
                        {
                            if (playButton.interactable)
                            {
                                isSelectingAdventure = true;
                                SelectPlayButton();
                                heroSelectionChanged = true;
                            }
                        }
                        else if (dropSlots[index].IsOccupied)
                        {
                            selectedRemoveHeroIndex = index;
                            SelectCurrentRemoveHero();
                            dropSlots[selectedRemoveHeroIndex].ShowAsSelected();
                            isSelectingAdventure = false;
                            heroSelectionChanged = true;
                        }
                    }
                }
            }

            // Refreshes the side panel, which follows the focused hero while the info toggle is
            // on.
            UpdateShownHeroOrAdventureInfo();
        }

        /// <summary>
        /// Used as a loop guard in HandleNavigateInput; a button counts as available when it is
        /// interactable.
        /// </summary>
        private bool IsAnyHeroAvailable()
        {
            foreach (SkirmishHeroButton heroButton in heroSelectionButtons)
            {
                if (heroButton.interactable)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsAnyHeroAdded()
        {
            foreach (HeroDropSlot dropSlot in dropSlots)
            {
                if (dropSlot.IsOccupied)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when no button is interactable, so callers still get an index inside the array
        /// as long as the row is not empty.
        /// </summary>
        private int GetFirstAddHeroIndex()
        {
            for (int i = 0, count = heroSelectionButtons.Length; i < count; i++)
            {
                if (heroSelectionButtons[i].interactable)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Falls back to 0 when every slot is empty, so the result may point at an empty slot.
        /// </summary>
        private int GetFirstRemoveHeroIndex()
        {
            for (int i = 0, count = dropSlots.Length; i < count; i++)
            {
                if (dropSlots[i].IsOccupied)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Besides moving the UI selection, this scrolls the visible window so the focused button
        /// is shown.
        /// </summary>
        private void SelectCurrentAddHero()
        {
            NonVrUiUtils.SetCurrentSelectedObject(heroSelectionButtons[selectedAddHeroIndex].gameObject);
            DisplayCurrentHero();
        }

        private void SelectCurrentRemoveHero()
        {
            var dropSlot = dropSlots[selectedRemoveHeroIndex];
            NonVrUiUtils.SetCurrentSelectedObject(dropSlot.gameObject);
            dropSlot.ShowAsSelected();
        }

        private void SelectPlayButton()
        {
            NonVrUiUtils.SetCurrentSelectedObject(playButton.gameObject);
        }

        /// <summary>
        /// Acts only while the side panel targets adventure info and the current game type has a
        /// leaf, so changing adventures is blocked while hero info is up. It reuses the on-screen
        /// previous and next buttons' callbacks and then plays a haptic pulse.
        /// </summary>
        private void HandleChangeAdventureSelection(float input)
        {
            if (isActiveAndEnabled && targetInfoState == HeroOrAdventureInfoState.ShowAdventureInfo && input != 0 && GetCurrentGameTypeLeafIndex() != -1)
            {
                if (input < 0)
                {
                    normalPreviousAdventureButton.clickCallback?.Invoke();
                }
                else if (input > 0)
                {
                    normalNextAdventureButton.clickCallback?.Invoke();
                }
                // The NonVrPlayStation5 platform gets haptic_ps5_Sine; any other platform gets
                // haptic_Xbox_PrimaryPulse_Soft.
                HapticId hapticId = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ?
                    HapticId.haptic_ps5_Sine : HapticId.haptic_Xbox_PrimaryPulse_Soft;
                gameContext.hapticModule.Play(HapticHand.Unspecified, hapticId);
            }
        }

        /// <summary>
        /// Returns -1 when no leaf has currentGameType.
        /// </summary>
        private int GetCurrentGameTypeLeafIndex()
        {
            for (int i = 0, count = adventureLeafs.Count; i < count; i++)
            {
                if (adventureLeafs[i].gameType == currentGameType)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Does nothing while the play button has focus.
        /// </summary>
        private void HandleConfirmInput()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!isSelectingAdventure)
            {
                if (isAddingHero)
                {
                    // Confirm on a hero button replays a mouse drag: press, preset the target to
                    // the first empty slot, then release. The hero therefore goes through the same
                    // AssignHeroToSlot path. With every slot occupied (-1), nothing happens.
                    int openIndex = GetFirstOpenSlotIndex();
                    if (openIndex != -1)
                    {
                        NonVrUiUtils.ClearCurrentSelectedObject();
                        var heroButton = heroSelectionButtons[selectedAddHeroIndex];
                        OnHoldTopRowHeroStarted(heroButton);
                        isDraggedOverDropSlot = dropSlots[openIndex];
                        OnHoldTopRowHeroEnded(heroButton);
                        SelectCurrentAddHero();
                    }
                }
                else
                {
                    // Confirm on a slot removes its hero and refreshes the list and the play
                    // button. Focus then moves to another occupied slot or back to the add row.
                    HeroDropSlot dropSlot = dropSlots[selectedRemoveHeroIndex];
                    dropSlot.Clear();
                    dropSlot.SetState(HeroDropSlot.State.Empty);
                    UpdateHeroesList();
                    SelectNextDropSlotIfAble();
                }
            }
        }

        /// <summary>
        /// Searches higher indices first, then lower ones. If every slot is empty, focus returns to
        /// the add row.
        /// </summary>
        private void SelectNextDropSlotIfAble()
        {
            if (IsAnyHeroAdded())
            {
                int numSlots = dropSlots.Length;
                for (int index = selectedRemoveHeroIndex + 1; index < numSlots; index++)
                {
                    if (dropSlots[index].IsOccupied)
                    {
                        selectedRemoveHeroIndex = index;
                        SelectCurrentRemoveHero();
                        return;
                    }
                }
                for (int index = selectedRemoveHeroIndex - 1; index >= 0; index--)
                {
                    if (dropSlots[index].IsOccupied)
                    {
                        selectedRemoveHeroIndex = index;
                        SelectCurrentRemoveHero();
                        return;
                    }
                }
            }
            else
            {
                isAddingHero = true;
                SelectCurrentAddHero();
            }
        }

        /// <summary>
        /// Returns the lowest empty slot index, or -1 when all slots are occupied.
        /// </summary>
        private int GetFirstOpenSlotIndex()
        {
            for (int index = 0, size = dropSlots.Length; index < size; index++)
            {
                if (!dropSlots[index].IsOccupied)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// The toggle is ignored while the play button has focus, matching
        /// UpdateShownHeroOrAdventureInfo, which also skips hero info in that case.
        /// </summary>
        private void HandleInfoInput()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!isSelectingAdventure)
            {
                showingHeroInfo = !showingHeroInfo;
                UpdateShownHeroOrAdventureInfo();
            }
        }

        /// <summary>
        /// inControllerMode is set before the active check, so a disabled view still records the
        /// navigation style. Focus goes back to the row it was on, but at that row's first usable
        /// index rather than the previous index.
        /// </summary>
        private void ForceRestoreUiSelection()
        {
            inControllerMode = true;

            if (!isActiveAndEnabled)
            {
                return;
            }

            if (isSelectingAdventure)
            {
                SelectPlayButton();
            }
            else if (isAddingHero)
            {
                selectedAddHeroIndex = GetFirstAddHeroIndex();
                SelectCurrentAddHero();
            }
            else
            {
                selectedRemoveHeroIndex = GetFirstRemoveHeroIndex();
                SelectCurrentRemoveHero();
            }
            heroSelectInstructionsLocalizer.ShowString(pickHeroPromptGamepad);
        }

        /// <summary>
        /// Leaves controller mode. It drops the info toggle, removes the focused slot's highlight,
        /// clears the UI selection if this view is active, and switches the instructions to the
        /// mouse wording.
        /// </summary>
        private void ExitControllerSelectionMode()
        {
            inControllerMode = false;

            if (showingHeroInfo)
            {
                showingHeroInfo = false;
                UpdateShownHeroOrAdventureInfo();
            }
            if (!isAddingHero && dropSlots[selectedRemoveHeroIndex].IsOccupied)
            {
                dropSlots[selectedRemoveHeroIndex].ShowAsUnselected();
            }
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
            heroSelectInstructionsLocalizer.ShowString(pickHeroPromptMouse);
        }

        /// <summary>
        /// Returns the view to its starting focus: all drag clones reset, focus on the first usable
        /// hero button, adventure info shown without a fade, and every slot set to the Empty state.
        /// </summary>
        private void ResetSelection()
        {
            ResetDragButtons();
            isAddingHero = true;
            selectedAddHeroIndex = GetFirstAddHeroIndex();
            selectedRemoveHeroIndex = 0;
            isSelectingAdventure = false;
            ResetToShowAdventureInfo();

            if (inControllerMode && isActiveAndEnabled)
            {
                SelectCurrentAddHero();
            }

            // forceEmpty skips the pointer test, so no slot stays highlighted from an earlier
            // drag.
            CheckDropSlotsState(true);
        }

        /// <summary>
        /// The view gets its settings and builds its state here. Initialize runs on every call, and
        /// OnEnable refuses to run until it has happened.
        /// </summary>
        public override void InjectContext(GameContext gameContext)
        {
            base.InjectContext(gameContext);
            settings = gameContext.nonVr.settings.effects;
            Initialize();
        }

        protected override void OnEnable()
        {
            if (!isInitialized)
            {
                Prototyping.RG.LogError("Skirmish view is not initialized. Make sure to initialize it before enabling the prefab");
                return;
            }

            // Slots are cleared on every enable, so each visit starts with no heroes chosen.
            base.OnEnable();
            foreach (HeroDropSlot dropSlot in dropSlots)
            {
                dropSlot.Clear();
            }

            ResetSelection();
            ResetDisplayedHeroes();
            // The instruction text follows the device in use at enable time; later switches are
            // handled by ForceRestoreUiSelection and ExitControllerSelectionMode.
            heroSelectInstructionsLocalizer.ShowString(NonVrInput.IsGamepad ? pickHeroPromptGamepad : pickHeroPromptMouse);
        }

        /// <summary>
        /// Re-allows navigation style changes, which a drag blocks. An unfinished drag is ended
        /// through the normal release path, so OnTick is unhooked and the clone is reset or placed.
        /// </summary>
        private void OnDisable()
        {
            SingleInstanceBehavior<NonVrInput>.Instance.SetWhetherNavigationStyleCanChange(true);
            if (dragSourceButton != null)
            {
                dragSourceButton.ResetButtonAnimation();
                OnHoldTopRowHeroEnded(dragSourceButton);
            }
        }

        /// <summary>
        /// Four clones per button limit how many copies of one hero can be in use at once;
        /// GetDraggableHeroButton throws when none is free.
        /// </summary>
        private void BuildCache()
        {
            dragButtonsCache = new Dictionary<NonVrButton, SkirmishHeroButton[]>();

            foreach (SkirmishHeroButton skirmishHeroButton in heroSelectionButtons)
            {
                var clones = new SkirmishHeroButton[4];
                for (int i = 0; i < clones.Length; i++)
                {
                    clones[i] = Instantiate(skirmishHeroButton);
                    clones[i].SetupAsGrabbedCopy(skirmishHeroButton.gameObject, dragButtonsCanvas);
                }
                dragButtonsCache.Add(skirmishHeroButton, clones);
            }
        }

        private void ResetDisplayedHeroes()
        {
            firstShownHeroButton = 0;
            UpdateDisplayedHeroes();
        }

        /// <summary>
        /// lastFirst is the highest valid window start. For example, 10 buttons with 4 shown gives
        /// 6, so buttons 6 to 9 form the last window.
        /// </summary>
        private void DisplayNextHero()
        {
            int lastFirst = heroSelectionButtons.Length - heroButtonCountToShow;
            if (firstShownHeroButton < lastFirst)
            {
                firstShownHeroButton++;
                UpdateDisplayedHeroes();
            }
        }

        private void DisplayPreviousHero()
        {
            if (firstShownHeroButton > 0)
            {
                firstShownHeroButton--;
                UpdateDisplayedHeroes();
            }
        }

        /// <summary>
        /// Scrolls only as far as needed. With window start 2, size 4 and focus 7, the start
        /// becomes 7 - 4 + 1 = 4, showing buttons 4 to 7. A focus already inside the window leaves
        /// the window unchanged.
        /// </summary>
        private void DisplayCurrentHero()
        {
            if (selectedAddHeroIndex < firstShownHeroButton)
            {
                firstShownHeroButton = selectedAddHeroIndex;
            }
            else if (selectedAddHeroIndex >= firstShownHeroButton + heroButtonCountToShow)
            {
                firstShownHeroButton = selectedAddHeroIndex - heroButtonCountToShow + 1;
            }
            UpdateDisplayedHeroes();
        }

        /// <summary>
        /// Buttons outside the window are deactivated, not moved. Each arrow appears only when
        /// there is more to scroll toward in its direction.
        /// </summary>
        private void UpdateDisplayedHeroes()
        {
            int numHeroButtons = heroSelectionButtons.Length;
            int lastFirst = numHeroButtons - heroButtonCountToShow;
            for (int i = 0; i < numHeroButtons; i++)
            {
                var heroButtonGo = heroSelectionButtons[i].gameObject;
                bool shouldShow = i >= firstShownHeroButton && i < (firstShownHeroButton + heroButtonCountToShow);
                heroButtonGo.SetActive(shouldShow);
            }
            showPreviousCharacterButton.gameObject.SetActive(firstShownHeroButton > 0);
            showNextCharacterButton.gameObject.SetActive(firstShownHeroButton < lastFirst);
        }

        /// <summary>
        /// Called from OnTick during a drag; moves the clone and re-checks which slot is under the
        /// cursor.
        /// </summary>
        private void UpdateDraggedHeroPosition()
        {
            if (dragButton != null)
            {
                dragButton.transform.position = NonVrInput.MousePosition - cursorOffset;
                CheckDropSlotsState();
            }
        }

        /// <summary>
        /// When the cursor is inside several slots, the last one in array order becomes the target.
        /// When it is inside none, the target is cleared.
        /// </summary>
        private void CheckDropSlotsState(bool forceEmpty = false)
        {
            bool setAsEmpty = true;
            foreach (HeroDropSlot dropSlot in dropSlots)
            {
                if (!forceEmpty && RectTransformUtility.RectangleContainsScreenPoint(dropSlot.RectTransform, NonVrInput.MousePosition))
                {
                    DisableDropSlotHighlight(dropSlot);
                    isDraggedOverDropSlot = dropSlot;
                    isDraggedOverDropSlot.SetState(HeroDropSlot.State.Highlighted);
                    setAsEmpty = false;
                }
                else
                {
                    dropSlot.SetState(HeroDropSlot.State.Empty);
                }
            }

            if (setAsEmpty)
            {
                isDraggedOverDropSlot = null;
            }
        }

        /// <summary>
        /// During a drag, pointer enter and exit on an empty slot also set or clear the drop
        /// target, alongside the rectangle test in CheckDropSlotsState. On an occupied slot they
        /// update the hovered hero. An exit clears it only if it still names this slot's hero, so
        /// entering another slot first is not undone.
        /// </summary>
        private void OnSlotHoverStateChanged(HeroDropSlot dropSlot, bool active)
        {
            if (dragButton != null && !dropSlot.IsOccupied)
            {
                isDraggedOverDropSlot = active ? dropSlot : null;
            }

            // Show the mouse over the hero in the drop slot
            if (dropSlot.IsOccupied)
            {
                if (active)
                {
                    hoveredHero = dropSlot.HeroId;
                }
                else if (hoveredHero == dropSlot.HeroId)
                {
                    hoveredHero = BoardPieceId.None;
                }
                UpdateShownHeroOrAdventureInfo();
            }
        }

        /// <summary>
        /// Clears the stored target when it is a different slot; CheckDropSlotsState sets the new
        /// target right after.
        /// </summary>
        private void DisableDropSlotHighlight(HeroDropSlot newSlot)
        {
            if (isDraggedOverDropSlot != null && isDraggedOverDropSlot != newSlot)
            {
                isDraggedOverDropSlot = null;
            }
        }

        /// <summary>
        /// Navigation style changes are blocked for the whole drag. The clone starts exactly over
        /// the source button at its scale, then grows to the drag scale. cursorOffset is taken from
        /// the mouse position even when HandleConfirmInput starts the drag.
        /// </summary>
        private void OnHoldTopRowHeroStarted(NonVrButton button)
        {
            SingleInstanceBehavior<NonVrInput>.Instance.SetWhetherNavigationStyleCanChange(false);
            dragSourceButton = (SkirmishHeroButton)button;
            dragSourceButton.RunAlphaAnimation(1, 0.5f, settings.skirmishModeView.dragButtonAnimTime,
                settings.skirmishModeView.dragButtonAnimType, () => dragSourceButton.ResetButtonAnimation());
            dragButton = GetDraggableHeroButton(button);

            dragButton.OriginPosition = button.transform.position;
            dragButton.transform.position = button.transform.position;
            dragButton.transform.localScale = button.transform.localScale;
            cursorOffset = NonVrInput.MousePosition - button.transform.position;

            dragButton.Enable = true;
            dragButton.SetBool(NonVrButton.Trigger.Highlighted, true);
            dragButton.RunScaleAnimation(dragButton.LocalScale, settings.skirmishModeView.dragbuttonScale,
                settings.skirmishModeView.dragButtonAnimTime, settings.skirmishModeView.dragButtonAnimType);
            // OnTick is added here and removed in OnHoldTopRowHeroEnded, so the clone follows the
            // cursor only between press and release.
            RG.OnTickListener += OnTick;

            // For controller navigation, this will be called by the NavigationStyleClearsSelection delegate
            if (!inControllerMode)
            {
                UpdateShownHeroOrAdventureInfo();
            }
        }

        /// <summary>
        /// Handles mouse hover over a top-row button; buttons that are not SkirmishHeroButton are
        /// ignored.
        /// </summary>
        private void OnHoverTopRowHeroStarted(NonVrButton button)
        {
            if (button is SkirmishHeroButton heroButton)
            {
                hoveredHero = heroButton.pieceId;
                UpdateShownHeroOrAdventureInfo();
            }
        }

        /// <summary>
        /// Clears the hover only if it still names this button's hero, so entering a neighbour
        /// before leaving this one keeps the newer hover.
        /// </summary>
        private void OnHoverTopRowHeroEnded(NonVrButton button)
        {
            if (button is SkirmishHeroButton heroButton && hoveredHero == heroButton.pieceId)
            {
                hoveredHero = BoardPieceId.None;
                UpdateShownHeroOrAdventureInfo();
            }
        }

        /// <summary>
        /// A drop needs a live clone and an empty target slot; otherwise the clone is reset and the
        /// target cleared. Either way, the source button fades back to full alpha.
        /// </summary>
        private void OnHoldTopRowHeroEnded(NonVrButton button)
        {
            RG.OnTickListener -= OnTick;
            if (dragSourceButton != null)
            {
                dragSourceButton.RunAlphaAnimation(0.5f, 1, settings.skirmishModeView.returnToParentAnimTime,
                    settings.skirmishModeView.returnToParentAnimType);
                dragSourceButton = null;
            }

            if (dragButton != null && isDraggedOverDropSlot != null && !isDraggedOverDropSlot.IsOccupied)
            {
                dragButton.ResetButtonAnimation();
                AssignHeroToSlot(isDraggedOverDropSlot);
            }
            else if (dragButton != null)
            {
                dragButton.ResetState();
                dragButton = null;
                isDraggedOverDropSlot = null;
            }

            // For controller navigation, this will be called by the NavigationStyleClearsSelection delegate
            if (!inControllerMode)
            {
                UpdateShownHeroOrAdventureInfo();
            }

            SingleInstanceBehavior<NonVrInput>.Instance.SetWhetherNavigationStyleCanChange(true);
        }

        private void OnTick()
        {
            UpdateDraggedHeroPosition();
        }

        /// <summary>
        /// The clone is moved to dragButtonAnimCache and dragButton is cleared before the
        /// animations start. The slot keeps this clone, so the next drag takes a different one from
        /// the pool.
        /// </summary>
        private void AssignHeroToSlot(HeroDropSlot slot)
        {
            MotherbrainAudio.CharacterSelect(NonVRCameraAudio.Transform, dragButton.pieceId);
            slot.AssignPiece(dragButton);
            UpdateHeroesList();

            dragButtonAnimCache = dragButton;
            dragButton = null;
            dragButtonAnimCache.RunMoveAnimation(dragButtonAnimCache.Position, slot.HeroParentPosition,
                settings.skirmishModeView.dropInSlotAnimTime, settings.skirmishModeView.dropInSlotAnimType);
            dragButtonAnimCache.RunScaleAnimation(dragButtonAnimCache.LocalScale, settings.skirmishModeView.buttonInSlotScale,
                settings.skirmishModeView.dropInSlotAnimTime, settings.skirmishModeView.dropInSlotAnimType);
        }

        /// <summary>
        /// Runs on a slot's SlotCleared event with the clone that slot held. The clone returns to
        /// its source button while fading out, and the hero list and play button are refreshed.
        /// </summary>
        private void OnSlotCleared(HeroDropSlot dropSlot, SkirmishHeroButton heroButton)
        {
            AnimateReturnButtonToParent(heroButton);
            UpdateHeroesList();
        }

        /// <summary>
        /// Animates from the clone's current position and scale back to its stored origin values.
        /// ResetState runs only when the fade finishes.
        /// </summary>
        private void AnimateReturnButtonToParent(SkirmishHeroButton heroButton)
        {
            heroButton.RunMoveAnimation(heroButton.transform.position, heroButton.OriginPosition,
                settings.skirmishModeView.returnToParentAnimTime, settings.skirmishModeView.returnToParentAnimType);
            heroButton.RunScaleAnimation(heroButton.transform.localScale, heroButton.OriginLocalScale,
                settings.skirmishModeView.returnToParentAnimTime, settings.skirmishModeView.returnToParentAnimType);
            heroButton.RunAlphaAnimation(1, 0, settings.skirmishModeView.returnToParentAnimTime,
                settings.skirmishModeView.returnToParentAnimType, () => heroButton.ResetState());
        }

        /// <summary>
        /// Clears every slot and clone and recomputes the play button and hero list.
        /// targetInfoState is set, but the canvas alphas are left as they are.
        /// </summary>
        public override void ResetView()
        {
            targetInfoState = HeroOrAdventureInfoState.ShowAdventureInfo;
            ResetDragButtons();
            foreach (var slot in dropSlots)
            {
                slot.Clear();
            }
            UpdateHeroesList();
        }

        /// <summary>
        /// Logs and returns if BuildCache has not run yet; null entries in a pool are skipped.
        /// </summary>
        private void ResetDragButtons()
        {
            if (dragButtonsCache == null)
            {
                Prototyping.RG.LogError("Skirmish view is not initialized. Make sure to initialize it before enabling the prefab");
                return;
            }

            foreach (var kvp in dragButtonsCache)
            {
                SkirmishHeroButton[] dragClones = kvp.Value;
                foreach (var dragButton in dragClones)
                {
                    dragButton?.ResetState();
                }
            }
        }

        /// <summary>
        /// Jumps straight to the adventure panel with no fade. Any running transition is stopped so
        /// it cannot change the alphas afterwards.
        /// </summary>
        private void ResetToShowAdventureInfo()
        {
            targetInfoState = HeroOrAdventureInfoState.ShowAdventureInfo;
            lastTargetInfoState = HeroOrAdventureInfoState.ShowAdventureInfo;
            adventureSelectionCanvas.alpha = 1;
            heroInfoCanvas.alpha = 0;
            if (activeTransitionAnimation != null)
            {
                StopCoroutine(activeTransitionAnimation);
            }
            isAnimatingInfo = false;
            UpdateInfoControlPrompts();
        }

        /// <summary>
        /// Chooses the panel content in priority order: the info toggle (showing the focused hero),
        /// then a hovered or dragged hero, then adventure info. The hero text refreshes on every
        /// call, but a fade starts only when the target differs from the last one.
        /// </summary>
        private void UpdateShownHeroOrAdventureInfo()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (showingHeroInfo && !isSelectingAdventure)
            {
                targetInfoState = HeroOrAdventureInfoState.ShowHeroInfo;
                // When focus is on the remove row, this reads the HeroId of the focused slot.
                SetHeroDescription(isAddingHero ? heroSelectionButtons[selectedAddHeroIndex].pieceId : dropSlots[selectedRemoveHeroIndex].HeroId);
            }
            else if (HoveredOrDraggedHero != BoardPieceId.None)
            {
                targetInfoState = HeroOrAdventureInfoState.ShowHeroInfo;
                SetHeroDescription(HoveredOrDraggedHero);
            }
            else
            {
                targetInfoState = HeroOrAdventureInfoState.ShowAdventureInfo;
            }

            if (targetInfoState != lastTargetInfoState)
            {
                if (activeTransitionAnimation != null)
                {
                    StopCoroutine(activeTransitionAnimation);
                }

                if (targetInfoState == HeroOrAdventureInfoState.ShowHeroInfo)
                {
                    activeTransitionAnimation = AnimateAdventureToHeroInfo();
                }
                else
                {
                    activeTransitionAnimation = AnimateHeroToAdventureInfo();
                }
                StartCoroutine(activeTransitionAnimation);
                lastTargetInfoState = targetInfoState;
            }
        }

        [Serializable]
        public struct HeroTypeImage
        {
            public BoardPieceId heroType;
            public Sprite sprite;
        }

        /// <summary>
        /// In controller mode the portrait follows the focused button or slot, not the given id.
        /// The title, subtitle and lore text always use the given id.
        /// </summary>
        private void SetHeroDescription(BoardPieceId id)
        {
            var heroId = id;

            if (inControllerMode)
            {
                heroId = isAddingHero ? heroSelectionButtons[selectedAddHeroIndex].pieceId : dropSlots[selectedRemoveHeroIndex].HeroId;
            }

            foreach (var mapping in heroImageMappings)
            {
                if (mapping.heroType == heroId)
                {
                    heroBigImage.sprite = mapping.sprite;
                    break;
                }
            }

            var localizationKeys = MotherbrainLocalization.GetHeroLocalizationKeys(id);
            heroTitleLocalizer.ShowString(localizationKeys.NameKey);
            heroSubtitleLocalizer.ShowString(localizationKeys.SubTitleKey);
            heroDescriptionLocalizer.ShowString(localizationKeys.LoreKey);
        }

        /// <summary>
        /// Fades the adventure panel out, then the hero panel in, one step per frame. Each step
        /// removes deltaTime / hideInfoAnimTime, so with the defaults a fade from full alpha takes
        /// about 0.3 s. It takes less when an interrupted fade left the alpha partway.
        /// </summary>
        private IEnumerator AnimateAdventureToHeroInfo()
        {
            isAnimatingInfo = true;
            UpdateInfoControlPrompts();
            while (adventureSelectionCanvas.alpha > 0)
            {
                adventureSelectionCanvas.alpha = Mathf.Max(0, adventureSelectionCanvas.alpha - Time.deltaTime / hideInfoAnimTime);
                yield return new WaitForEndOfFrame();
            }

            while (heroInfoCanvas.alpha < 1)
            {
                heroInfoCanvas.alpha = Mathf.Min(1, heroInfoCanvas.alpha + Time.deltaTime / showInfoAnimTime);
                yield return new WaitForEndOfFrame();
            }
            isAnimatingInfo = false;
            UpdateInfoControlPrompts();

            yield return null;
        }

        /// <summary>
        /// Mirrors AnimateAdventureToHeroInfo with the two panels swapped.
        /// </summary>
        private IEnumerator AnimateHeroToAdventureInfo()
        {
            isAnimatingInfo = true;
            UpdateInfoControlPrompts();
            while (heroInfoCanvas.alpha > 0)
            {
                heroInfoCanvas.alpha = Mathf.Max(0, heroInfoCanvas.alpha - Time.deltaTime / hideInfoAnimTime);
                yield return new WaitForEndOfFrame();
            }

            while (adventureSelectionCanvas.alpha < 1)
            {
                adventureSelectionCanvas.alpha = Mathf.Min(1, adventureSelectionCanvas.alpha + Time.deltaTime / showInfoAnimTime);
                yield return new WaitForEndOfFrame();
            }
            isAnimatingInfo = false;
            UpdateInfoControlPrompts();

            yield return null;
        }

        /// <summary>
        /// All three prompts are hidden together while a fade runs and shown again when it ends.
        /// </summary>
        private void UpdateInfoControlPrompts()
        {
            bool shouldShowAny = !isAnimatingInfo;
            adventureControlPrompt.gameObject.SetActive(shouldShowAny);
            normalHeroInfoControlPrompt.gameObject.SetActive(shouldShowAny);
            demoHeroInfoControlPrompt.gameObject.SetActive(shouldShowAny);
        }

        /// <summary>
        /// A clone is free when its GameObject is inactive in the hierarchy; the first free one is
        /// returned.
        /// </summary>
        private SkirmishHeroButton GetDraggableHeroButton(NonVrButton button)
        {
            foreach (SkirmishHeroButton heroButton in dragButtonsCache[button])
            {
                if (!heroButton.gameObject.activeInHierarchy)
                {
                    return heroButton;
                }
            }
            throw new Exception("dragButtonsCache is to small");
        }

        private int ChosenHeroesCount()
        {
            int counter = 0;
            foreach (var dropSlot in dropSlots)
            {
                counter += dropSlot.IsOccupied ? 1 : 0;
            }

            return counter;
        }

        /// <summary>
        /// The array holds the hero ids of occupied slots in slot order, skipping empty ones. For
        /// example, heroes in slots 0 and 2 give a two-element array.
        /// </summary>
        private void UpdateHeroesList()
        {
            playButton.interactable = CanStartGame();
            var selectedHeroes = new List<CharacterSelectData>();
            foreach (var dropslot in dropSlots)
            {
                if (dropslot.IsOccupied)
                {
                    selectedHeroes.Add(new CharacterSelectData(dropslot.HeroId));
                }
            }

            heroesSetupUpdated?.Invoke(selectedHeroes.ToArray());
        }

        /// <summary>
        /// Shows only the leaves whose game type matches. A type with no leaf hides them all and
        /// makes GetCurrentGameTypeLeafIndex return -1, which turns off the gamepad adventure
        /// switch.
        /// </summary>
        public override void SetSelectedSkirmishAdventureType(LevelSequence.GameType gameType)
        {
            currentGameType = gameType;

            foreach (var leaf in adventureLeafs)
            {
                bool isActive = leaf.gameType == gameType;
                leaf.normalLeaf.SetActive(isActive);
                leaf.demoLeaf.SetActive(isActive);
            }
            // The play button is recomputed here because CanStartGame also checks the game type.
            playButton.interactable = CanStartGame();
        }

        public override void SetAdventureSelectedCallback(Action<LevelSequence.GameType> adventureSelectedCallback)
        {
        }

        /// <summary>
        /// Holds one adventure's normal and demo leaflet objects, built in Initialize from leaves
        /// paired by index.
        /// </summary>
        [Serializable]
        private struct SkirmishAdventureLeaf
        {
            public LevelSequence.GameType gameType;
            public GameObject normalLeaf;
            public GameObject demoLeaf;
        }

        private bool IsDisallowedInDemo(LevelSequence.GameType gameType) => false;
        /// <summary>
        /// The play button is enabled only with at least one occupied slot and a current game type
        /// that passes IsDisallowedInDemo.
        /// </summary>
        private bool CanStartGame() => ChosenHeroesCount() > 0 && !IsDisallowedInDemo(currentGameType);
    }
}
