/*
 * Tracks which hero board piece has been picked, with None meaning no pick yet. The parameterless
 * constructor and ResetBoardPiece both return to None, and IsBoardPieceSet tests against it.
 */
using UnityEngine;

namespace Boardgame {
    public class CharacterSelectData
    {
        private DataKeys.BoardPieceId heroBoardPiece;

	    public CharacterSelectData()
        {
            heroBoardPiece = DataKeys.BoardPieceId.None;
        }

	    /// <summary>
	    /// Stores whatever is passed, so passing None leaves IsBoardPieceSet false.
	    /// </summary>
	    public CharacterSelectData(DataKeys.BoardPieceId boardPieceId)
        {
            heroBoardPiece = boardPieceId;
        }

	    public void SetBoardPiece(DataKeys.BoardPieceId boardPieceId)
        {
            heroBoardPiece = boardPieceId;
        }

        public void ResetBoardPiece()
        {
            heroBoardPiece = DataKeys.BoardPieceId.None;
        }

        public bool IsBoardPieceSet => heroBoardPiece != DataKeys.BoardPieceId.None;

	    public DataKeys.BoardPieceId BoardPieceId => heroBoardPiece;
    }
}
