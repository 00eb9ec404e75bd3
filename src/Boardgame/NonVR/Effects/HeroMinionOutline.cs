/*
 * Outlines a piece's body renderer, starting in the bot colour and switching to the colour of the
 * owning player slot, either directly for a player piece or through the piece its bot AI is
 * associated with. The colour is checked at assembly and again at each new turn of this piece, for
 * which it subscribes to PieceAndTurnController.OnNewTurn after assembling and unsubscribes on
 * destroy.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.NonVR.Effects
{

    public class HeroMinionOutline : BasePieceOutline
    {
        private static readonly HashSet<BoardPieceTag.Tags> OutlineElements = new HashSet<BoardPieceTag.Tags> {BoardPieceTag.Tags.BodyRenderer};
        
        protected override HashSet<BoardPieceTag.Tags> GetOutlineElementsTags() => OutlineElements;

        protected override void ProcessAssemblingOutline()
        {
            OutlineColor = gameContext.nonVr.settings.effects.outlines.botColor;
            
            // Runs before the base call so that a player colour, if found, is the one the fill
            // materials are fetched for.
            SetOutlineColor(pieceId);
            
            base.ProcessAssemblingOutline();

            PieceAndTurnController.OnNewTurn += OnNewTurn;
        }

        protected override void OnDestroy()
        {
            PieceAndTurnController.OnNewTurn -= OnNewTurn;
            base.OnDestroy();
        }

        /// <summary>
        /// A recolour after assembly only changes OutlineColor; the fill material picks it up on
        /// its next property update.
        /// </summary>
        private void OnNewTurn(int thisTurnPieceId)
        {
            SetOutlineColor(thisTurnPieceId);
        }

        private void SetOutlineColor(int checkPieceId)
        {
            if (pieceId == checkPieceId)
            {
                var controller = gameContext.pieceAndTurnController;
                var piece = controller.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);

                int playerSlot = 0, playerPieceIndex = 0;

                var pieceIsPlayer = 
                    piece.IsPlayer() && 
                    controller.TryGetPlayerSlotFromPieceId(pieceId, out playerSlot) && 
                    controller.TryGetPlayerPieceIndexFromPieceId(checkPieceId, out playerPieceIndex);
                
                var pieceIsBotControlledByPlayer = 
                    piece.IsBot() &&
                    piece.pieceAI.memory.TryGetAssociatedPiece(controller, out var associatedPiece) && 
                    associatedPiece.IsPlayer() &&
                    controller.TryGetPlayerSlotFromPieceId(associatedPiece.networkID, out playerSlot) && 
                    controller.TryGetPlayerPieceIndexFromPieceId(associatedPiece.networkID, out playerPieceIndex);

                // Pieces matching neither case keep their current colour.
                if (pieceIsPlayer || pieceIsBotControlledByPlayer)
                {
                    OutlineColor = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(playerSlot, playerPieceIndex);
                }
            }
        }
    }
}
