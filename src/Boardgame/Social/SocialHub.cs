using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Social
{
	/// <summary>
	/// Builds the social providers of the running platform and ticks every ready one each frame.
	/// </summary>
	public class SocialHub : MonoBehaviour
	{
		private readonly List<ISocialProvider> providers = new List<ISocialProvider>();

		public StringToRoomCode StringToRoomCode { get; private set; }

		public void Init(StringToRoomCode stringToRoomCode, Action<ISocialProvider, JoinParameters> onJoinReceived)
		{
			StringToRoomCode = stringToRoomCode;
			if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
			{
				providers.Add(new SocialProviderPlayStation5(onJoinReceived));
			}
			else if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				providers.Add(new SocialProviderParea(stringToRoomCode, onJoinReceived));
			}
			Log("Social providers: " + providers.Count);
		}

		private void Update()
		{
			for (int i = 0; i < providers.Count; i++)
			{
				if (providers[i].IsReady())
				{
					providers[i].Tick();
				}
			}
		}

		/// <summary>
		/// Sets the status on every ready provider; onDone is called once per provider.
		/// </summary>
		public void SetCurrentStatus(string statusID, bool isJoinable, string gameID, string groupID, Action<ISocialProvider, bool> onDone)
		{
			foreach (ISocialProvider provider in providers)
			{
				if (provider.IsReady())
				{
					provider.SetCurrentStatus(statusID, isJoinable, gameID, groupID, onDone);
				}
			}
		}

		public static void Log(string message)
		{
			Debug.Log("[SocialHub] " + message);
		}

		public static void Spam(string message)
		{
			Debug.Log("[SocialHub] " + message);
		}

		public static void Error(string message)
		{
			Debug.LogError("[SocialHub] " + message);
		}
	}
}
