using DataKeys;

namespace Boardgame.CharacterClasses
{
	/// <summary>
	/// Lookups the other way round over the same single-piece mappings: each class has exactly one
	/// piece id.
	/// </summary>
	public partial class BrainTestCharacterClassMapper
	{
		public bool TryGetCharClassByPieceId(BoardPieceId boardPieceId, out CharacterClass characterClass)
		{
			foreach (var mapping in mappings)
			{
				if (mapping.Value == boardPieceId)
				{
					characterClass = mapping.Key;
					return true;
				}
			}
			characterClass = default;
			return false;
		}

		public bool TryGetAllPieceIdsByCharClass(CharacterClass characterClass, out BoardPieceId[] boardPieceIds)
		{
			if (mappings.TryGetValue(characterClass, out BoardPieceId boardPieceId))
			{
				boardPieceIds = new[] { boardPieceId };
				return true;
			}
			boardPieceIds = null;
			return false;
		}

		public bool PieceBelongsToAnyCharacterClass(BoardPieceId boardPieceId)
		{
			return boardPieceIds.Contains(boardPieceId);
		}
	}
}
