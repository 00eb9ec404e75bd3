/*
 * Scene references for the player list page: a pool of player rows, pagination buttons, the block
 * dialog, the loading spinner and an optional invite button.
 */
using Bowser.Interaction;
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class PlayerListMenuPageData : MonoBehaviour, IPlayerMenuPageData
	{
		[Header("Player List")]
		public PlayerEntryData[] playerEntries;

		/// <summary>
		/// Active in every page state except Hidden.
		/// </summary>
		public GameObject pageRoot;

        public Selectable3D pageUpSelectable;
        public Selectable3D pageDownSelectable;
        public GameObject paginationButtonsRoot;

        [Header("Block Dialog")]
		public GameObject blockDialogParent;
		public TextMeshPro blockText;
		public TextMeshPro blockPlayerName;
		public Selectable3D blockDialogConfirmSelectable;
		public Selectable3D blockDialogCancelSelectable;

		[Header("Loading block list")]
		public GameObject loadingBlockListParent;
		/// <summary>
		/// Spun by Tick while loadingBlockListParent is active.
		/// </summary>
		public Transform loadingSymbol;

		[Header("Invite Button (Optional)")] 
		public GameObject inviteParent;
		/// <summary>
		/// Used only when inviteParent is assigned.
		/// </summary>
		public Selectable3D inviteSelectable;
	}
}
