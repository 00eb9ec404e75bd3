/*
 * Drives the first screen of a load menu, which shows one of three panels: a query offering new or
 * resumed play, the new-game panel, or the resume panel. Enabling the object or calling
 * ReturnToQueryState picks the top-level panel. That is the query panel only when a save can be
 * resumed, and the new-game panel otherwise. Button callbacks switch panels through the ViewState
 * setter, which also decides which back buttons show. Initialize must run before the first enable,
 * because CanResumeGame reads the stored holder without a null check.
 */
using Fidelity;
using UnityEngine;
using UnityEngine.Serialization;
using Ui = Boardgame.NonVR.Ui;

namespace Boardgame.NonVR.Save
{
    public class NonVrLoadQueryViewController : MonoBehaviour
    {
        private enum LoadViewState
        {
            Query = 0,
            NewGame = 1,
            ResumeGame = 2
        }

        [SerializeField] private GameObject queryElements;
        [SerializeField] private GameObject newGameElements;
        [SerializeField] private GameObject resumeGameElements;
        [SerializeField] private Ui.DesktopMenuButton backToMainMenuButton;
        [SerializeField] private Ui.NonVrButton newGameButton;
        [SerializeField] private Ui.NonVrButton resumeGameButton;
        [SerializeField] private Ui.NonVrButton newGameBackButton;
        [SerializeField] private Ui.NonVrButton resumeGameBackButton;
        [SerializeField] private NonVrLoadViewController loadViewController;
        [SerializeField] private Ui.DefaultSelection defaultSelector;

        private SaveGameManagerHolder saveGameManagerHolder;
        private LoadViewState currentViewState;

        private void Awake()
        {
            // Each += here has a matching -= in OnDestroy, so the buttons keep no handlers
            // pointing at a destroyed controller.
            newGameButton.clickCallback += OnNewGameButtonClicked;
            resumeGameButton.clickCallback += OnResumeGameButtonClicked;
            newGameBackButton.clickCallback += OnNewGameBackButtonClicked;
            resumeGameBackButton.clickCallback += OnResumeGameBackButtonClicked;
        }

        private void OnDestroy()
        {
            newGameButton.clickCallback -= OnNewGameButtonClicked;
            resumeGameButton.clickCallback -= OnResumeGameButtonClicked;
            newGameBackButton.clickCallback -= OnNewGameBackButtonClicked;
            resumeGameBackButton.clickCallback -= OnResumeGameBackButtonClicked;
        }

        private void OnEnable()
        {
            GoToTopLevelQueryState();
        }

        private void GoToTopLevelQueryState()
        {
            bool canResumeGame = CanResumeGame;
            
            // When no save can be resumed, the query panel is skipped and the new-game panel
            // becomes the top level; the resume button's interactable flag follows the same
            // result.
            ViewState = canResumeGame ? LoadViewState.Query : LoadViewState.NewGame;

            resumeGameButton.interactable = canResumeGame;
        }

        public void Initialize(SaveGameManagerHolder saveGameManagerHolder, System.Action<int> loadSaveSlotAction)
        {
            this.saveGameManagerHolder = saveGameManagerHolder;

            loadViewController.Initialize(saveGameManagerHolder, loadSaveSlotAction);
        }
        
        private bool CanResumeGame
        {
            get
            {
                // On PlayStation 5 a pending activity intent makes this return false, and the read
                // also clears that intent through ResetActivityIntent, so the getter changes state
                // on that platform.
                if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
                {
                    // only allow resuming via save game if we launched into this scene from the multiplayer activity
                    bool launchedViaStandardActivity = Networking.Ps5ManagerFactory.GetOrCreatePs5Manager().HasActivityIntent();
                    
                    if (launchedViaStandardActivity)
                    {
                        Networking.Ps5ManagerFactory.GetOrCreatePs5Manager().ResetActivityIntent();
                        
                        return false;
                    }
                }
                
                // Skirmish and other modes are checked separately; a result of -1 from
                // GetFirstOccupiedSaveSlot, or a missing manager, means there is nothing to
                // resume.
                bool skirmish = loadViewController.GameMode == GameHub.GameMode.Skirmish;
                var saveGameManager = saveGameManagerHolder.instance;

                return saveGameManager != null && saveGameManager.GetFirstOccupiedSaveSlot(skirmish) != -1;
            }
        }

        private LoadViewState ViewState
        {
            set
            {
                currentViewState = value;

                queryElements.SetActive(value == LoadViewState.Query);
                newGameElements.SetActive(value == LoadViewState.NewGame);
                resumeGameElements.SetActive(value == LoadViewState.ResumeGame);
                
                // The new-game back button shows only when a query panel exists to return to; the
                // main-menu button shows on the query panel, or on the new-game panel when that
                // panel is the top level.
                bool canResumeGame = CanResumeGame;
                
                newGameBackButton.gameObject.SetActive(canResumeGame);
                backToMainMenuButton.gameObject.SetActive(value == LoadViewState.Query || !canResumeGame);
            }
        }

        private void OnNewGameBackButtonClicked()
        {
            ViewState = LoadViewState.Query;
        }

        private void OnResumeGameBackButtonClicked()
        {
            ViewState = LoadViewState.Query;
        }

        private void OnNewGameButtonClicked()
        {
            ViewState = LoadViewState.NewGame;
        }

        private void OnResumeGameButtonClicked()
        {
            ViewState = LoadViewState.ResumeGame;
        }

        public bool InTopLevelQueryState
        {
            get
            {
                // NewGame counts as top level only when nothing can be resumed, the same choice
                // GoToTopLevelQueryState makes.
                return currentViewState == LoadViewState.Query ||
                       (currentViewState == LoadViewState.NewGame && !CanResumeGame);
            }
        }
        
        public void ReturnToQueryState()
        {
            GoToTopLevelQueryState();

            // On non-VR platforms, navigation styles that need an initialized selection get the
            // default selectable reapplied after the reset; inactive objects are skipped.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && isActiveAndEnabled &&
                NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection())
            {
                defaultSelector.ApplyDefaultSelectable(false);
            }
        }
    }
}
