/*
 * Labels a piece with its localized name as its class once, at initialization. After that, each
 * poll updates the level of player pieces from the owning player's rank in PlayerHub.
 */
using Boardgame.BoardPiece;
using Boardgame.BoardEntities;
using Fidelity.Localization;
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.Ui
{

    /// <summary>
    /// Controls the text for player ranks and class above minions
    /// </summary>

    public class ClassAndLevelUIController : PlayerFacingInfo
    {
        [SerializeField] private ClassAndLevelViewBase classAndLevelView;

        private bool isPlayer;
        private string className;

        protected override void InitializeView(Piece piece, PieceAndTurnController pieceAndTurnController)
        {
            // Decided once at initialization, so non-player pieces never get a level.
            isPlayer = abovePieceInfo.IsPlayer();
            
            Locale.Instance.TryGetString(piece.GetPieceConfig().PieceNameLocalizationKey, out string localizedPieceName);
            className = localizedPieceName;
            classAndLevelView.UpdateClass(className);
        }

        public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
        {
            if (isPlayer)
            {
                UpdateClassAndLevelText(pieceAndTurnController);
            }

            // Always returns false, whether or not the level changed.
            return false;
        }

        private void UpdateClassAndLevelText(PieceAndTurnController pieceAndTurnController)
        {
            // The rank is used only when the piece maps to a player, the hub has that player's
            // slot and a rank is set. Comparing it with CurrentLevel avoids rewriting the same
            // text on every poll.
            if (pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceId, out var myPlayerId))
            {
                if (PlayerHub.HasSlot(myPlayerId) && PlayerHub.CheckIfRankIsSetForPlayer(myPlayerId))
                {
                    int playerRank = PlayerHub.GetRankForPlayer(myPlayerId);
                    if (classAndLevelView.CurrentLevel != playerRank)
                    {
                        classAndLevelView.UpdateLevel(playerRank);
                    }
                }
            }
        }
    }
}
