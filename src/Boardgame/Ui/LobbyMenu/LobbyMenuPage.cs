using UnityEngine;
using UnityEngine.SceneManagement;
using static Boardgame.Ui.LobbyMenu.LobbyMenu;

namespace Boardgame.Ui.LobbyMenu {
	/// <summary> Different pages of the Lobby/Settings Menu. The general idea of the Lobby/Settings menu is that it rings the player
	/// and is split down the middle, with infobox pages mostly to the player's left (though there are a handful on the right, e.g.: PhotoPrivacy 
	/// POSTER, AccountInformationEdit, UsernameSelect) and settings mostly on the right.<para/>
	/// Settings generally correspond to one PlayerPref or BasePreferenceData setting that can be 
	/// configured using this menu (e.g.: ViewSetting, GroundSetting, TextScaleSetting, LanguageSetting, UsernameSelect).<para/>
	/// Info pages correspond to a style of InfoBox and tell the player information (e.g.: Ethics, HelpSupport, AccountInformation).</summary>
	public class LobbyMenuPage : MonoBehaviour {
		/// <summary>
		/// Left and Right are the only two halves of the ring; a page on the right is usually a
		/// setting, one on the left usually an info box, though the summary lists exceptions.
		/// </summary>
		public enum Side { Left, Right }

		/// <summary>Which Page does this GameObject represent, which LobbyMenu Page prefab am i?</summary>
		public PageId pageId;
		
		/// <summary>Is this page on the left side of the lobby/settings ring or on the right side?</summary>
		public Side side = Side.Left;
	}
}
