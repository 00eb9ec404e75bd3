/*
 * Preformatted lines for PieceStatsView; each list becomes one section, which is skipped when the
 * list is empty.
 */
using System.Collections.Generic;

namespace Boardgame.Ui
{
	public class PieceStatsViewModel
	{
		public List<string> pieceStats = new List<string>();
		public List<string> immunities = new List<string>();
		public List<string> abilities = new List<string>();
	}
}
