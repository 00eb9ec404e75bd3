/*
 * Maps each character class except Barbarian to a single hero board piece id from a fixed
 * dictionary. The constructor takes a snapshot of the dictionary values into a list, which
 * GetAllPieceIds returns and the random pick indexes.
 */
using System.Collections.Generic;
using System.Linq;
using DataKeys;
using UnityEngine;

namespace Boardgame.CharacterClasses
{
	public partial class BrainTestCharacterClassMapper : ICharacterClassMapper
	{
		/// <summary>
		/// Dictionary with a single (default) board piece id for each character class.
		/// The dictionary does not include Barbarian.
		/// </summary>
		private static readonly Dictionary<CharacterClass, BoardPieceId> mappings =
			new Dictionary<CharacterClass, BoardPieceId>
			{
				{ CharacterClass.Guardian, BoardPieceId.HeroGuardian },
				{ CharacterClass.Sorcerer, BoardPieceId.HeroSorcerer },
				{ CharacterClass.Assassin, BoardPieceId.HeroRogue },
				{ CharacterClass.Hunter, BoardPieceId.HeroHunter },
				{ CharacterClass.Bard, BoardPieceId.HeroBard },
				{ CharacterClass.Warlock, BoardPieceId.HeroWarlock }
			};

		/// <summary>
		/// Filled once in the constructor. GetAllPieceIds returns this same list, so a caller that
		/// mutates it changes what later random picks can return.
		/// </summary>
		private readonly List<BoardPieceId> boardPieceIds;
		private readonly int boardPieceIdsCount;
		
		public BrainTestCharacterClassMapper()
		{
			boardPieceIds = mappings.Values.ToList();
			boardPieceIdsCount = boardPieceIds.Count;
		}

		public List<BoardPieceId> GetAllPieceIds()
		{
			return boardPieceIds;
		}

		/// <summary>
		/// Returns false for Barbarian, which has no entry.
		/// </summary>
		public bool TryGetFirstPieceIdByCharClass(CharacterClass characterClass, out BoardPieceId boardPieceId)
		{
			return mappings.TryGetValue(characterClass, out boardPieceId);
		}

		/// <summary>
		/// Always returns true; the index comes from rnd.Range(0, count) over the snapshot list.
		/// </summary>
		public bool TryGetRandomPieceIdForAnyCharacterClass(global::Utils.IRnd rnd, out BoardPieceId boardPieceId)
		{
			var randomIndex = rnd.Range(0, boardPieceIdsCount);
			boardPieceId = boardPieceIds[randomIndex];
			return true;
		}
	}
}
