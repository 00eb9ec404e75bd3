/*
 * Asset holding the paddings, margin and height limits that PieceStatsView uses to size its
 * background around the stats text.
 */
using UnityEngine;

namespace Boardgame.Ui
{
	[CreateAssetMenu(menuName = "ScriptableObjects/PieceStatsViewBackgroundSettings")]
	public class PieceStatsViewBackgroundSettings : ScriptableObject
	{
		public float minHeight = 5;
		public float maxHeight = 15;
		public float bottomPadding = 1.5f;
		public float topPadding = 0.4f;
		public float topMargin = -0.1f;
	}
}
