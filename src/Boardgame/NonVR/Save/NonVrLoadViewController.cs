/*
 * Lets the player step through save slots and load the chosen one. Initialize passes the
 * save-manager holder to the slot selection controller and subscribes to its slot-change event. On
 * non-VR platforms it also subscribes to menu navigate and change-selection input. Input steps and
 * the arrow buttons both end in the selection controller's previous or next methods, and its
 * setter raises the event that enables the load button only for occupied slots. The load button
 * hands the current slot to the action given to Initialize.
 */
using Fidelity;
using UnityEngine;
using Ui = Boardgame.NonVR.Ui;

namespace Boardgame.NonVR.Save
{
    public class NonVrLoadViewController : MonoBehaviour
    {
        [SerializeField] private NonVrSaveSlotSelectionViewController saveSlotSelectionViewController;
        [SerializeField] private Ui.NonVrButton loadSelectedSaveSlotButton;

        private System.Action<int> loadSaveSlotAction;

        private void Awake()
        {
            // Plain assignment replaces any callback already on the button rather than adding to
            // it.
            loadSelectedSaveSlotButton.clickCallback = OnLoadSelectedSaveSlotButtonClicked;
        }

        private void OnDestroy()
        {
            // Pairs with the subscriptions in Initialize; on VR platforms no input handlers were
            // added, so only the event is removed.
            saveSlotSelectionViewController.SelectedSaveSlotChanged -= OnSelectedSaveSlotChanged;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                NonVrInput.Instance.InputSystem.Menu.navigate.performed -= HandleNavigateInput;
                NonVrInput.Instance.InputSystem.Menu.changeSelection.performed -= HandleTriggerInput;
            }
        }

        private void OnEnable()
        {
            bool skirmish = GameMode == GameHub.GameMode.Skirmish;
            // Going through the selection controller's setter refreshes the slot view and raises
            // SelectedSaveSlotChanged, so once Initialize has subscribed, the load button's
            // interactable state is recomputed for the default slot.
            SelectedSaveSlot = SaveGameManager.GetDefaultSaveSlot(skirmish);

            TryAutoSelectButton();
        }

        private void TryAutoSelectButton()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && isActiveAndEnabled && NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection())
            {
                NonVrUiUtils.SetCurrentSelectedObject(loadSelectedSaveSlotButton.gameObject);
            }
        }

        public void Initialize(SaveGameManagerHolder saveGameManagerHolder, System.Action<int> loadSaveSlotAction)
        {
            this.loadSaveSlotAction = loadSaveSlotAction;

            saveSlotSelectionViewController.SelectedSaveSlotChanged += OnSelectedSaveSlotChanged;
            saveSlotSelectionViewController.Initialize(saveGameManagerHolder);

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                NonVrInput.Instance.InputSystem.Menu.navigate.performed += HandleNavigateInput;
                NonVrInput.Instance.InputSystem.Menu.changeSelection.performed += HandleTriggerInput;
            }
        }
        
        /// <summary>
        /// The horizontal axis is rounded to an int. For example 0.7 becomes 1 and moves one slot,
        /// while 0.3 becomes 0 and is ignored.
        /// </summary>
        private void HandleNavigateInput(Vector2 input)
        {
            int change = Mathf.RoundToInt(input.x);
            if (change != 0)
            {
                ChangeSlot(change);
            }
        }

        private void HandleTriggerInput(float input)
        {
            // Only the sign of the trigger value matters: -0.2 steps back one slot and 0.9 steps
            // forward one, while exactly 0 does nothing.
            int change = 0;
            if (input < 0)
            {
                change = -1;
            }
            else if (input > 0)
            {
                change = 1;
            }

            if (change != 0)
            {
                ChangeSlot(change);
            }
        }

        private void ChangeSlot(int changeDelta)
        {
            // The input subscriptions stay live while the object is disabled, so this check drops
            // steps that arrive while the view is hidden.
            if (!isActiveAndEnabled)
            {
                return;
            }
            
            if (changeDelta < 0)
            {
                saveSlotSelectionViewController.OnPreviousSaveSlotButtonClicked();
            }
            else
            {
                saveSlotSelectionViewController.OnNextSaveSlotButtonClicked();
            }
            
            // Reselects the load button after each step so that navigation needing a selection
            // keeps one.
            TryAutoSelectButton();
        }

        public GameHub.GameMode GameMode
        {
            get { return saveSlotSelectionViewController.GameMode; }
        }

        private int SelectedSaveSlot
        {
            get { return saveSlotSelectionViewController.SelectedSaveSlot; }
            set
            {
                saveSlotSelectionViewController.SelectedSaveSlot = value;
            }
        }

        private void OnSelectedSaveSlotChanged(int selectedSaveSlot)
        {
            loadSelectedSaveSlotButton.interactable = saveSlotSelectionViewController.IsSelectedSaveSlotOccupied;
        }

        private void OnLoadSelectedSaveSlotButtonClicked()
        {
            loadSaveSlotAction?.Invoke(SelectedSaveSlot);
        }
    }
}
