/*
 * Outlines a character piece through the renderers under its AttackAnimator part, coloured by
 * player slot and piece index, or by base team in PVP mode.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.NonVR.Effects
{
    public class CharacterOutline : BasePieceOutline
    {
        static readonly HashSet<BoardPieceTag.Tags> OutlineElements = new HashSet<BoardPieceTag.Tags>()
        {
            BoardPieceTag.Tags.AttackAnimator
        };

        protected override HashSet<BoardPieceTag.Tags> GetOutlineElementsTags() => OutlineElements;
        
        protected override void ProcessAssemblingOutline()
        {
            // The lookups' success flags are ignored, so the colour is chosen from whatever slot
            // and index the out values hold.
            gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(pieceId, out int playerSlot);
            gameContext.pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(pieceId, out int playerPieceIndex);
            var outlineColor = gameContext.commonRegistry.colorConfigs.GetColorForPlayerSlot(playerSlot, playerPieceIndex);

            // In PVP the colour of the piece's uncharmed base team replaces the slot colour when
            // the piece is found.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP && gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece))
            {
                outlineColor = TeamData.GetColor(piece.UncharmedBaseTeam);
            }
            
            // Set before the base call because the fill materials are fetched for OutlineColor.
            OutlineColor = outlineColor;
            
            base.ProcessAssemblingOutline();
        }
    }
}
