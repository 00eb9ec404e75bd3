/*
 * Holds a fixed table of character classes, each with an array of hero board piece ids, and
 * answers lookups in both directions by linear scans of that table. When a search matches, the
 * first matching entry in table order wins. The random pick first chooses a class entry and then a
 * piece id within it.
 */
using System.Collections.Generic;
using DataKeys;
using Utils;

namespace Boardgame.CharacterClasses
{
	public class CharacterClassMapper : ICharacterClassMapper
	{
		/// <summary>
		/// Seven entries, one per class including Barbarian, and each array currently holds one
		/// piece id.
		/// </summary>
		private static readonly CharacterClassMapping[] mappings =
		{
			new CharacterClassMapping
			{
				CharacterClass = CharacterClass.Guardian, BoardPieceIds = new[]
				{
					BoardPieceId.HeroGuardian
				}
			},
			new CharacterClassMapping
			{
				CharacterClass = CharacterClass.Sorcerer, BoardPieceIds = new[]
				{
					BoardPieceId.HeroSorcerer,
				}
			},
			new CharacterClassMapping
			{
				CharacterClass = CharacterClass.Assassin, BoardPieceIds = new[]
				{
					BoardPieceId.HeroRogue
				}
			},
			new CharacterClassMapping
			{
				CharacterClass = CharacterClass.Hunter, BoardPieceIds = new[]
				{
					BoardPieceId.HeroHunter
				}
			},
			new CharacterClassMapping
			{
				CharacterClass = CharacterClass.Bard, BoardPieceIds = new[]
				{
					BoardPieceId.HeroBard
				}
			},
			new CharacterClassMapping
			{
				CharacterClass = CharacterClass.Warlock, BoardPieceIds = new[]
				{
					BoardPieceId.HeroWarlock
				}
			},
			new CharacterClassMapping
			{
				CharacterClass = CharacterClass.Barbarian, BoardPieceIds = new[]
				{
					BoardPieceId.HeroBarbarian
				}
			},
		};
		private static readonly int mappingsCount = mappings.Length;
		
		/// <summary>
		/// Builds a new list on each call by concatenating the arrays in table order, from
		/// HeroGuardian through HeroBarbarian.
		/// </summary>
		public List<BoardPieceId> GetAllPieceIds()
		{
			var result = new List<BoardPieceId>();
			for (int i = 0; i < mappingsCount; i++)
			{
				result.AddRange(mappings[i].BoardPieceIds);
			}
			
			return result;
		}

		public bool PieceBelongsToAnyCharacterClass(BoardPieceId boardPieceId)
		{
			for (int i = 0; i < mappingsCount; i++)
			{
				for (int j = 0; j < mappings[i].BoardPieceIds.Length; j++)
				{
					if (mappings[i].BoardPieceIds[j] == boardPieceId)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Hands out the table's own array, not a copy; for a class with no entry it gives null and
		/// false.
		/// </summary>
		public bool TryGetAllPieceIdsByCharClass(CharacterClass characterClass, out BoardPieceId[] boardPieceIds)
		{
			boardPieceIds = null;
			for (int i = 0; i < mappingsCount; i++)
			{
				if (mappings[i].CharacterClass == characterClass)
				{
					boardPieceIds = mappings[i].BoardPieceIds;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gives CharacterClass.None and false when no array contains the id.
		/// </summary>
		public bool TryGetCharClassByPieceId(BoardPieceId boardPieceId, out CharacterClass characterClass)
		{
			characterClass = CharacterClass.None;
			for (int i = 0; i < mappingsCount; i++)
			{
				for (int j = 0; j < mappings[i].BoardPieceIds.Length; j++)
				{
					if (mappings[i].BoardPieceIds[j] == boardPieceId)
					{
						characterClass = mappings[i].CharacterClass;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Entries with empty arrays are skipped, so such a class gives BoardPieceId.None and
		/// false.
		/// </summary>
		public bool TryGetFirstPieceIdByCharClass(CharacterClass characterClass, out BoardPieceId boardPieceId)
		{
			boardPieceId = BoardPieceId.None;
			for (int i = 0; i < mappingsCount; i++)
			{
				if (mappings[i].CharacterClass == characterClass && mappings[i].BoardPieceIds.Length > 0)
				{
					boardPieceId = mappings[i].BoardPieceIds[0];
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Chooses per class rather than over the flat piece list, so a class with more pieces
		/// would not get more weight; an empty table or empty chosen array gives None and false.
		/// </summary>
		public bool TryGetRandomPieceIdForAnyCharacterClass(IRnd rnd, out BoardPieceId boardPieceId)
		{
			boardPieceId = BoardPieceId.None;
			if (mappingsCount == 0)
			{
				return false;
			}
			var mapping = rnd.RandomElement(mappings);
			if (mapping.BoardPieceIds.Length == 0)
			{
				return false;
			}
			boardPieceId = rnd.RandomElement(mapping.BoardPieceIds);
			return true;
		}
	}
}
