/*
 * Holds the scene references and settings for a group launch menu, assigned in the Unity
 * inspector. It covers the menu root, game-mode side buttons, per-slot player entries with name
 * texts, kick buttons and leader markers, and the start, leave, cancel and public-game arrow
 * controls. It also holds the two- and four-player layout anchors and a confirmation popup. The
 * component has no logic of its own.
 */
using Fidelity.Localization;
using Bowser.Interaction;
using TMPro;
using UnityEngine;
using Bowser.GameIntegration;

namespace Bowser.GroupLaunchParty
{
	public class MotherbrainGroupLaunchUIData : MonoBehaviour
	{
		[Header("Group Launch Menu")]
		public GameObject menuRoot;

		[Header("Page Buttons")]
		public MenuPageSideButtonData[] gameModeSideButtons;
		public LocalizedText selectedModuleText;
		public GameObject[] playerSlots;
		public TextMeshPro timerText;
		/// <summary>
		/// These localization keys are plain strings with defaults, so a scene can override them in
		/// the inspector without code changes.
		/// </summary>
		public string timeLeftLocalizationKey = "Parea/GroupLaunch/TimeLeft";
		public string emptyPlayerSlotLocalizationKey = "Parea/GroupLaunch/Empty";
		public string publicGameLocalizationKey = "Parea/GroupLaunch/PublicGame";
		public string privateGameLocalizationKey = "Parea/GroupLaunch/PrivateGame";
		public TextMeshPro[] playerNameTexts;
		public Selectable3D[] kickButtons;
		public GameObject[] partyLeaderSymbols;
		public Selectable3D startButton;
		public GameObject disabledStartButton;
		public Selectable3D leaveButton;
		public Selectable3D cancelButton;
		public Selectable3D publicGameArrowNext;
		public Selectable3D publicGameArrowPrevious;
		public TextMeshPro publicGameMessage;
		public GameObject twoPlayerModeMessage;
		public GameObject playerEntriesRoot;
		/// <summary>
		/// The two anchors are the alternative placements for playerEntriesRoot in two-player and
		/// four-player layouts.
		/// </summary>
		public Transform playerEntriesTwoPlayerAnchor;
		public Transform playerEntriesFourPlayerAnchor;
		/// <summary>
		/// The leader and default colours let a party leader's name be tinted differently from the
		/// other entries.
		/// </summary>
		public Color leaderEntryNameColor;
		public Color defaultEntryNameColor;

		[Header("Confirm Popup")]
		public GameObject confirmPopup;
		public TextMeshPro popupText;
		public Selectable3D popupConfirmButton;
		public Selectable3D popupCancelButton;
	}
}
