/*
 * Holds the selected save slot for one game mode, set in the inspector, and shows it through a
 * save slot view. Previous and next buttons, and outside callers of the same methods, step the
 * slot through SaveGameManager. Every assignment to the slot raises SelectedSaveSlotChanged.
 */
using Fidelity;
using UnityEngine;
using Ui = Boardgame.NonVR.Ui;

namespace Boardgame.NonVR.Save
{
    public class NonVrSaveSlotSelectionViewController : MonoBehaviour
    {
        [SerializeField] private GameHub.GameMode gameMode;
        [SerializeField] private NonVrSaveSlotView saveSlotView;
        [SerializeField] private Ui.NonVrButton previousSaveSlotButton;
        [SerializeField] private Ui.NonVrButton nextSaveSlotButton;

        public delegate void SelectedSaveSlotChangedDelegate(int selectedSaveSlot);
        public event SelectedSaveSlotChangedDelegate SelectedSaveSlotChanged;

        private void Awake()
        {
            previousSaveSlotButton.clickCallback = OnPreviousSaveSlotButtonClicked;
            nextSaveSlotButton.clickCallback = OnNextSaveSlotButtonClicked;
        }
        
        public void Initialize(SaveGameManagerHolder saveGameManagerHolder)
        {
            saveSlotView.Initialize(saveGameManagerHolder);
        }

        public GameHub.GameMode GameMode => gameMode;

        public bool IsSelectedSaveSlotOccupied
        {
            get { return saveSlotView.IsSaveSlotOccupied; }
        }

        public int SelectedSaveSlot
        {
            get { return saveSlotView.SaveSlot; }
            set
            {
                // The view refreshes before the event fires, so handlers that read
                // IsSelectedSaveSlotOccupied see the new slot's state; the event fires even when
                // the value is unchanged.
                saveSlotView.SaveSlot = value;
                SelectedSaveSlotChanged?.Invoke(value);
            }
        }

        public void OnPreviousSaveSlotButtonClicked()
        {
            // The game mode is reduced to a skirmish flag before SaveGameManager picks the
            // neighbouring slot.
            SelectedSaveSlot = SaveGameManager.GetPreviousSaveSlot(SelectedSaveSlot, gameMode == GameHub.GameMode.Skirmish);
        }

        public void OnNextSaveSlotButtonClicked()
        {
            SelectedSaveSlot = SaveGameManager.GetNextSaveSlot(SelectedSaveSlot, gameMode == GameHub.GameMode.Skirmish);
        }

        public int SaveSlotCount
        {
            get { return 3; }
        }
    }
}
