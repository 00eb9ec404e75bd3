/*
 * Scene references and colors for one reusable player list row, which the player list page assigns
 * to a player and frees again.
 */
using Bowser.Interaction;
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class PlayerEntryData : MonoBehaviour
	{
		public TextMeshPro playerName;
		public Selectable3D muteSelectable;
		public Selectable3D blockSelectable;
		public SpriteRenderer muteIcon;
		public SpriteRenderer blockIcon;
		/// <summary>
		/// pressedColor marks a muted or blocked icon, defaultColor the opposite.
		/// </summary>
		public Color defaultColor;
		public Color pressedColor;

		/// <summary>
		/// Set when the row is assigned to a player and reset to -1 when it is freed.
		/// </summary>
		[HideInInspector] public int actorNumber;
	}
}
