/*
 * Pairs one character class with the board piece ids that represent it.
 */
using DataKeys;

namespace Boardgame.CharacterClasses
{
	public class CharacterClassMapping
	{
		public CharacterClass CharacterClass;
		public BoardPieceId[] BoardPieceIds;
	}
}
