/*
 * Runs the flow for kicking or reporting another player: it opens the dialog for a slot, switches
 * the global canvas into the kick state and restores the earlier state when the dialog closes.
 * Button results come back through OnDialogResult, which sends a kick event on the event queue or
 * switches the dialog to its report view. Report choices come back through OnUserReportResult,
 * which builds a report about the remembered player and passes it to the reporting controller.
 * ShowKickDialog must run first, because it sets the player id and the callbacks that the later
 * steps use.
 */
using System;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;
using Prototyping;

namespace Boardgame.NonVR.Ui
{
	public class NonVrKickPlayerController
	{
		public bool IsOpen => isOpen;

		private readonly NonVrKickPlayerDialog kickPlayerDialog;
		private readonly SerializableEventQueue eventQueue;
		private readonly INetworkController networkController;
		/// <summary>
		/// Both delegates are created once in the constructor, so the same instances are handed to
		/// the dialog each time it opens.
		/// </summary>
		private readonly Action<NonVrKickPlayerDialog.DialogResult> dialogResultDelegate;
		private readonly Action<UserReportType> userReportResultDelegate;
		private readonly UserReportingController userReporting;
		private readonly GameContext gameContext;

		private PlayerId kickedPlayerId;
		private NonVrCanvasState previousCanvasState;
		private bool isOpen;


		public NonVrKickPlayerController(NonVrKickPlayerDialog kickPlayerDialog, GameContext gameContext)
		{
			this.kickPlayerDialog = kickPlayerDialog;
			eventQueue = gameContext.serializableEventQueue;
			networkController = gameContext.networkController;
			dialogResultDelegate = OnDialogResult;
			userReportResultDelegate = OnUserReportResult;
			userReporting = gameContext.userReporting;
			this.gameContext = gameContext;
		}

		/// <summary>
		/// True only when the slot maps to a valid player who is not the local player, so an empty
		/// slot or the local player cannot be targeted.
		/// </summary>
		public bool CanKickPlayer(int playerSlot)
		{
			var kickedPlayerId = PlayerHub.GetPlayerFromSlot(playerSlot);
			return kickedPlayerId != PlayerId.Invalid && kickedPlayerId != networkController.PlayerID;
		}

		public void ShowKickDialog(int kickedPlayerSlot)
		{
			isOpen = true;
			kickedPlayerId = PlayerHub.GetPlayerFromSlot(kickedPlayerSlot);
			var kickedPlayerName = PlayerHub.GetFilteredPlayerNickName(kickedPlayerId);
			kickPlayerDialog.SetPlayerName(kickedPlayerName);
			kickPlayerDialog.SetDialogResultCallback(dialogResultDelegate);
			kickPlayerDialog.SetUserReportResultCallback(userReportResultDelegate);
			// Saved before the state switch so OnDialogResult can return to whatever screen was
			// showing.
			previousCanvasState = GlobalCanvasSystem.CurrentState;
			kickPlayerDialog.SetupMainView(networkController.IsMasterClient);
			GlobalCanvasSystem.SetState(NonVrCanvasState.KickPlayerDialog);
		}

		private void OnDialogResult(NonVrKickPlayerDialog.DialogResult dialogResult)
		{
			// Report keeps the dialog open and the canvas in its kick state; every other result
			// closes the dialog first and then acts.
			if (dialogResult != NonVrKickPlayerDialog.DialogResult.Report)
			{
				GlobalCanvasSystem.SetState(previousCanvasState);
				isOpen = false;
			}

			switch (dialogResult)
			{
				case NonVrKickPlayerDialog.DialogResult.Cancel:
					break;
				case NonVrKickPlayerDialog.DialogResult.Kick:
					SendKickPlayerEvent(eventQueue, KickPlayerMode.Kick, kickedPlayerId);
					break;
				case NonVrKickPlayerDialog.DialogResult.KickAndBan:
					// Ban is sent with the master-client mode; SetupMainView makes this button
					// interactable only for the master client.
					SendKickPlayerEvent(eventQueue, KickPlayerMode.KickAndBanByMasterClient, kickedPlayerId);
					break;
				case NonVrKickPlayerDialog.DialogResult.Report:
					kickPlayerDialog.ShowReportUserViewMainState();
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(dialogResult), dialogResult, null);
			}
		}

		private void OnUserReportResult(UserReportType userReportType)
		{
			void ShowMainView()
			{
				kickPlayerDialog.SetupMainView(networkController.IsMasterClient);
				kickPlayerDialog.UpdateMainViewDefaultSelection();
			}

			RG.Log(GetType().Name, $"UserReportResult: {userReportType}");

			if (userReportType == UserReportType.Cancel)
			{
				ShowMainView();
				return;
			}

			// Passing ShowMainView as the completion action means that closing the sent view
			// returns to the main dialog instead of leaving it.
			kickPlayerDialog.ShowReportSendState(ShowMainView);
			var playerDataController = gameContext.playerDataController;
			// All reported-user fields are looked up from kickedPlayerId, which ShowKickDialog
			// set; the source fields describe the local account.
			var reportData = new UserReportData
			{
				reportType = userReportType.ToString(),
				reportedUserAccountId = PlayerHub.GetAccountIDForPlayer(kickedPlayerId),
				reportedUserAccountName = PlayerHub.GetFilteredPlayerNickName(kickedPlayerId),
				reportedUserBackendId = PlayerHub.GetPlayerBackendId(kickedPlayerId),
				reportedUserPlatform = PlayerHub.GetPlayerPlatform(kickedPlayerId).ToString(),
				sourceUserAccountName = playerDataController.GetAccountName(),
				sourceUserAccountId = playerDataController.GetAccountID(),
				sourceUserPlatform = MotherbrainGlobalVars.SelectedPlatform.ToString()
			};

			userReporting.Report(reportData);
		}

		private static void SendKickPlayerEvent(SerializableEventQueue eventQueue, KickPlayerMode kickPlayerMode, PlayerId kickedPlayerId)
		{
			eventQueue.SendEventRequest(new SerializableEventKickPlayer(kickedPlayerId, kickPlayerMode));
		}
	}
}
