// DEPRECATED! Use PieceMovement.MovePieceToTileSetSequence
using UnityEngine;
using Boardgame.BoardEntities;
using Utils;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.Board;
using Prototyping;

namespace Boardgame.Sequence
{
    /// <summary>
    /// Builds a tween-backed node that slides a piece's GameObject to the centre of a tile rect
    /// and, as the piece crosses tiles, may leave acid or water layers on the tiles it leaves.
    /// </summary>
    static class LegacyMovePieceSequenceNode
    {
        public static ISequenceNode Create(GameContext gameContext, IRnd random, Piece piece, TileRect toRect, bool teleport, float speed = 4f)
        {
            return new TweenSequenceNode(CreateTweenDescriptor(gameContext, random,piece, toRect, teleport, speed));
        }

        private static LTDescr CreateTweenDescriptor(GameContext gameContext, IRnd random, Piece piece, TileRect toRect, bool teleport, float speed = 4)
        {
            Vector3 targetLocalPosition = toRect.GetWorldCenter(gameContext.boardModel);
            GameObject boardPieceInstance = piece.GameObject;
            // Unity's Vector3 equality is approximate, so a piece already at the target gets a
            // near-instant empty delayed call instead of a move, which still gives the node a
            // tween to wait on.
            if (boardPieceInstance.transform.localPosition == targetLocalPosition)
            {
                return LeanTween.delayedCall(float.Epsilon, () => { });
            }

            if (teleport)
            {
                // At maximum speed, setSpeed gives the move an effectively zero length.
                speed = float.MaxValue;
            }

            // This is the difference between the board position of the piece's min tile and the
            // object's position; adding it back on each update makes the tile lookup follow the
            // min-corner tile rather than the object's pivot.
            var offsetFromOriginalPosition = gameContext.boardModel.GetLocalPosForTile(piece.gridPos.min) - boardPieceInstance.transform.position;
            float leavesAcidTrail = piece.GetPieceConfig().AcidSlimeTrailChance;
            float leavesWaterTrail = piece.GetPieceConfig().WaterTrailChance;

            IntPoint2D curTile = piece.gridPos.min;
            var tween = LeanTween.moveLocal(boardPieceInstance, targetLocalPosition, 1f)
                .setEase(LeanTweenType.linear)
                .setSpeed(speed).setOnUpdate((Vector3 arg) =>
                {
                    IntPoint2D newTile = gameContext.boardModel.GetTileCoordinatesAtLocalPos(boardPieceInstance.transform.position + offsetFromOriginalPosition);
                    // Effects are rolled only when the tracked tile changes, and they land on the
                    // tile being left, sized to the piece's footprint; each chance is rolled
                    // separately, so one tile can get both acid and water.
                    if (newTile != curTile)
                    {
                        if (random.NextDouble() < leavesAcidTrail)
                        {
                            gameContext.boardModel.AddTileLayer(TileEffect.Acid, new TileRect(curTile, piece.gridPos.Size));
                        }
                        if (random.NextDouble() < leavesWaterTrail)
                        {
                            // Water first removes corruption from the single tile being left, then
                            // adds water over the footprint.
                            if (gameContext.boardModel.GetTileEffectState(curTile).IsActive(TileEffect.Corruption))
                            {
                                gameContext.boardModel.RemoveTileLayer(TileEffect.Corruption, curTile);
                            }
                            gameContext.boardModel.AddTileLayer(TileEffect.Water, new TileRect(curTile, piece.gridPos.Size));
                        }
                        curTile = newTile;
                    }
                });

            // Pieces with fog-of-war data also get an update callback that rechecks fog state
            // while the piece moves.
            if (piece.GetPieceFogOfWar() != null)
            {
                tween.setOnUpdate((float delta) =>
                {
                    // once the piece is revealed we can check on each move if
                    // they've passed in front of a portal
                    piece.CheckFogOfWarState(gameContext.boardModel, true);
                });
            }

            return tween;
        }
    }
}
