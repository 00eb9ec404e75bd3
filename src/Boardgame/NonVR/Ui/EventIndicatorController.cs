using System;
using Boardgame.BoardEntities;

namespace Boardgame.NonVR.Ui
{
    /// <summary>
    /// Feeds the event indicator view: when a turn of the local player's piece starts while a
    /// status effect prevents it from acting, that effect is shown; when the local player's piece
    /// leaves the turn queue dead, the death popup is shown. A new floor clears the popups.
    /// The turn events are static, so the owner calls ClearEventListeners when it is destroyed.
    /// </summary>
    public class EventIndicatorController
    {
        private readonly BaseEventIndicatorView view;
        private readonly PieceAndTurnController pieceAndTurnController;

        public EventIndicatorController(BaseEventIndicatorView view, PieceAndTurnController pieceAndTurnController)
        {
            this.view = view;
            this.pieceAndTurnController = pieceAndTurnController;

            PieceAndTurnController.OnNewTurn += OnNewTurn;
            PieceAndTurnController.OnMyPieceRemovedFromTurnQueue += OnMyPieceRemovedFromTurnQueue;
            PieceAndTurnController.OnNewAdventureFloorLoaded += OnNewAdventureFloorLoaded;
        }

        public void ClearEventListeners()
        {
            PieceAndTurnController.OnNewTurn -= OnNewTurn;
            PieceAndTurnController.OnMyPieceRemovedFromTurnQueue -= OnMyPieceRemovedFromTurnQueue;
            PieceAndTurnController.OnNewAdventureFloorLoaded -= OnNewAdventureFloorLoaded;
        }

        private void OnNewTurn(int pieceId)
        {
            if (!pieceAndTurnController.PieceBelongsToMe(pieceId) ||
                !pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.All) ||
                !piece.CannotDoActionsThisTurn())
            {
                return;
            }

            var visibleEffects = piece.GetStatusEffectsController()?.GetVisibleStatusEffects();
            if (visibleEffects == null)
            {
                return;
            }

            // The first visible effect that prevents acting is the one shown.
            foreach (var effectData in visibleEffects)
            {
                if (Array.IndexOf(StatusEffectsConfig.effectsPreventingAction, effectData.effect) >= 0)
                {
                    view.ShowStatusCondition(effectData);
                    return;
                }
            }
        }

        private void OnMyPieceRemovedFromTurnQueue()
        {
            // The piece just removed is the last one added to PiecesRemovedFromTurn.
            var removedPieces = pieceAndTurnController.PiecesRemovedFromTurn;
            if (removedPieces.Count == 0)
            {
                return;
            }

            if (removedPieces[removedPieces.Count - 1].IsDead())
            {
                view.ShowPlayerDeath();
            }
        }

        private void OnNewAdventureFloorLoaded()
        {
            view.HideAllPopups();
        }
    }
}
