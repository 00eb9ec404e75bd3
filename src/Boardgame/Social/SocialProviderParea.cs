using System;
using UnityEngine;

namespace Boardgame.Social
{
	/// <summary>
	/// Join requests for this platform are passed to onJoinReceived; room codes come from
	/// StringToRoomCode.
	/// </summary>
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

		public void Tick()
		{
		}

		public bool IsReady()
		{
			return true;
		}

		private string GetPareaRoomCode(string response)
		{
			// Codes from StringToRoomCode carry a leading "1", so "123456" becomes "23456".
			// Responses of five characters or fewer get a fixed code instead.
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
