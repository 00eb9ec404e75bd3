/*
 * Plans a turn for a piece with two abilities. EnemyWoodBone is cast on an opposing-team RootHound
 * or on a water tile, and EnemySplashWater is cast on the most injured same-team RootHound.
 * PlanNextAction returns early while asleep or when neither ability can be used. It then gathers
 * candidate tiles from two move sets: the piece's moves within the first ability's maxRange, and
 * the second ability's own move set. The first ability has priority, and the second is used only
 * when the first cannot be cast on a visible landing tile. Either choice queues the ability plus
 * an end-turn event and sets CurrentScore to 4.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fidelity.UnityMisc;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Object = UnityEngine.Object;
using DataKeys;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.BoardEntities.Effects;
using Boardgame.Sound;

namespace Boardgame.BoardEntities.AI
{
    public class RootHoundMasterBehaviour : Behaviour
    {

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                return;
            }
            AttackTarget target = boardQuery.FindAttackTarget();

            Piece piece = boardQuery.piece;

            AbilityKey abilityKey = AbilityKey.EnemyWoodBone;
            AbilityKey ability2Key = AbilityKey.EnemySplashWater;

            // Returns only when both abilities are unavailable; each one is checked again at the
            // end before it is queued.
            if (!CanUseAbility(piece, abilityKey) && !CanUseAbility(piece, ability2Key))
            {
                return;
            }

            TileRect myTile = piece.gridPos;

            Ability ability = AbilityFactory.GetAbility(abilityKey);
            Ability ability2 = AbilityFactory.GetAbility(ability2Key);
            int minRange = ability.minRange;
            int maxRange = ability.maxRange;
            List<Piece> enemies = pieceAndTurnController.GetPlayerPieces();
            BoardModel boardNodes = boardModel;
            HeatMap firstHeatMap = boardNodes.CreateHeatMap();
            HeatMapFactory attachedHeatMapFactory = boardNodes.levelHeatMaps.HeatMapFactory;
            attachedHeatMapFactory.AttachTo(firstHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

            for (int i = 0, count = enemies.Count; i < count; i++)
            {
                attachedHeatMapFactory.AddHotSpot(enemies[i].gridPos);
            }
            attachedHeatMapFactory.UpdateMoveMap(boardNodes.tileSet, maxRange, boardQuery.piece.Team, false, true);
            int currentRound = pieceAndTurnController.CurrentRound;
            // Landing candidates come from the piece's moves within the first ability's maxRange,
            // not from that ability's own move set.
            MoveSet landingWaterSet = boardNodes.tileSet.GetMoves(boardQuery.piece, boardQuery.piece.gridPos, maxRange, pieceAndTurnController, boardModel);
            List<IntPoint2D> waterTiles = new List<IntPoint2D>();
            List<IntPoint2D> charmedHoundTiles = new List<IntPoint2D>();
            List<IntPoint2D> normalHoundTiles = new List<IntPoint2D>();


            // Action tiles holding a RootHound on a different team from this piece are collected
            // as landing candidates; these take priority over water tiles.
            landingWaterSet.ForEachAction((IntPoint2D tile, ActionType action, int dist) =>
            {
                var playerPiece = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                if (playerPiece != null)
                {
                    var boardPieceId = playerPiece.boardPieceId;
                    if (boardPieceId == BoardPieceId.RootHound)
                    {
                        if (piece.Team != playerPiece.Team)
                        {
                            charmedHoundTiles.Add(tile);
                        }
                    }
                }
            });

            bool canCharmedHoundBeBloodMoon = false;
            bool hasValidHoundRevive = false;

            // Move tiles with active Water are the fallback landing spots.
            landingWaterSet.ForEachMove((IntPoint2D tile, ActionType action, int dist) =>
            {
                if (boardModel.GetTileEffectState(tile).IsActive(TileEffect.Water))
                {
                    waterTiles.Add(tile);
                }
            });


            IntPoint2D landingTile = IntPoint2D.Invalid;
            // The first opposing hound found wins, and the flag records that a landing tile
            // exists.
            if (charmedHoundTiles.Count > 0)
            {
                landingTile = charmedHoundTiles[0];
                canCharmedHoundBeBloodMoon = true;
            }

            if (landingTile == IntPoint2D.Invalid)
            {
                for (int x = 0; x < waterTiles.Count; x++)
                {
                    // Skips the piece's own min tile and takes the first other water tile found.
                    if (waterTiles[x].x != myTile.min.x || waterTiles[x].y != myTile.min.y)
                    {
                        //We have a water tile that is not ourself
                        landingTile = waterTiles[x];
                        canCharmedHoundBeBloodMoon = true;
                        break;
                    }
                }
            }

            // Heal candidates use the second ability's own move set, so its range rules apply here
            // rather than the maxRange above.
            var bloodSplashSet = ability2.CreateMoveSet(piece, pieceAndTurnController, boardModel);


            var normalHoundTilesSet = bloodSplashSet;
            normalHoundTilesSet.ForEachAction((IntPoint2D tile, ActionType action, int dist) =>
            {
                var playerPiece = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                if (playerPiece != null)
                {
                    var boardPieceId = playerPiece.boardPieceId;
                    if (boardPieceId == BoardPieceId.RootHound)
                    {
                        if (piece.Team == playerPiece.Team)
                        {
                            normalHoundTiles.Add(tile);
                        }
                    }
                }
            });

            IntPoint2D bestTargetForHpHealing = IntPoint2D.Invalid;
            int highestGainFromHosting = 0;

            // Chooses the hound missing the most health. The gain must be strictly above 0, so
            // full-health hounds are never picked, and ties keep the first found. Example: hounds
            // missing 2 and 5 health give the tile of the one missing 5.
            if (normalHoundTiles.Count > 0)
            {
                for (int x = 0; x < normalHoundTiles.Count; x++)
                {
                    var playerPiece = pieceAndTurnController.FindPieceWithPosition(normalHoundTiles[x], PieceAndTurnController.SearchPiece.All);

                    if (piece.Team == playerPiece.Team)
                    {
                        // Missing health is the stat maximum minus current health.
                        playerPiece.effectSink.TryGetStatMax(Stats.Type.Health, out int maxHealth, -1);

                        int hpDifference = maxHealth - playerPiece.GetHealth();
                        if (hpDifference > highestGainFromHosting)
                        {
                            if (hpDifference <= 0)
                                continue;
                            highestGainFromHosting = hpDifference;
                            bestTargetForHpHealing = normalHoundTiles[x];
                        }
                    }
                }

                if (bestTargetForHpHealing != IntPoint2D.Invalid)
                {
                    hasValidHoundRevive = true;
                }
            }

            // The flag is tested before CanSeeTile, so CanSeeTile never gets an Invalid landing
            // tile. If neither branch passes, nothing is queued and CurrentScore is left
            // unchanged.
            if (CanUseAbility(piece, abilityKey) && (canCharmedHoundBeBloodMoon) && boardModel.CanSeeTile(piece, myTile.min, landingTile))
            {
                CurrentScore = 4f;

                events.Add(SerializableEvent.CreateUseAbility(piece.networkID, abilityKey, landingTile, myTile.min));
                events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
            }
            else if (CanUseAbility(piece, ability2Key) && hasValidHoundRevive && boardModel.CanSeeTile(piece, myTile.min, bestTargetForHpHealing))
            {
                CurrentScore = 4f;
                events.Add(SerializableEvent.CreateUseAbility(piece.networkID, ability2Key, bestTargetForHpHealing, myTile.min));
                events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
            }
        }
    }
}
