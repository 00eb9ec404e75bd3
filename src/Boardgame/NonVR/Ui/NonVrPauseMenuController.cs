/*
 * Connects the pause menu view's buttons to game actions: bug reporting, leaving the game, and
 * resuming, which also brings back the right PVP view. It fills in account details once, adds a
 * version warning when a version check says an update is needed, and refreshes floor details each
 * time the menu is enabled. Init must run once, after the Pause view exists in the global canvas
 * system. The initialized flag is set last, so floor updates are ignored until wiring is complete.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using Fidelity.Localization;
using Boardgame.Ui.LobbyMenu;
using Boardgame.BoardEntities;
using Prototyping;

namespace Boardgame.NonVR.Ui
{
    public class NonVrPauseMenuController : StartupBehaviour
    {
        [SerializeField] private string updateNeededWarningLocalizationKey = "Ui/versionControl/versionNumberWarning";

        private NonVrPauseMenuView nonVrPauseMenuView = null;

        private HelpPageController helpPageController = null;

        private VersionValidation.IVersionValidator versionValidator;
        private bool versionValidationComplete = false;

        private IEnumerator activeBugReportSequence;
        private const float bugReportSendingDelay = 2f; // Simulate a network delay

        private bool initialized = false;

        public override void InternalSetup() {}

        public override void Init()
        {
            // The view is found in the children of the Pause canvas view.
            GameObject pauseViewObject = GlobalCanvasSystem.GetView(NonVrCanvasId.Pause);
            nonVrPauseMenuView = pauseViewObject.GetComponentInChildren<NonVrPauseMenuView>();

            // Reset controller navigation to default selectable for controller interaction style, otherwise retain menu button selection for other interaction styles
            gameContext.nonVr.Input.NavigationStyleResetsSelection += nonVrPauseMenuView.ResetSelection;
            gameContext.nonVr.Input.NavigationStyleClearsSelection += nonVrPauseMenuView.ClearSelectionIfAble;

            nonVrPauseMenuView.showReportBugPageButton.clickCallback = () =>
            {
                // Stops any report that is still sending, so its later completion text cannot
                // overwrite the page that was just reopened.
                if (activeBugReportSequence != null) { StopCoroutine(activeBugReportSequence); }
                nonVrPauseMenuView.ShowSubView(NonVrPauseMenuView.PauseMenuSubView.ReportBug);
                nonVrPauseMenuView.ShowBugReportStatus(false);
            };
            nonVrPauseMenuView.cancelReportBugButton.clickCallback = () =>
            {
                nonVrPauseMenuView.ShowDefaultSubView();
            };
            nonVrPauseMenuView.confirmReportBugButton.clickCallback = SendBugReport;

            nonVrPauseMenuView.showExitPageButton.clickCallback = () =>
            {
                nonVrPauseMenuView.ShowSubView(NonVrPauseMenuView.PauseMenuSubView.Quit);
            };
            nonVrPauseMenuView.rejectExitButton.clickCallback = () =>
            {
                nonVrPauseMenuView.ShowDefaultSubView();
            };
            // Leaving goes through the loading screen first; see
            // ShowLoadingScreenAndLeaveCurrentGame.
            nonVrPauseMenuView.acceptExitButton.clickCallback = ShowLoadingScreenAndLeaveCurrentGame;

            nonVrPauseMenuView.closeMenuButton.clickCallback = () =>
            {
                nonVrPauseMenuView.ShowDefaultSubView();
                GlobalCanvasSystem.SetState(NonVrCanvasState.Playing);

                //ensures the correct scoreboard or shop view is shown when the menu is closed
                if (GameHub.GetGameMode == GameHub.GameMode.PVP)
                {
                    var currentState = gameContext.gameStateMachine.GetCurrentGameState();
                    // The shop is shown again only during the PVP shopping state and only for a
                    // player on a team. Every other PVP case returns to the scoreboard.
                    if (currentState == GameStates.PVPShoppingState && PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID) != Boardgame.BoardEntities.Team.None)
                    {
                        GlobalCanvasSystem.EnableView(true, NonVrCanvasId.PVPShop, true);
                        return;
                    }
                    GlobalCanvasSystem.EnableView(true, NonVrCanvasId.PVPScoreBoard, true);
                }
            };
            
            nonVrPauseMenuView.cosmeticsViewController.InitProgressionView(gameContext);
            nonVrPauseMenuView.settingsViewController.InjectContext(gameContext);
            helpPageController = new HelpPageController(nonVrPauseMenuView.helpPageView);

            string playerId = gameContext.playerDataController.GetAccountID();
            string playerName = gameContext.playerDataController.GetAccountName();
            nonVrPauseMenuView.SetAccountDetails(playerId, playerName);

            // Runs on every enable of the view, so the floor details follow the current scene and
            // floor index.
            nonVrPauseMenuView.AssignOnEnableCallback(UpdateFloorInformation);
            
            versionValidator = gameContext.versionValidator;
            // The coroutine waits for the validator, so Init does not block.
            StartCoroutine(CheckVersionValidation());

            initialized = true;
        }

        private void ShowLoadingScreenAndLeaveCurrentGame()
        {
            // Subscribes before showing the loading screen, so the room is left only after the
            // show animation finishes.
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete += LeaveCurrentGame;
            GlobalCanvasSystem.SetLoadingState(false);
        }

        private void LeaveCurrentGame() 
        {
            // Unsubscribes itself, so later loading screens do not trigger another leave.
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete -= LeaveCurrentGame;

            if (GameHub.IsOnboarding)
            {
                SerializableEventQueue.GetInstance().PauseExecution = false;
            }
            
            gameContext.gameStateMachine.LeaveRoom(true);
        }

        private void SendBugReport()
        {
            // The running sequence is kept so that reopening the report page can stop it.
            activeBugReportSequence = SendBugReportSequence();
            StartCoroutine(activeBugReportSequence);
        }

        private IEnumerator SendBugReportSequence()
        {
            // The log is saved first. After that the page shows the sending status, then after the
            // fixed delay it shows completion, whatever the state of the save.
            Prototyping.RG.SaveLogFileAllClients();

            nonVrPauseMenuView.ShowBugReportStatus(true);
            yield return new WaitForSeconds(bugReportSendingDelay);
            nonVrPauseMenuView.ShowBugReportSendComplete();
        }

        private IEnumerator CheckVersionValidation() 
        {
            // Checks once per frame until validation has stopped and a result is ready. There is
            // no timeout.
            while (versionValidator.IsValidating == true || versionValidator.HasResult == false) { yield return null; }
            versionValidationComplete = true;

            if (versionValidator.GetValidationResult().updateNeeded == true)
            {
                // The update warning is localized, then added to the version label.
                string text = Fidelity.Singleton.Singleton<Locale>.Instance.GetString(updateNeededWarningLocalizationKey);
                nonVrPauseMenuView.AppendToVersion(text);
            }
        }

        private void UpdateFloorInformation()
        {
            // Ignores enables that happen before Init has finished.
            if(initialized) nonVrPauseMenuView.SetFloorInformation(gameContext.gameStateMachine.currentSceneName, gameContext.gameStateMachine.currentFloorIndex);
        }
    }
}
