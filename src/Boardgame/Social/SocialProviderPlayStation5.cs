/*
 * Social provider that turns PS5 activity launches into join requests. Tick polls the PS5 manager
 * for the latest activity id, ignores one that arrives within two seconds of the previous start,
 * and maps the id to a destination. For QuickPlay it stores StartActivity as the manager's
 * PremiumAccess callback and asks for a premium check, leaving the join to that callback. Other
 * destinations start immediately. StartActivity reports a JoinParameters that is multiplayer only
 * for QuickPlay, then clears PremiumAccess.
 */
using System;
using Boardgame.Networking;
using UnityEngine;

namespace Boardgame.Social
{
	public class SocialProviderPlayStation5 : ISocialProvider
	{
		private IPs5Manager ps5Manager;
		private readonly Action<ISocialProvider, JoinParameters> joinReceived;
		/// <summary>
		/// Starting at -2 means the first activity is never throttled: at 0.5 seconds, 0.5 - (-2) =
		/// 2.5, which is at least 2.
		/// </summary>
		private float lastActivityStartedTime = -2;
		private const float breakBetweenActivities = 2f;

		public SocialProviderPlayStation5(Action<ISocialProvider, JoinParameters> onJoinReceived)
		{
			ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
			joinReceived = onJoinReceived;
		}

		public bool IsReady()
		{
			return true;
		}

		public void Tick()
		{
			string activityId;
			if (ps5Manager.GetLatestActivityId(out activityId))
			{
				// An activity arriving within two seconds of the last start returns without
				// starting anything.
				if (Time.realtimeSinceStartup - lastActivityStartedTime < breakBetweenActivities)
				{
					return;
				}
				lastActivityStartedTime = Time.realtimeSinceStartup;
				PlayWithFriendsController.Destination destination = ps5Manager.ActivityIDToDestination[activityId];

				if (destination == PlayWithFriendsController.Destination.QuickPlay)
				{
					ps5Manager.PremiumAccess = () => StartActivity(activityId);
					ps5Manager.CheckPremiumRequest();
					return;
				}
                
				StartActivity(activityId);
			}
		}

		public void SetCurrentStatus(string statusID, bool isJoinable, string gameID, string groupID, Action<ISocialProvider, bool> onDone)
		{
		}

		private void StartActivity(string activityId)
		{
			// The destination is looked up again because this method may run later, through
			// PremiumAccess.
			PlayWithFriendsController.Destination destination = ps5Manager.ActivityIDToDestination[activityId];
			bool isMultiplayer = destination == PlayWithFriendsController.Destination.QuickPlay;
			JoinParameters joinParameters = new JoinParameters
			                                {
			                                	groupId = "",
			                                	gameId = "",
			                                	destination = destination,
			                                	IsMultiplayer = isMultiplayer
			                                };
            
			joinReceived?.Invoke(this, joinParameters);
			// Cleared so that a later premium grant cannot restart this activity.
			ps5Manager.PremiumAccess = null;
            
		}
	}
}
