/*
 * Plans a support unit's turn around a leader piece. It picks a leader and remembers it, then
 * either stays put or moves to a tile within a band of distances from that leader. Distances come
 * from a move heat map built outward from the leader and capped at MAX_RANGE, so step counts run
 * from the leader to this piece. To stay, the unit must be within that range and have line of
 * sight to the leader; a unit without attacks that players can see must also pass a random roll.
 * CurrentScore is set only when a move is actually planned.
 */
using System.Collections.Generic;
using UnityEngine;
using Boardgame.Data;
using Boardgame.Board.HeatMaps;
using Fidelity.Collections;
using Boardgame.Board;
using Boardgame.SerializableEvents;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.BoardEntities.AI
{
    public class SupportUnitBehaviour : Behaviour
    {
        /// <summary>
        /// MIN_RANGE and MAX_RANGE bound, in heat-map steps from the leader, the band of tiles a
        /// moving unit picks its destination from; MAX_RANGE also caps the heat map and the
        /// distance that counts as in range.
        /// </summary>
        public const int MIN_RANGE = 2;
        public const int MAX_RANGE = 5;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            //Set leader if not
            if(!boardQuery.pieceMemory.HasLeader)
            {
                // A piece already carrying the UnitLeader effect state is preferred, searched
                // across all pieces.
                Piece leaderPiece = pieceAndTurnController.FindFirstPiece(
                    piece => piece.HasEffectState(DataKeys.EffectStateType.UnitLeader), 
                    PieceAndTurnController.SearchPiece.All
                );

                // Without a marked leader, the piece with the highest PowerIndex wins; the strict
                // comparison means ties keep the first piece found and only indices above zero can
                // be chosen.
                if(leaderPiece == null)
                {
                    //Find strongest piece and make it leader
                    int model_strength = 0;
                    PieceAndTurnController.PiecesEnumerable epieceIter = pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false);
                    foreach (Piece piece_it in epieceIter)
                    {
                        int power_index = piece_it.GetPieceConfig().PowerIndex;
                        if(power_index > model_strength)
                        {
                            model_strength = power_index;
                            leaderPiece = piece_it;
                        }
                    }
                }
                
                // The leader's network ID is stored in piece memory, so later turns skip this
                // search and reuse the same leader.
                boardQuery.pieceMemory.SetLeader(leaderPiece.networkID);
            }

            // The remembered leader must still be in the turn queue; if it is not, the unit plans
            // nothing this turn.
            if(!pieceAndTurnController.TryGetPiece(boardQuery.pieceMemory.LeaderPieceId, out Piece leaderPiece_, PieceAndTurnController.SearchPiece.TurnQueue))
            {
                return;
            }

            // No need to loop, just checking the leaders position is enough
            IntPoint2D position = boardQuery.piece.gridPos.min;

            // If the leader is within move range from my position
            var distanceHMap = boardModel.levelHeatMaps.GetPieceMoveMap(leaderPiece_, MAX_RANGE);
            // GetSteps gives the step count from the leader to this piece's corner tile; with
            // MAX_RANGE 5, a value of 3 counts as in range, while a negative value counts as out
            // of range.
            int inRange = distanceHMap.GetSteps(position.x, position.y);

            bool inspanRange = (inRange > -1 && inRange <= MAX_RANGE);
            if(inspanRange)
            {
                // Being close in steps is not enough: without line of sight from this piece to the
                // leader, the unit moves anyway.
                if(!boardModel.CanSeeTile(boardQuery.piece, position, leaderPiece_.gridPos.min))
                {
                    Logger.Log("I cannot see my leader! Need to move!");
                    inspanRange = false;
                }
            }

            
            // If I have attacks, then position herself in a good way
            bool hasAttacks = HasAbilityWithAttributes(boardQuery.piece, Ability.AbilityAttribute.MeleeAttack) || HasAbilityWithAttributes(boardQuery.piece, Ability.AbilityAttribute.RangedAttack);
            // A unit with no melee or ranged attack that is in range but visible to players stays
            // only on a roll below 0.65, so it leaves about a third of the time.
            if(inspanRange && !hasAttacks)
            {
                bool isVisible = boardModel.IsVisibleInFogOfWar(position);
                if(isVisible)
                {
                    inspanRange = boardQuery.rnd.Value < 0.65f;
                    if(!inspanRange)
                    {
                        Logger.Log("I'm in range, but players can see me. Try to move into the shadows!!");
                    }
                }
            }

            if(inspanRange)
            {
                Logger.Log("I am already in range, no need to move towards my leader");
                return;
            } 
            
            Logger.LogInt("Walk distance to leader", inRange);
            
            //Pick middle step
            List<IntPoint2D> tilesInRange = distanceHMap.GetTilesInRange(MIN_RANGE, MAX_RANGE, false);

            // If no tile lies between MIN_RANGE and MAX_RANGE steps from the leader, there is no
            // destination, so nothing is planned and the score is left unchanged.
            if(tilesInRange.Count == 0)
            {
                Logger.Log("No move tiles in span MIN/MAX found... is leader behind a closed door?");
                return;
            }
                        
            // Shuffling randomises the choice among equally valid tiles, and the first shuffled
            // tile is the fallback when none matches the visibility preference.
            Shuffle.ShuffleList(tilesInRange);

            IntPoint2D resultTile = tilesInRange[0];
            for(int i = 0; i < tilesInRange.Count; i++)
            {
                bool isVisible = boardModel.IsVisibleInFogOfWar(tilesInRange[i]);
                // Units with attacks prefer tiles players can see, and units without attacks
                // prefer hidden ones.
                if(isVisible == hasAttacks)
                {
                    resultTile = tilesInRange[i];
                    break;
                }
            }

            Logger.LogIntPoint("Move towards tile: ", resultTile);

            // The piece's own move range is passed along with the chosen tile as the target rect.
            this.MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, new TileRect(resultTile), boardQuery.piece.GetMoveRange(), out TileRect piecePostion_, boardModel);

            distanceHMap.GetSteps(piecePostion_.min.x, piecePostion_.min.y);
            CurrentScore = BehaviourScores.SupportUnit;
        }
    }
}
