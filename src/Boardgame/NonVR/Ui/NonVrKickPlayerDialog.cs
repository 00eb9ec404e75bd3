/*
 * Drives the dialog that lets the user kick, ban or report a player, and switches between its main
 * view and the report views. Button clicks are turned into DialogResult or UserReportType values
 * and passed to callbacks that the owner sets before use. On non-VR platforms, when the current
 * navigation style needs an initial selection, the default selectable of the shown view is picked
 * after a short delay. Input events can also reset or clear that selection.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Boardgame.Networking;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
	public class NonVrKickPlayerDialog : MonoBehaviour
	{
		public enum DialogResult
		{
			Cancel,
			Kick,
			KickAndBan,
			Report
		}

		private enum ManagePlayerViewState
		{
			UserReportSelectType,
			UserReportSending,
			UserReportSend,
			MainDialog
		}
		
		[SerializeField] private LocalizedText playerNameMainView;
		[SerializeField] private LocalizedText playerNameReportView;
		
		[Space]
		[SerializeField] private NonVrButton kickButton;
		[SerializeField] private NonVrButton kickAndBanButton;
		[SerializeField] private NonVrButton reportUserButton;
		[SerializeField] private NonVrButton cancelButton;
		
		[Space]
		[SerializeField] private DefaultSelection defaultSelectionMainView;
		[SerializeField] private DefaultSelection defaultSelectionUserReportView;
		[SerializeField] private DefaultSelection defaultSelectionUserReportSendView;

		
		[Space]
		[SerializeField] private GameObject dialogMainView; 
		[SerializeField] private GameObject dialogReportUserViewAll;
		[SerializeField] private GameObject dialogReportUserViewMain;
		[SerializeField] private GameObject dialogReportUserViewSending;
		[SerializeField] private GameObject dialogReportUserViewSend;
		
		[Space]
		[SerializeField] private UserReportButtonsArray[] userReportButtons;
		[SerializeField] private NonVrButton reportSendCloseButton;
		
		[Serializable]
		private struct UserReportButtonsArray
		{
			public UserReportType reportType;
			public NonVrButton button;
		}
		
		/// <summary>
		/// Milliseconds passed to Task.Delay before a default selection is applied, so a newly
		/// shown view has time to become active.
		/// </summary>
		private const int DelayBeforeInitialSelection = 200;
		
		private Action<DialogResult> dialogResultCallback;
		private Action<UserReportType> userReportResultDelegate;
		private ManagePlayerViewState managePlayerViewState;

		/// <summary>
		/// Each click forwards to the callbacks set by SetDialogResultCallback and
		/// SetUserReportResultCallback, so those must be set before any button can be clicked.
		/// </summary>
		private void Awake()
		{
			kickButton.clickCallback = () => { InvokeDialogResultCallback(DialogResult.Kick); };
			kickAndBanButton.clickCallback = () => { InvokeDialogResultCallback(DialogResult.KickAndBan); };
			reportUserButton.clickCallback = () => { InvokeDialogResultCallback(DialogResult.Report); };
			cancelButton.clickCallback = () => { InvokeDialogResultCallback(DialogResult.Cancel); };

			// Non VR inputs
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection += ResetAllViewsSelection;
				SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection += ClearSelection;
			}
			
			foreach (var reportButton in userReportButtons)
			{
				// In C# the foreach variable is a fresh copy on each iteration, so each lambda
				// keeps its own report type.
				reportButton.button.clickCallback = () => { InvokeUserReportButtonClicked(reportButton.reportType); };
			}
		}

		private void OnEnable()
		{
			UpdateMainViewDefaultSelection();
		}

		/// <summary>
		/// Only the master client can use kick and kick-and-ban; the report and cancel buttons are
		/// left as they are.
		/// </summary>
		public void SetupMainView(bool isMasterClient)
		{
			kickButton.interactable = isMasterClient;
			kickAndBanButton.interactable = isMasterClient;

			SetViewState(ManagePlayerViewState.MainDialog);
		}

		public async void ShowReportUserViewMainState()
		{
			managePlayerViewState = ManagePlayerViewState.UserReportSelectType;
			SetViewState(ManagePlayerViewState.UserReportSelectType);
			
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && SingleInstanceBehavior<NonVrInput>.Instance.CurrentNavigationStyleRequiresInitializedSelection())
			{
				await Task.Delay(DelayBeforeInitialSelection);
				ResetSelection(defaultSelectionUserReportView);
			}
		}

		/// <summary>
		/// Shows the sending view for 2000 ms, then the sent view, then after another 200 ms
		/// selects that view's default button and binds the close button to onComplete.
		/// </summary>
		public async void ShowReportSendState(Action onComplete) {

			SetViewState(ManagePlayerViewState.UserReportSending);

			await Task.Delay(2000);
			SetViewState(ManagePlayerViewState.UserReportSend);

			await Task.Delay(DelayBeforeInitialSelection);
			ResetSelection(defaultSelectionUserReportSendView);

			reportSendCloseButton.clickCallback = () => {
				onComplete?.Invoke();
			};
		}

		private void SetViewState(ManagePlayerViewState state)
		{
			// Exactly one of the main view and the three report sub-views is active; for example,
			// UserReportSending turns on the shared report container and the sending view and
			// hides everything else.
			dialogReportUserViewMain.SetActive(state == ManagePlayerViewState.UserReportSelectType);
			dialogReportUserViewSend.SetActive(state == ManagePlayerViewState.UserReportSend);
			dialogReportUserViewSending.SetActive(state == ManagePlayerViewState.UserReportSending);
			
			dialogReportUserViewAll.SetActive(state != ManagePlayerViewState.MainDialog);
			dialogMainView.SetActive(state == ManagePlayerViewState.MainDialog);
		}


		/// <summary>
		/// Called from OnEnable and by the controller when it returns to the main view; it does
		/// nothing on VR platforms or with navigation styles that need no initial selection.
		/// </summary>
		public async void UpdateMainViewDefaultSelection()
		{
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && SingleInstanceBehavior<NonVrInput>.Instance.CurrentNavigationStyleRequiresInitializedSelection())
			{
				await Task.Delay(DelayBeforeInitialSelection);
				ResetSelection(defaultSelectionMainView);
			}
		}

		public void SetPlayerName(string playerName)
		{
			playerNameMainView.ShowString(playerName);
			playerNameReportView.ShowString(playerName);
		}

		public void SetDialogResultCallback(Action<DialogResult> onDialogResult)
		{
			// Null is rejected here, so a missing callback fails at setup instead of on a click.
			dialogResultCallback = onDialogResult ?? throw new ArgumentNullException(nameof(onDialogResult));
		}

		public void SetUserReportResultCallback(Action<UserReportType> onUserReportResult)
		{
			userReportResultDelegate = onUserReportResult ?? throw new ArgumentNullException(nameof(onUserReportResult));
		}

		private IEnumerator ResetSelectionAfterDelay(DefaultSelection selection, float duration)
		{
			yield return new WaitForSecondsRealtime(duration);
			ResetSelection(selection);
		}

		private void ResetAllViewsSelection()
		{
			ResetSelection(defaultSelectionMainView);
			ResetSelection(defaultSelectionUserReportView);
		}

		private void ResetSelection(DefaultSelection selection)
		{
			// Skips views that are not shown, so a reset aimed at a hidden view, or made while
			// this dialog is inactive, has no effect.
			if (isActiveAndEnabled && selection.GetDefaultSelectable().activeInHierarchy)
			{
				selection.ApplyDefaultSelectable(false);
			}
		}

		private void ClearSelection()
		{
			NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
		}

		private void InvokeDialogResultCallback(DialogResult dialogResult)
		{
			dialogResultCallback.Invoke(dialogResult);
		}

		private void InvokeUserReportButtonClicked(UserReportType reportType)
		{
			userReportResultDelegate.Invoke(reportType);
		}
	}
}
