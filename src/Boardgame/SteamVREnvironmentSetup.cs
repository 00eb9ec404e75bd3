/*
 * Reports platform setup as completed and successful immediately, with no check to wait for.
 */
using Steamworks;

namespace Boardgame
{
	public class SteamVREnvironmentSetup : PlatformEnvironmentSetup
	{
		public string steamworksFailureLocalizedKey;
		public string steamVRFailureLocalizedKey;

		public override void Initialize()
		{
			Result = new SetupResult
			{
				success = true,
				completed = true
			};
		}
	}
}
