/*
 * Two-way lookup between character classes and board piece ids, mostly Try methods reporting
 * success through a bool, plus random and full listings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.CharacterClasses
{
    public interface ICharacterClassMapper
    {
        /// <summary>
        /// Returns one id where a class may have several; TryGetAllPieceIdsByCharClass gives the
        /// whole set.
        /// </summary>
        bool TryGetFirstPieceIdByCharClass(DataKeys.CharacterClass characterClass, out DataKeys.BoardPieceId boardPieceId);
        bool TryGetCharClassByPieceId(DataKeys.BoardPieceId boardPieceId, out DataKeys.CharacterClass characterClass);
        bool TryGetAllPieceIdsByCharClass(DataKeys.CharacterClass characterClass, out DataKeys.BoardPieceId[] boardPieceIds);
        bool PieceBelongsToAnyCharacterClass(DataKeys.BoardPieceId boardPieceId);
        bool TryGetRandomPieceIdForAnyCharacterClass(global::Utils.IRnd rnd, out DataKeys.BoardPieceId boardPieceId);
        List<DataKeys.BoardPieceId> GetAllPieceIds();
    }
}
