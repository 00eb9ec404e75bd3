/*
 * Drives an enemy summoner that avoids close combat and opens summoning rifts near the players.
 * Each plan first looks for the nearest player it can see whose tile height differs from its own
 * by no more than the Telekinetic Burst height limit and who is not in a state enemies cannot
 * target. If there is one it runs the combat branch, otherwise the summoning branch. Both branches
 * only queue serializable events. State carried between turns lives in two effect states on the
 * piece, an escape timer and a cycle counter, plus a level exit reference cached on this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class ElvenSummonerBehaviour : Behaviour
    {
        /// <summary>
        /// Combat turns tolerated before escaping: once the escape timer reads this value or more,
        /// the summoner teleports out instead of fighting.
        /// </summary>
        private const int turnsBeforeEscaping = 1;
        /// <summary>
        /// Chessboard distance to the level exit above which the summoner walks toward the exit; at
        /// or within it, it wanders to random reachable tiles instead.
        /// </summary>
        private const int closeToExitThreshold = 15;
        /// <summary>
        /// Rift spawn tiles must be at least this many move steps from a player and at most
        /// portalSpawnMaxRangeFromPlayers, so rifts open 4 to 7 steps away.
        /// </summary>
        private const int portalSpawnMinRangeFromPlayers = 4;
        private const int portalSpawnMaxRangeFromPlayers = 7;

        /// <summary>
        /// One row per number of living players, indexed by player count minus one, so between one
        /// and four players are expected; the cycle counter picks the column modulo the row length.
        /// Each row alternates a quiet step with a step of small rifts, and the rift counts grow
        /// with player count. For example, two players and a counter of 5 give row 1, column 5 % 4
        /// = 1, which opens three small rifts.
        /// </summary>
        private static readonly SummoningRiftAction[][] summoningRiftCycle = new SummoningRiftAction[][] {
            new SummoningRiftAction[] {
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 2),
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 3)
            },
            new SummoningRiftAction[] {
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 3),
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 4)
            },
            new SummoningRiftAction[] {
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 3),
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 5)
            },
            new SummoningRiftAction[] {
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 4),
                new SummoningRiftAction(SummoningRiftType.None, 0),
                new SummoningRiftAction(SummoningRiftType.Small, 5)
            }
        };

        /// <summary>
        /// Found on the first summoning turn and reused afterwards; it stays null if no
        /// interactable of the level exit type exists, and then the summoner never walks toward an
        /// exit.
        /// </summary>
        private Piece levelExit;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, LevelManager levelManager)
        {
            // The height limit of Telekinetic Burst also decides which players count as threats: a
            // player on a tile whose height differs by more than this is ignored for combat.
            float deflectRange = AbilityFactory.GetAbility(DataKeys.AbilityKey.TelekineticBurst).GetComponent<TelekineticBurst>().GetMaxTileHeightDifference;
            bool hasVisiblePlayer = false;
            int closestPlayerDistance = int.MaxValue;
            TileRect closestPlayerPosition = new TileRect();

            foreach ((PlayerId playerId, Piece targetPlayer) in pieceAndTurnController.GetAllPlayerPieces())
            {
                TileRect targetPlayerPos = targetPlayer.gridPos;
                float heightDifference = boardModel.GetTileHeightDifference(targetPlayerPos.min, boardQuery.piece.gridPos.min);
                bool isChallengingPlayer = !targetPlayer.HasAnyEffectState(StatusEffectsConfig.effectsNotTargetableByEnemies);
                // A player counts only if visible, within the height limit and targetable by
                // enemies; among those the smallest chessboard distance wins, and ties keep the
                // first one listed.
                if (boardQuery.IsVisible(targetPlayerPos) && heightDifference <= deflectRange && isChallengingPlayer)
                {
                    hasVisiblePlayer = true;
                    int playerDist = IntPoint2D.ChessboardDistance(targetPlayer.gridPos.min, boardQuery.piece.gridPos.min);
                    if (playerDist < closestPlayerDistance)
                    {
                        closestPlayerDistance = playerDist;
                        closestPlayerPosition = targetPlayerPos;
                    }
                }
            }

            if (hasVisiblePlayer)
            {
                CombatBehaviour(boardQuery, pieceAndTurnController, boardModel, closestPlayerDistance, closestPlayerPosition);
            }
            else
            {
                SummoningBehaviour(boardQuery, pieceAndTurnController, boardModel);
            }

            // The score is a fixed 999 whichever branch ran, including turns where summoning
            // queued nothing but a counter update.
            CurrentScore = 999f;
        }

        private void CombatBehaviour(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, int closestPlayerDistance, TileRect closestPlayerPosition)
        {
            // The escape timer is stored as the duration of an effect state on the piece, so it
            // carries over between turns independently of this instance.
            int secondsInCombat = boardQuery.piece.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.ElvenSummonerEscapeTimer);
            // With a threshold of 1, a first combat turn reads 0, stores 1 and fights; a later
            // combat turn that still reads 1 or more clears the timer and teleports away.
            if (secondsInCombat >= turnsBeforeEscaping)
            {
                events.Add(SerializableEvent.CreateRemoveEffectState(boardQuery.piece.networkID, DataKeys.EffectStateType.ElvenSummonerEscapeTimer));
                events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.EmergencyTeleport, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
            }
            else
            {
                events.Add(SerializableEvent.CreateAddEffectState(boardQuery.piece.networkID, DataKeys.EffectStateType.ElvenSummonerEscapeTimer, secondsInCombat + 1));

                Ability deflectAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.TelekineticBurst);
                // A player within the burst's area of effect is pushed back first, then the
                // summoner teleports and clears the timer, so a close threat ends in an escape
                // that same turn; a farther player only triggers the deflect ability.
                if (closestPlayerDistance <= deflectAbility.areaOfEffectRange)
                {
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.TelekineticBurst, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.EmergencyTeleport, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                    events.Add(SerializableEvent.CreateRemoveEffectState(boardQuery.piece.networkID, DataKeys.EffectStateType.ElvenSummonerEscapeTimer));
                }
                else
                {
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.ElvenSummonerDeflect, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                }
            }
        }

        private void SummoningBehaviour(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // The exit lookup runs until it succeeds; the first interactable whose component type
            // is the level exit is kept.
            if (this.levelExit == null)
            {
                Piece[] interactablePieces = pieceAndTurnController.GetPieceByType(DataKeys.PieceType.Interactable);
                for (int i = 0; i < interactablePieces.Length; i++)
                {
                    if (interactablePieces[i].GameObject.GetComponent<Interactable>().type == Interactable.Type.LevelExit)
                    {
                        this.levelExit = interactablePieces[i];
                        break;
                    }
                }
            }

            IntPoint2D moveToTile = boardQuery.piece.gridPos.min;
            bool toExit = false;

            // Far from the exit, the summoner heads toward a tile adjacent to it; if that move is
            // invalid it stays put and is flagged to teleport after summoning.
            if (this.levelExit != null && IntPoint2D.ChessboardDistance(boardQuery.piece.gridPos.min, this.levelExit.gridPos.min) > closeToExitThreshold)
            {
                MoveResult moveResult = MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, this.levelExit.gridPos, boardQuery.piece.GetMoveRange(), boardModel, out TileRect moveTo);
                if (moveResult == MoveResult.Invalid)
                {
                    toExit = true;
                }
                else
                {
                    moveToTile = moveTo.min;
                }
            }
            else
            {
                // The pre-decrement allows at most nine attempts. The loop stops at the first
                // destination found, whether or not a move toward it is valid, and moveToTile
                // stays on the current tile if nothing works.
                int maxTries = 10;
                while (--maxTries > 0)
                {
                    if (boardQuery.FindRandomReachableDestination(out TileRect targetPos))
                    {
                        MoveResult moveResult = MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, targetPos, boardQuery.piece.GetMoveRange(), boardModel, out TileRect moveTo);
                        if (moveResult == MoveResult.Invalid)
                        {
                            break;
                        }

                        moveToTile = moveTo.min;
                        break;
                    }
                }
            }

            int numberOfAlivePlayers = pieceAndTurnController.GetNumberOfPlayerPieces();
            int currentCounter = boardQuery.piece.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.ElvenSummonerCycleCounter);
            SummoningRiftAction action = summoningRiftCycle[numberOfAlivePlayers - 1][currentCounter % summoningRiftCycle[numberOfAlivePlayers - 1].Length];

            // On a quiet step only the counter advances; nothing else is queued, including the
            // exit teleport.
            if (action.type == SummoningRiftType.None)
            {
                events.Add(SerializableEvent.CreateAddEffectState(boardQuery.piece.networkID, DataKeys.EffectStateType.ElvenSummonerCycleCounter, currentCounter + 1));
                return;
            }

            int numberOfRifts = action.count;
            List<IntPoint2D> validSpawnTiles = new List<IntPoint2D>();

            // Shuffle the list of players and take valid spawn tiles around them
            List<(PlayerId, Piece)> toShuffle = pieceAndTurnController.GetAllPlayerPieces();
            rnd.DeterministicShuffle(ref toShuffle);
            foreach ((PlayerId playerId, Piece pieceToShuffle) in toShuffle)
            {
                // Spawn tiles come from each player's own move set out to seven steps, keeping
                // those at least four away. Gathering stops once enough tiles for the requested
                // rifts are collected, so later players in the shuffled order may contribute none.
                MoveSet rangeToMoveSet = boardModel.tileSet.GetMoves(pieceToShuffle, pieceToShuffle.gridPos, portalSpawnMaxRangeFromPlayers, pieceAndTurnController, boardModel);
                rangeToMoveSet.ForEachMove((tile, moveAction, dist) =>
                {
                    if (dist >= portalSpawnMinRangeFromPlayers)
                    {
                        validSpawnTiles.Add(tile);
                    }
                });

                if (validSpawnTiles.Count >= numberOfRifts) break;
            }

            // With no spawn tile the method returns before advancing the counter, so the same step
            // of the cycle is tried again on the next summoning turn.
            if (validSpawnTiles.Count == 0)
            {
                return;
            }

            // A second deterministic shuffle picks which tiles receive rifts; if fewer tiles than
            // requested were found, only that many rifts open.
            rnd.DeterministicShuffle(ref validSpawnTiles);
            int numberToSpawnSummonings = UnityEngine.Mathf.Min(numberOfRifts, validSpawnTiles.Count);
            for (int i = 0; i < numberToSpawnSummonings; i++)
            {
                DataKeys.AbilityKey abilityKey = DataKeys.AbilityKey.Invalid;
                switch (action.type)
                {
                    case SummoningRiftType.Small: abilityKey = DataKeys.AbilityKey.SpawnSummoningLesserRift; break;
                    case SummoningRiftType.Medium: abilityKey = DataKeys.AbilityKey.SpawnSummoningMediumRift; break;
                    case SummoningRiftType.Big: abilityKey = DataKeys.AbilityKey.SpawnSummoningGreaterRift; break;
                }

                // Each rift is cast from moveToTile, the tile the summoner chose to move to this
                // turn, toward its own spawn tile.
                events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, abilityKey, validSpawnTiles[i], moveToTile));
            }

            events.Add(SerializableEvent.CreateAddEffectState(boardQuery.piece.networkID, DataKeys.EffectStateType.ElvenSummonerCycleCounter, currentCounter + 1));

            // The teleport queued after an invalid path to the exit only happens on turns that
            // reach this point, not on quiet steps or turns with no spawn tile.
            if (toExit)
            {
                events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.EmergencyTeleport, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
            }
        }

        /// <summary>
        /// One step of the rift cycle: which kind of rift to open and how many; count is 0 on quiet
        /// steps.
        /// </summary>
        private struct SummoningRiftAction
        {
            public SummoningRiftType type;
            public int count;

            public SummoningRiftAction(SummoningRiftType type, int count)
            {
                this.type = type;
                this.count = count;
            }
        }

        /// <summary>
        /// None marks a quiet step; Small, Medium and Big map to the lesser, medium and greater
        /// rift spawn abilities.
        /// </summary>
        private enum SummoningRiftType
        {
            None,
            Small,
            Medium,
            Big
        }
    }
}
