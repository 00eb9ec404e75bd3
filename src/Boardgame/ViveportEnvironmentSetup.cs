using UnityEngine;
using Boardgame.ViveportUtil;

namespace Boardgame
{
	/// <summary>
	/// Checks if the user is entitled to the app
	/// </summary>
	public class ViveportEnvironmentSetup : PlatformEnvironmentSetup
	{
		public override void Initialize()
		{
			// A negative target frame rate leaves the frame rate to the platform default.
			Application.targetFrameRate = -1;
			Result = new SetupResult
			{
				completed = false,
				success = false,
				messageStringID = string.Empty
			};

			// Result stays incomplete until the entitlement callback runs; the message is not
			// kept.
			ViveportPlatformUtils.IsUserEntitledToApplication((success, msg) =>
			{
				Result.success = success;
				Result.completed = true;
			});
		}
	}
}
