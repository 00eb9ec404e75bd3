/*
 * Outlines an enemy in the enemy colour from settings, or in PVP mode in the colour of its
 * uncharmed base team when the piece is found.
 */
using Boardgame.BoardEntities;
using DataKeys;
using UnityEngine;

namespace Boardgame.NonVR.Effects
{
   public class EnemyOutline : SimplePieceOutline
   {
      protected override Color GetOutlineColor()
      {
         var color = gameContext.nonVr.settings.effects.outlines.enemyColor;

         if (GameHub.GetGameMode == GameHub.GameMode.PVP && gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece))
         {
            color = TeamData.GetColor(piece.UncharmedBaseTeam);
         }

         return color;
      }
   }
}
