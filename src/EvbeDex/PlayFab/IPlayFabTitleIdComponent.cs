using System.Threading.Tasks;

namespace EvbeDex.PlayFab {
	/// <summary>
	/// A PlayFab Component which contains logic for depending on the timestamp and version information update which PlayFab environment should be used in PlayFabAuthManager
	/// Specifically: 1) What's the default environment to use for this app? Read version update information and current timestamp, know which environment to start connecting with.
	/// Also allows for determining information about version upgrading. In one implementation, we displayed a dialog giving the player the option to update to a newer version
	/// if it was available or such a dialog if they had to update otherwise they won't be able to play on any new environment.</summary>
	public interface IPlayFabTitleIdComponent {
		/// <summary>
		/// Takes the fallback environment plus game and version, and resolves the backend to
		/// connect to along with any upgrade advice.
		/// </summary>
		Task<Result> GetPlayFabEnvironment(string defaultPlayFabEnvironment, string gameName, string version);
		/// <summary>
		/// Immutable once built: every field is readonly and set only in the constructor.
		/// </summary>
		public class Result {
			public readonly string SelectedPlayFabEnvironment;
			public readonly bool RecommendVersionUpgrade;
			/// <summary>
			/// Require is stronger than Recommend; nothing here stops both being true, so callers
			/// should check Require first.
			/// </summary>
			public readonly bool RequireVersionUpgrade;
			public Result(
				string selectedPlayFabEnvironment,
				bool recommendVersionUpgrade,
				bool requireVersionUpgrade
			) {
				SelectedPlayFabEnvironment = selectedPlayFabEnvironment;
				RecommendVersionUpgrade = recommendVersionUpgrade;
				RequireVersionUpgrade = requireVersionUpgrade;
			}
		}
	}
}
