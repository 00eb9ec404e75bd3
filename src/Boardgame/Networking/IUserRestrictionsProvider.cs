/*
 * Fetches the user's set of restrictions, notifies when one is about to be broken, and reports
 * readiness.
 */
using System;
using System.Collections.Generic;

namespace Boardgame.Networking
{
	public interface IUserRestrictionsProvider
	{
		void GetRestrictions(Action<HashSet<UserRestrictionType>> onComplete);

		void Notify(UserRestrictionType restrictionWhichUserIsTryingToBreak);

		bool IsReady();

	}


}
