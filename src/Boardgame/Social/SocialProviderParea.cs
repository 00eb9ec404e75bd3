/*
 * Social provider that turns join payloads left for the host game by the Bowser integration into
 * join requests. Tick lazily finds the scene's MotherbrainToBowserMenuController and its
 * integration. If payloads are waiting, it passes each SendOnJoinStruct to onJoinReceived as a
 * multiplayer JoinParameters and then clears the queue. Status updates are ignored, and the
 * provider always reports ready.
 */
using System;
using UnityEngine;

namespace Boardgame.Social
{
	public class SocialProviderParea : ISocialProvider
	{
		private readonly Action<ISocialProvider, JoinParameters> onJoinReceived;
		private readonly StringToRoomCode stringToRoomCode;
		private MotherbrainToBowserMenuController motherbrainToBowserMenuController;
		private Bowser.IExitBowserAPI exitBowserAPI;

		public SocialProviderParea(StringToRoomCode stringToRoomCode, Action<ISocialProvider, JoinParameters> onJoinReceived)
		{
			this.stringToRoomCode = stringToRoomCode;
			this.onJoinReceived = onJoinReceived;
		}

		public void SetCurrentStatus(string statusID, bool isJoinable, string gameID, string groupID, Action<ISocialProvider, bool> onDone)
		{
		}

		/// <summary>
		/// A group launched in the lounge leaves a join payload for the host game; it is taken as a join request.
		/// </summary>
		public void Tick()
		{
			// The search repeats on every tick until a controller is found; after that the result
			// is cached.
			motherbrainToBowserMenuController ??= UnityEngine.Object.FindObjectOfType<MotherbrainToBowserMenuController>();
			exitBowserAPI ??= motherbrainToBowserMenuController?.bowserIntegration;
			if (exitBowserAPI == null || exitBowserAPI.GetPayloadsForHostGame().Count == 0)
			{
				return;
			}

			foreach (var payload in exitBowserAPI.GetPayloadsForHostGame())
			{
				if (payload is Bowser.GameIntegration.SendOnJoinStruct join)
				{
					// Enum.Parse needs the destination string to exactly match a Destination
					// member name (case-sensitive); otherwise it throws out of Tick before the
					// queue is cleared.
					onJoinReceived(this, new JoinParameters { groupId = join.groupId, destination = (PlayWithFriendsController.Destination)Enum.Parse(typeof(PlayWithFriendsController.Destination), join.destination), IsMultiplayer = true, controlType = join.controlType });
				}
			}

			// Cleared after the whole loop, so each payload is delivered once.
			exitBowserAPI.ClearPayloadsForHostGame();
		}

		public bool IsReady()
		{
			return true;
		}

		private string GetPareaRoomCode(string response)
		{
			// Skips the first character and keeps the next five, so "1ABCDE" gives "ABCDE"; a
			// response of five characters or fewer gives "12345".
			if (response.Length > 5)
			{
				return response.Substring(1, 5); // Strip the leading 1
			}
			else
			{
				return "12345";
			}
		}
	}
}
