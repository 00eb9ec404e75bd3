using UnityEngine;
using Prototyping;

namespace Boardgame.Testing {
	/// <summary>
	/// This component is only used in testing to store a piece config on the client while it's not getting created
	/// </summary>
	public class BrainTestPieceConfigStorage : MonoBehaviour {
		/// <summary>
		/// Cleared in OnDestroy so the next GetInstance finds or adds a fresh component.
		/// </summary>
		private static BrainTestPieceConfigStorage instance = default;

		/// <summary>
		/// Reuses an existing scene-persistent component before adding a new one, so at most one is
		/// kept alive through this path.
		/// </summary>
		private static BrainTestPieceConfigStorage GetInstance() {
			if (instance == null) {
				instance = RG.GetScenePersistantComponent<BrainTestPieceConfigStorage>();
				if (instance == null) {
					instance = RG.AddScenePersistantComponent<BrainTestPieceConfigStorage>();
				}
			}
			return instance;
		}

		private void OnDestroy() {
			instance = null;
		}
	}
}
