/*
 * Plans AbsorbCorruption turns for three enemy kinds, picking a routine by board piece id and
 * queuing events into the inherited events list. Each routine scans the tiles reachable with move
 * range times action points and counts corrupted neighbours of each. It moves toward the best tile
 * once that count reaches a per-kind minimum. State kept on the instance spans turns: the health
 * at charge start for the archer, and for the wizard a first-attack flag and a cached destination
 * after a short move. PlanNextAction sets the minimum that the routines read, so it must run
 * first.
 */
using System.Collections.Generic;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using DataKeys;

namespace Boardgame.BoardEntities.AI
{
    public class AbsorbCorruptionBehaviour : Behaviour
    {
        public const int AUTO_WAKEUP_AFTER_TURN = 1;
        
        // MIN NUMBER OF CORRUPTION TILES REQUIRED BEFORE DOING AN ACTION - SERPENT ARCHER: 3, WIZARD: 4, BIG BOI: 5
        private int minNumCorruptionToAbsorb = 3;
       
        /// <summary>
        /// Stays false until the wizard plans its first CorruptOneTurn. While false, only player
        /// pieces count as targets, and the wizard tries CorruptOneTurn instead of moving to
        /// absorb.
        /// </summary>
        private bool hasAttackedPlayerFirst = false;

        // serpent archer skill: charge before absorb, if it is damaged while charging, next time direct to absorbing corruptions
        private int abortThreshold = 3;
        /// <summary>
        /// -1 means no charge has been recorded. AbsorbToSelf sets it to the piece's health when it
        /// queues AbilityBuildUp and compares it with the health seen on the next turn.
        /// </summary>
        private int currentHp = -1;
        
        // wizard skill: absorb for boost attack tile
        private IntPoint2D cachedPoint = IntPoint2D.Invalid;

        /// <summary>
        /// Sleeping pieces, and pieces that can't use AbsorbCorruption, plan nothing and leave
        /// CurrentScore untouched. minNumCorruptionToAbsorb is overwritten on every call from the
        /// board piece id: archer 3, wizard 4, BigBoiMutant 5. Any other id falls to default and
        /// plans nothing.
        /// </summary>
        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                Logger.Log("sleeping");
                return;
            }
            
            Piece piece = boardQuery.piece;
            BoardModel bm = boardModel;
            if (!CanUseAbility(piece, DataKeys.AbilityKey.AbsorbCorruption))
            {
                return;
            }
            
            switch (piece.boardPieceId)
            {
                case DataKeys.BoardPieceId.ReptileArcher:
                    minNumCorruptionToAbsorb = 3;
                    AbsorbToSelf(boardQuery, pieceAndTurnController, bm);
                    break;
                case DataKeys.BoardPieceId.ReptileMutantWizard:
                    minNumCorruptionToAbsorb = 4;
                    AbsorbToOther(boardQuery, pieceAndTurnController, bm);
                    break;
                case DataKeys.BoardPieceId.BigBoiMutant:
                    minNumCorruptionToAbsorb = 5;
                    AbsorbAndChargeUp(boardQuery, pieceAndTurnController, bm);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Two-turn archer routine. One turn moves next to corruption and starts charging; the next
        /// turn ends the charge and may absorb on the spot. While CorruptedRage is active nothing
        /// is planned.
        /// </summary>
        private void AbsorbToSelf(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            Piece piece = boardQuery.piece;
            BoardModel bm = boardModel;

            // EffectStateType.CorruptedRage: Begin corrupted rage charging status
            if (!piece.HasEffectState(EffectStateType.CorruptedRage))
            {
                if (piece.HasEffectState(EffectStateType.AbilityBuildUp))
                {
                    // AbilityBuildUp: charging already -> event if is it is interrupted during charging -> absorb corruption
                    events.Add(SerializableEvent.CreateRemoveEffectState(piece.networkID,
                        DataKeys.EffectStateType.AbilityBuildUp));

                    // The health lost since the charge began decides the outcome. With currentHp
                    // 10 and health now 8, 10 - 8 = 2 < 3, so AbsorbCorruption is cast on the
                    // piece's own tile. At health 6 the loss of 4 reaches abortThreshold, so only
                    // the build-up removal is queued and CurrentScore is not set. A currentHp of
                    // -1 also skips the absorb.
                    if (currentHp != -1 && currentHp - piece.GetHealth() < abortThreshold)
                    {
                      events.Add( SerializableEvent.CreateUseAbility(
                          piece.networkID,
                          DataKeys.AbilityKey.AbsorbCorruption,
                          piece.gridPos.min,
                          piece.gridPos.min)
                      );
                      CurrentScore = BehaviourScores.AbsorbCorruption;  
                      return;
                    }
                }
                else
                {
                    // calculate target number of corruption tiles
                    int moveRange = piece.GetMoveRange() * piece.GetActionPoints();
                    bm.CreateHeatMap();

                    HeatMapFactory heatMap = bm.levelHeatMaps.HeatMapFactory;
                    // assume no other actions, only moving
                    MoveSet moveSet = bm.tileSet.GetMoves(
                        piece,
                        piece.gridPos,
                        moveRange,
                        pieceAndTurnController,
                        bm);

                    // Starting at -1 lets the first reachable tile win even with zero corrupted
                    // neighbours, and the strict > keeps the earliest tile on ties. If the move
                    // set is empty, currentBest stays Invalid and the threshold check below fails.
                    IntPoint2D currentBest = IntPoint2D.Invalid;
                    int currentHighestCount = -1;
                    moveSet.ForEachMove((tile, action, dist) =>
                    {
                        // Only the tile's neighbours are counted, so corruption on the tile itself
                        // adds nothing.
                        List<IntPoint2D> neighborTiles = bm.GetNeighborTiles(tile);
                        int numCorruptionTiles = 0;
                        foreach (IntPoint2D _point in neighborTiles)
                        {
                            if (bm.GetTileEffectState(_point).IsActive(Board.TileEffect.Corruption))
                            {
                                numCorruptionTiles++;
                            }
                        }

                        if (numCorruptionTiles > currentHighestCount)
                        {
                            currentBest = tile;
                            currentHighestCount = numCorruptionTiles;
                        }
                    });


                    if (currentHighestCount >= minNumCorruptionToAbsorb)
                    {
                        TileRect target;

                        MoveResult moveResult = MoveTowardsTile(boardQuery, piece.gridPos, new TileRect(currentBest),
                            piece.GetMoveRange(), out target, bm);
                        // The score is set whether or not the move completes. Only a Success
                        // starts the charge, records health for next turn's damage check and ends
                        // the turn.
                        CurrentScore = BehaviourScores.AbsorbCorruption;
                        if (moveResult == MoveResult.Success)
                        {
                            events.Add(SerializableEvent.CreateAbilityBuildUp(piece.networkID));
                            currentHp = piece.GetHealth();
                            events.Add(SerializableEvent.CreateEndTurn(piece.networkID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wizard routine that combines the absorb-tile search with a search for a Corrupt target.
        /// It plans nothing unless Corrupt is usable as well as AbsorbCorruption.
        /// </summary>
        private void AbsorbToOther(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            Piece piece = boardQuery.piece;
            if (!CanUseAbility(piece, AbilityKey.Corrupt))
            {
                return;
            }

            BoardModel bm = boardModel;

            #region Absorb Corruption

            // move to tile where there are 4 neighbouring corruption tiles
            int moveRange = piece.GetMoveRange() * piece.GetActionPoints();
            bm.CreateHeatMap();
            
            HeatMapFactory heatMap = bm.levelHeatMaps.HeatMapFactory;
            // assume no other actions, only moving
            MoveSet moveSet = bm.tileSet.GetMoves(
                piece,
                piece.gridPos,
                moveRange,
                pieceAndTurnController,
                bm);

            // A destination cached after an earlier partial move skips the scan, which leaves
            // currentHighestCount at -1. The absorb branch below still proceeds because it also
            // tests cachedPoint.
            IntPoint2D currentBest = cachedPoint;
            int currentHighestCount = -1;
            if (currentBest == IntPoint2D.Invalid)
            {
                moveSet.ForEachMove((tile, action, dist) =>
                {
                    List<IntPoint2D> neighborTiles = bm.GetNeighborTiles(tile);
                    int numCorruptionTiles = 0;
                    foreach (IntPoint2D point in neighborTiles)
                    {
                        if (bm.GetTileEffectState(point).IsActive(Board.TileEffect.Corruption))
                        {
                            numCorruptionTiles++;
                        }
                    }

                    if (numCorruptionTiles > currentHighestCount)
                    {
                        currentBest = tile;
                        currentHighestCount = numCorruptionTiles;
                    }
                });
            }
            
            #endregion

            #region Find Lowest Health Player Piece

            // find x dist away to use ability
            var ability = BoardEntities.Abilities.AbilityFactory.GetAbility(AbilityKey.Corrupt);
            // Candidate targets come from the Corrupt ability's own move set, so range and reach
            // follow that ability's rules.
            MoveSet actions = ability.CreateMoveSet(piece, pieceAndTurnController, bm);
            IntPoint2D targetPoint = IntPoint2D.Invalid;
            // The lowest health wins with a strict <, so ties keep the first piece visited. A
            // piece at 999 health or more is never picked. Stealthed, PVP-stealthed and invisible
            // pieces are skipped. After the first attack, any remaining piece may be chosen, the
            // wizard itself included.
            int lowestHp = 999;

            actions.ForEachAction((point, action, dist) =>
            {
                Piece p = pieceAndTurnController.FindPieceWithPosition(point,
                    PieceAndTurnController.SearchPiece.All);

                // ignore hidden pieces (no bait ability)
                if (p != null && !p.HasAnyEffectState(EffectStateType.Stealthed, EffectStateType.PVPStealthed, EffectStateType.Invisibility))
                {
                    if (!hasAttackedPlayerFirst && p.IsPlayer())
                    {
                      int h = p.GetHealth();
                      if (h < lowestHp)
                      {
                        targetPoint = point;
                        lowestHp = h;
                      } 
                    }
                    else if (hasAttackedPlayerFirst)
                    {
                      int h = p.GetHealth();
                      if (h < lowestHp)
                      {
                        targetPoint = point;
                        lowestHp = h;
                      }
                    }

                }
            });
            #endregion

            if (!hasAttackedPlayerFirst)
            {
                // haven't attack player, reset status timer and try to attack players
                if (!CanUseAbility(piece, AbilityKey.CorruptOneTurn))
                {
                    return;
                }
                // The flag is set before the target checks. With no target, or a target already in
                // CorruptedRage, it stays true and nothing is queued, so the next turn goes to the
                // absorb-or-attack branch. A non-player at the target point resets it.
                hasAttackedPlayerFirst = true;
                
                if (targetPoint != IntPoint2D.Invalid)
                {
                    Piece p = pieceAndTurnController.FindPieceWithPosition(targetPoint, PieceAndTurnController.SearchPiece.All);
                    if (!p.IsPlayer())
                    {
                      hasAttackedPlayerFirst = false;
                      return;
                    }
                    
                    if (pieceAndTurnController.FindPieceWithPosition(targetPoint, PieceAndTurnController.SearchPiece.All)
                        .HasEffectState(DataKeys.EffectStateType.CorruptedRage))
                    {
                        return; // don't attack targets under corrupt effect, or the AI will get rekt
                    }
                    events.Add(SerializableEvent.CreateUseAbility(
                        piece.networkID,
                        DataKeys.AbilityKey.CorruptOneTurn,
                        targetPoint,
                        piece.gridPos.min
                    ));
                    CurrentScore = BehaviourScores.AbsorbCorruption;
                }
            }
            else
            {
                // has attacked first, determined to absorb corruption or attack
                if (currentHighestCount >= minNumCorruptionToAbsorb || cachedPoint != IntPoint2D.Invalid)
                {
                  // move to best tile and then absorb corruption
                  // attack nearest player            
                  if (targetPoint != IntPoint2D.Invalid)
                  {
                    // Moves one move range toward the best tile. On Success the cache is cleared,
                    // absorb is cast at the arrival tile target.min, Corrupt is cast from there,
                    // and the turn ends. On Partial, the best tile is cached so the next turn
                    // heads for it without rescanning. Any other result plans only the score.
                    TileRect target;
                    MoveResult moveResult = MoveTowardsTile(boardQuery, piece.gridPos, new TileRect(currentBest),
                      piece.GetMoveRange(), out target, bm);
                    CurrentScore = BehaviourScores.AbsorbCorruption;
                    
                    if (moveResult == MoveResult.Success)
                    {
                      // clear cached point
                      cachedPoint = IntPoint2D.Invalid;
                      
                      events.Add(SerializableEvent.CreateUseAbility(
                          piece.networkID,
                          DataKeys.AbilityKey.AbsorbCorruption,
                          target.min,
                          target.min)
                      );
                      
                      // If the chosen Corrupt target is the wizard itself, its old position is
                      // replaced by the arrival tile so the self-cast follows the move.
                      if (pieceAndTurnController.FindPieceWithPosition(targetPoint,
                              PieceAndTurnController.SearchPiece.All) == piece)
                      {
                        targetPoint = target.min;
                      }
                      
                      events.Add( SerializableEvent.CreateUseAbility(
                          piece.networkID,
                          DataKeys.AbilityKey.Corrupt,
                          targetPoint,
                          target.min)
                      );

                      events.Add(new SerializableEventEndTurn(piece.networkID));
                      CurrentScore = BehaviourScores.AbsorbCorruption;
                    }
                    else if (moveResult == MoveResult.Partial)
                    {
                      // cache best point, when absorbing corruption in this moves
                      cachedPoint = currentBest;
                    }
                  }
                }
                else if (currentHighestCount < minNumCorruptionToAbsorb)
                {
                    // not enough corruption, resume attack
                    if (!CanUseAbility(piece, AbilityKey.CorruptOneTurn))
                    {
                        return;
                    }

                    // Falls back to CorruptOneTurn: first on the weakest target, or on itself when
                    // nothing is in range. Either cast is dropped when its receiver already has
                    // CorruptedRage, and that path also leaves the score unset.
                    if (targetPoint != IntPoint2D.Invalid)
                    {
                        if (pieceAndTurnController
                            .FindPieceWithPosition(targetPoint, PieceAndTurnController.SearchPiece.All)
                            .HasEffectState(DataKeys.EffectStateType.CorruptedRage))
                        {
                            return; // don't attack targets under corrupt effect, or the AI will get rekt
                        }

                        events.Add(SerializableEvent.CreateUseAbility(
                            piece.networkID,
                            DataKeys.AbilityKey.CorruptOneTurn,
                            targetPoint,
                            piece.gridPos.min
                        ));
                    }
                    else // no other targets, self-corrupt and buff damage
                    {
                        if (piece.HasEffectState(DataKeys.EffectStateType.CorruptedRage))
                        {
                            return; // don't attack targets under corrupt effect, or the AI will get rekt
                        }

                        events.Add(SerializableEvent.CreateUseAbility(
                            piece.networkID,
                            DataKeys.AbilityKey.CorruptOneTurn,
                            piece.gridPos.min,
                            piece.gridPos.min)
                        );
                    }
                    CurrentScore = BehaviourScores.AbsorbCorruption;
                }
            }
        }

        /// <summary>
        /// One-turn BigBoiMutant routine. A piece already charging does nothing. Otherwise it picks
        /// the reachable tile with the most corrupted neighbours and, on reaching it, queues
        /// build-up, absorb at the arrival tile and end turn together.
        /// </summary>
        private void AbsorbAndChargeUp(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            Piece piece = boardQuery.piece;
            BoardModel bm = boardModel;
            if (piece.HasEffectState(EffectStateType.AbilityBuildUp))
            {
                return;
            }

            if (!CanUseAbility(piece, DataKeys.AbilityKey.AbsorbCorruption))
            {
                return;
            }

            // calculate target number of corruption tiles
            int moveRange = piece.GetMoveRange() * piece.GetActionPoints();
            bm.CreateHeatMap();

            HeatMapFactory heatMap = bm.levelHeatMaps.HeatMapFactory;
            // assume no other actions, only moving
            MoveSet moveSet = bm.tileSet.GetMoves(
                piece,
                piece.gridPos,
                moveRange,
                pieceAndTurnController,
                bm);

            IntPoint2D currentBest = IntPoint2D.Invalid;
            // Same scan as AbsorbToSelf: the -1 start and the strict > make the first tile with
            // the top count the destination.
            int currentHighestCount = -1;
            moveSet.ForEachMove((tile, action, dist) =>
            {
                List<IntPoint2D> neighborTiles = bm.GetNeighborTiles(tile);
                int numCorruptionTiles = 0;
                foreach (IntPoint2D p in neighborTiles)
                {
                    if (bm.GetTileEffectState(p).IsActive(Board.TileEffect.Corruption))
                    {
                        numCorruptionTiles++;
                    }
                }

                if (numCorruptionTiles > currentHighestCount)
                {
                    currentBest = tile;
                    currentHighestCount = numCorruptionTiles;
                }
            });


            if (currentHighestCount >= minNumCorruptionToAbsorb)
            {
                TileRect target;

                MoveResult moveResult = MoveTowardsTile(boardQuery, piece.gridPos, new TileRect(currentBest),
                    piece.GetMoveRange(), out target, bm);
                // Set before the move result is checked, so a partial move still reports the
                // AbsorbCorruption score while queuing no charge or absorb.
                CurrentScore = BehaviourScores.AbsorbCorruption;
                
                if (moveResult == MoveResult.Success)
                {
                    events.Add(SerializableEvent.CreateAbilityBuildUp(piece.networkID));
                    events.Add(SerializableEvent.CreateUseAbility(
                        piece.networkID,
                        DataKeys.AbilityKey.AbsorbCorruption,
                        target.min,
                        target.min)
                    );
                    events.Add(new SerializableEventEndTurn(piece.networkID));
                    CurrentScore = BehaviourScores.AbsorbCorruption;
                }
            }
        }
    }
}
