/*
 * Plans each turn of a wizard boss piece and builds the visual sequences tied to it.
 * PlanNextAction hands awake pieces to DoAction, which picks one branch and appends serializable
 * events (ability uses, an end turn, piece deaths) to the inherited events list instead of acting
 * directly. Only the first WizardBoss in piece order acts; later wizards end their turn once the
 * snake hint step is done. Two instance flags carry a one-turn memory between planned turns, while
 * the reveal and focus-fire cooldown bits persist in piece memory as BossAttackPattern. Static
 * helpers return sequence nodes for the reveal tour, grab toggling and info panel hiding, and
 * SpawnVFX plays pooled effects.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;
using Prototyping;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// The two bool fields and the cached heat map live on the instance, so information carries
    /// over from one planned turn to the next.
    /// </summary>
    public class WizardBossBehaviour : Behaviour
    {
        private const DataKeys.VFXId wizardEnterExitVFX = DataKeys.VFXId.wizardSqueeze;
        /// <summary>
        /// Pooled object that flies from tile to tile during DesertBossHint; the camera follows it
        /// there.
        /// </summary>
        private const DataKeys.VFXId movementVFX = DataKeys.VFXId.PbanishTeleportTravel;
        private const DataKeys.VFXId eyeRevealVFX = DataKeys.VFXId.pblindingLightHit;
        private static readonly float wizardFloatHeight = 1f;
        /// <summary>
        /// Timings used by DesertBossHint, as sequence node waits and as LeanTween durations.
        /// </summary>
        private const float waitTimeWizardAppear = 1f;
        private const float waitTimeWizardExit = 0.5f;
        private const float waitTimeBetweenFlashes = 1f;
        private const float waitBeforeLanding = 1.5f;
        private const float wizardStartHeight = 2f;
        private const float wizardFloatTime = 2f;
        private const float wizardLaughTime = 3f;
        /// <summary>
        /// Divides distances to give travel times in DesertBossHint: a tile 25 units away takes
        /// 2.5. The value is also reused as a camera distance and as a highlight duration.
        /// </summary>
        private const float wizardMovementSpeed = 10f;
        /// <summary>
        /// Tile the wizard is lifted above, by wizardStartHeight, at the start of DesertBossHint.
        /// </summary>
        private static readonly IntPoint2D centerTile = new IntPoint2D(19, 20);

        /// <summary>
        /// Stored as an int in pieceMemory.BossAttackPattern; bits are set with | and cleared with
        /// &amp; ~. Discovered is set once by OnDiscovered, and FocusFireOnCooldown flips in
        /// DoAction so focus fire and zap attacks take turns.
        /// </summary>
        [Flags]
        public enum BossAttackPattern
        {
            Discovered = 1,
            FocusFireOnCooldown = 2,
        }

        /// <summary>
        /// Rebuilt only when missing or when the tile set size no longer matches, and reused
        /// otherwise.
        /// </summary>
        private HeatMap playerPositionsHeatMap;

        /// <summary>
        /// Set on a turn that spawns copies. The next DoAction reads and clears it, so spawning
        /// never happens on two turns in a row.
        /// </summary>
        private bool newCopiesWereCreated;
        /// <summary>
        /// Set on the reveal turn. The next turn reads and clears it, which blocks the squeeze
        /// attack for that turn.
        /// </summary>
        private bool firstTurnAfterReveal;

        /// <summary>
        /// Cap on clones, meaning wizards other than the first. 3 heroes give 7 and 2 heroes give
        /// 4.
        /// </summary>
        private int MaximumDoppelsNormal(int numHeroes)
        {
            if (numHeroes > 2)
                return (2) * numHeroes + 1;
            else
                return (2) * numHeroes;
        }

        /// <summary>
        /// Berserk cap: 3 heroes give 9.
        /// </summary>
        private int MaximumDoppelsBerserked(int numHeroes)
        {
            return (3) * numHeroes;
        }

        /// <summary>
        /// Spawn count per turn: 3 heroes give 5 and 2 heroes give 3. The berserk version below
        /// gives 6 and 4.
        /// </summary>
        private int DoppelsToSpawnPerTurnNormal(int numHeroes)
        {
            if (numHeroes > 2)
                return 2 + numHeroes;
            else
                return 1 + numHeroes;
        }

        private int DoppelsToSpawnPerTurnBerserked(int numHeroes)
        {
            if (numHeroes > 2)
                return 3 + numHeroes;
            else
                return 2 + numHeroes;
        }

        /// <summary>
        /// Sleeping wizards queue no events and leave CurrentScore unchanged; awake ones plan
        /// through DoAction and then get a score of 999.
        /// </summary>
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
                return;
            DoAction(boardQuery, pieceAndTurnController, boardModel);
            CurrentScore = 999;
        }

        private void DoAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            // Counts every WizardBoss and checks whether this piece is the first one in iteration
            // order.
            var (isFirstWizard, numWizzies) = AnalyzeWizzies(pieceAndTurnController, boardQuery);

            // Read-then-clear: each flag affects only the turn directly after the one that set it.
            var hasCreatedWizards = newCopiesWereCreated;
            newCopiesWereCreated = false;

            var wasTurnAfterReveal = firstTurnAfterReveal;
            firstTurnAfterReveal = false;

            // Give the hint to the players which squares the snake could spawn in, if it doesn't seem to have spawned yet
            var snakeBoss = pieceAndTurnController.FindFirstPiece((p) => p.boardPieceId == DataKeys.BoardPieceId.SnakeBoss, PieceAndTurnController.SearchPiece.All);
            var hasSnakeTail = pieceAndTurnController.FindFirstPiece((p) => p.boardPieceId == DataKeys.BoardPieceId.SnakeTailBoss, PieceAndTurnController.SearchPiece.All) != null;
            // This runs before the isFirstWizard check, so any invisible wizard that gets here
            // while no SnakeBoss piece exists queues the hint and spawn abilities.
            if (snakeBoss == null && boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Invisible))
            {
                var spawnPoints = SnakeBossBehaviour.GetSnakeSpawnTiles(boardModel.tileSet);
                // Up to four shuffled entries are indexed below, so fewer than four tiles skips
                // the whole block.
                if (spawnPoints.Count < 4)
                {
                    RG.LogError("Snake spawn tiles not configured for this level, not spawning snake");
                }
                else
                {
                    // The hint targets whatever tile comes first in the returned order, because
                    // the shuffle only happens afterwards.
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.WizardBossShowHint, spawnPoints[0], boardQuery.piece.gridPos.min));
                    // Uses the query's deterministic random source, so which tiles get which spawn
                    // ability depends on that source's state.
                    boardQuery.rnd.DeterministicShuffle(ref spawnPoints);
                    // With a snake tail already on the board, only three spawns are queued. That
                    // also skips index 3, the only one that uses the SpawnSnakeTailBossAgain variant.
                    var numSpawnPoints = hasSnakeTail ? 3 : 4;
                    for (int i = 0; i < numSpawnPoints; i++)
                    {
                        DataKeys.AbilityKey ability = i == 3 ? DataKeys.AbilityKey.SpawnSnakeTailBossAgain : DataKeys.AbilityKey.SpawnSnakeBossAgain;
                        events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, ability, spawnPoints[i], boardQuery.piece.gridPos.min));
                    }
                }
            }

            // Copies and any other non-first wizard end their turn here and take no further
            // action.
            if (!isFirstWizard)
            {
                Logger.Log("Not the first wizard, doing nothing");
                events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
                return;
            }

            // While invisible the wizard only flees or wanders, and this branch always ends the
            // turn.
            if (boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Invisible))
            {
                // See if we have taken damage. If so, just go home
                bool foundEffect = false;
                // Any active status effect other than Invisible and AIDirectorAmbientEnemy counts
                // as having been hit.
                foreach (DataKeys.EffectStateType effect in boardQuery.piece.effectSink.GetActiveStatusEffects())
                {
                    if (effect == DataKeys.EffectStateType.Invisible ||
                        effect == DataKeys.EffectStateType.AIDirectorAmbientEnemy)
                        continue;
                    foundEffect = true;
                    break;
                }
                // Taking damage this round triggers the same escape even when no extra effect is
                // present.
                if (foundEffect || boardQuery.piece.pieceAI.memory.DamageReceivedDuringRound > 0)
                {
                    // The escape ability gets the wizard's own tile as both target and origin.
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId,
                        DataKeys.AbilityKey.WizardBossEmergencyTeleport, boardQuery.piece.gridPos.min,
                        boardQuery.piece.gridPos.min));
                }
                else
                {
                    Wander(boardQuery, pieceAndTurnController, boardModel);
                }

                events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
                return;
            }

            // Discover / Reveal
            if (!((BossAttackPattern)boardQuery.pieceMemory.BossAttackPattern).HasFlag(BossAttackPattern.Discovered) &&
                !boardQuery.piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger))
            {
                firstTurnAfterReveal = true;
                OnDiscovered(boardQuery, boardModel);
                return;
            }

            // Gather all wizards, including this one
            List<BoardQuery> allDoppels = new List<BoardQuery>();
            // The acting wizard reuses its own query. The others get new queries that share
            // boardQuery.rnd, so their shuffles advance the same random state.
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
            {
                if (piece.boardPieceId != DataKeys.BoardPieceId.WizardBoss)
                    continue;
                if (piece.networkID == boardQuery.PieceId)
                    allDoppels.Add(boardQuery);
                else
                    allDoppels.Add(boardModel.CreateBoardQuery(piece.networkID, pieceAndTurnController, boardModel,
                        boardQuery.rnd));
            }

            // Action points equal to the per-turn amount mean nothing has been spent yet this
            // turn.
            bool stillHasActionPoints =
                boardQuery.piece.GetActionPoints() == boardQuery.piece.ActionPointsPerTurn;
            // Squeeze needs three things: no clones on the board, untouched action points, and a
            // turn other than the one after the reveal. With one wizard, the loop only checks this
            // wizard's priority targets.
            if (stillHasActionPoints && numWizzies <= 1 && !wasTurnAfterReveal)
            {
                // See if any wiz has targets
                foreach (var doppel in allDoppels)
                {
                    if (doppel.GetVisiblePriorityAttackTargets().Count > 0)
                    {
                        SqueezeAttack(boardQuery);
                        return;
                    }
                }
            }

            // See if we should spawn some copies
            bool isBerzerked = boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Berserk);
            // Example for 2 heroes, not berserk, no clones: the cap is 4 and the per-turn count is
            // 3, so 3 are spawned. After a skipped turn there are 3 clones, so min(3, 4-3) = 1
            // more is spawned.
            var numHeroes = pieceAndTurnController.GetNumberOfPlayerPieces();
            var maximumWiznaAllowed = isBerzerked ? MaximumDoppelsBerserked(numHeroes) : MaximumDoppelsNormal(numHeroes);
            var doppelsToSpawnPerTurn = isBerzerked ? DoppelsToSpawnPerTurnBerserked(numHeroes) : DoppelsToSpawnPerTurnNormal(numHeroes);
            var numClones = numWizzies - 1;
            if (numClones < maximumWiznaAllowed && !hasCreatedWizards)
            {
                var doppelsToSpawn = Mathf.Min(doppelsToSpawnPerTurn, maximumWiznaAllowed - numClones);
                // Spawning is followed by a shuffle in the same turn, and the flag then blocks
                // spawning on the next turn.
                SpawnDoppelgangers(boardQuery, pieceAndTurnController, boardModel, doppelsToSpawn);
                Shuffle(boardQuery);
                newCopiesWereCreated = true;
                return;
            }

            // See if we should do the focus fire
            BossAttackPattern currentBossAttackPattern = (BossAttackPattern)boardQuery.pieceMemory.BossAttackPattern;
            // The cooldown bit is cleared even when no wizard sees a priority target. In that case
            // control falls through to the do-nothing ending.
            if (currentBossAttackPattern.HasFlag(BossAttackPattern.FocusFireOnCooldown))
            {
                boardQuery.pieceMemory.SetBossAttackPattern((int)currentBossAttackPattern & ~(int)BossAttackPattern.FocusFireOnCooldown);
                foreach (var doppel in allDoppels)
                {
                    if (doppel.GetVisiblePriorityAttackTargets().Count != 0)
                    {
                        ZapAttacks(boardQuery);
                        events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
                        return;
                    }
                }
            }
            else
            {
                foreach (var doppel in allDoppels)
                {
                    // Prefers the wizard's current attack target if that target is a visible
                    // player. Otherwise it shuffles the visible targets and takes the first player
                    // among them.
                    AttackTarget attackTarget = doppel.FindAttackTarget();
                    Piece attackTargetPiece = (attackTarget.piece != null && attackTarget.pieceVisible && attackTarget.piece.IsPlayer()) ? attackTarget.piece : null;
                    if (attackTargetPiece == null)
                    {
                        // Not focused on a player, so pick one at random
                        List<Piece> visibleAttackTargetPieces = doppel.GetVisibleAttackTargets();
                        doppel.rnd.DeterministicShuffle(ref visibleAttackTargetPieces);
                        foreach (Piece p in visibleAttackTargetPieces)
                        {
                            if (p.IsPlayer())
                            {
                                attackTargetPiece = p;
                                break;
                            }
                        }
                    }

                    if (attackTargetPiece != null)
                    {
                        // The first wizard in the list that has a player target decides. Setting
                        // the cooldown bit sends the next eligible turn into the zap branch.
                        FocusFire(boardQuery, attackTargetPiece);
                        boardQuery.pieceMemory.SetBossAttackPattern((int)currentBossAttackPattern | (int)BossAttackPattern.FocusFireOnCooldown);
                        events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
                        return;
                    }
                }
            }

            // We couldn't figure out what to do
            Logger.Log("Wizard can't figure out what to do. Doing nothing.");
            // Reached when the cooldown branch found no priority target, or when no wizard had a
            // player target.
            events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));
            return;
        }

        /// <summary>
        /// Counts WizardBoss pieces in Pieces(All, false) order, copies included. With order [A,
        /// me, B] the result is (false, 3), and only A acts.
        /// </summary>
        private (bool isFirstWizard, int numWizzies) AnalyzeWizzies(PieceAndTurnController pieceAndTurnController,
            BoardQuery me)
        {
            int count = 0;
            bool isFirstWizard = false;
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
            {
                if (piece.boardPieceId != DataKeys.BoardPieceId.WizardBoss)
                    continue;
                if (count == 0 && piece.networkID == me.PieceId)
                    isFirstWizard = true;
                ++count;
            }

            return (isFirstWizard, count);
        }

        /// <summary>
        /// Keeps the stored patrol target until the wizard is within distance 3 of it, then asks
        /// for a new random reachable tile. It moves toward the target and falls back to
        /// teleporting when no valid move exists.
        /// </summary>
        private void Wander(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            bool getNewTargetTile = false;
            if (boardQuery.pieceMemory.HasValidPatrolTargetTile)
            {
                // Targeted tile exists, make sure we get there eventually
                var target = boardQuery.pieceMemory.PatrolTargetTile;
                int dist = boardQuery.piece.gridPos.DistanceTo(target);
                // A distance of 3 or less counts as arrived; 4 keeps the old target.
                getNewTargetTile = dist <= 3;
                Logger.Log(
                    $"Wizard made it to {target}, close enough to patrol target {boardQuery.pieceMemory.PatrolTargetTile} (dist={dist}), getting new patrol target");
            }
            else
            {
                Logger.Log("Wizard has no patrol target, getting a new one");
                getNewTargetTile = true;
            }

            if (getNewTargetTile)
            {
                if (boardQuery.FindRandomReachableDestination(out TileRect patrolDestination))
                {
                    // The second argument is the current round plus six, so a target set in round
                    // 4 passes 10.
                    boardQuery.pieceMemory.SetPatrolTargetTile(patrolDestination.min, pieceAndTurnController.CurrentRound + 6);
                }
            }

            // Checked again because the random search can fail and leave no valid target.
            if (!boardQuery.pieceMemory.HasValidPatrolTargetTile)
            {
                Logger.Log("Wizard unable to find a patrol target");
                return;
            }

            var movement = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos,
                new TileRect(boardQuery.pieceMemory.PatrolTargetTile), boardQuery.piece.GetMoveRange(),
                out TileRect moveDestination, boardModel, false, false);
            // An invalid move clears the target, so the next wander looks for a fresh one.
            if (movement == MoveResult.Invalid)
            {
                boardQuery.pieceMemory.ClearPatrolTargetTile();
                TeleportAwayFromPlayers(boardQuery, pieceAndTurnController, boardModel);
            }
            else
            {
                Logger.Log(
                    $"Wizard wandering to {moveDestination} (patrol target {boardQuery.pieceMemory.PatrolTargetTile}) - movement was {movement}");
            }
        }

        /// <summary>
        /// Marks each player position as a hot spot on the cached heat map. It then tries up to 100
        /// random tiles and teleports to the first one the piece can occupy whose heat value
        /// exceeds 15.
        /// </summary>
        private void TeleportAwayFromPlayers(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            var playerPieces = pieceAndTurnController.GetPlayerPieces();

            TileSet tileSet = boardModel.tileSet;
            if (playerPositionsHeatMap == null || tileSet.SizeX != playerPositionsHeatMap.SizeX ||
                tileSet.SizeY != playerPositionsHeatMap.SizeY)
                playerPositionsHeatMap = boardModel.CreateHeatMap();

            HeatMapFactory factory = boardModel.levelHeatMaps.HeatMapFactory;
            factory.AttachTo(playerPositionsHeatMap, HeatMapFactory.PieceLookupType.None);
            for (int i = 0; i < playerPieces.Count; i++)
                factory.AddHotSpot(playerPieces[i].gridPos);
            // Reads playerPieces[0].Team, so at least one player piece is expected here.
            factory.UpdateMoveMap(boardModel.tileSet, int.MaxValue, playerPieces[0].Team, true, true);

            // Find a random tile to teleport to
            const int failsafeCounter = 100;
            int teleportThreshold = 15;
            // Each attempt draws two values from boardQuery.rnd, so a failed search still advances
            // the shared random state.
            for (int count = 0; count < failsafeCounter; ++count)
            {
                IntPoint2D dest = new IntPoint2D(boardQuery.rnd.Range(0, boardModel.tileSet.SizeX), boardQuery.rnd.Range(0, boardModel.tileSet.SizeY));

                if (boardModel.CanPieceMoveToPosition(new TileRect(dest), boardQuery.piece, false, false) &&
                    playerPositionsHeatMap.GetHeatValue(dest) > teleportThreshold)
                {
                    Logger.Log(
                        $"Wizard could not reach random patrol tile, teleport to {dest} and get a new patrol tile!");
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId,
                        DataKeys.AbilityKey.Teleportation, dest, boardQuery.piece.gridPos.min));
                    return;
                }
            }
            // After 100 failed tries no teleport is queued; Wander returns and DoAction still ends
            // the turn.
            Logger.Log("Wizard could not reach random patrol tile and wanted to teleport away from players but couldn't find a space to do so");
        }

        /// <summary>
        /// Sets the Discovered bit so the reveal happens only once, then teleports to half the grid
        /// dimension using integer division: a 39 by 40 grid gives (19, 20).
        /// </summary>
        private void OnDiscovered(BoardQuery boardQuery, BoardModel boardModel)
        {
            boardQuery.pieceMemory.SetBossAttackPattern(boardQuery.pieceMemory.BossAttackPattern |
                                                   (int)BossAttackPattern.Discovered);
            IntPoint2D mapCenter = boardModel.GetGridDimension();
            IntPoint2D dest = new IntPoint2D(mapCenter.x / 2, mapCenter.y / 2);
            Logger.Log($"Wizard teleporting to {dest}");
            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.Teleportation, dest,
                boardQuery.piece.gridPos.min));
        }

        /// <summary>
        /// Finds free spawn points around the wizard (radius argument 5), shuffles them and queues
        /// one spawn ability per tile, up to the requested count. It then queues deaths for
        /// non-boss pieces of team Two near the map center.
        /// </summary>
        private void SpawnDoppelgangers(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel, int numDoppelsToSpawn)
        {
            Logger.Log($"Wizard spawns {numDoppelsToSpawn} doppelgangers");

            var transientBoardState =
                TransientBoardState.CreateTransientBoardState(boardModel, pieceAndTurnController, -1);
            var freeTiles =
                boardModel.FindAllFreeSpawnPointsInside(boardQuery.piece.gridPos.min, 5, ref transientBoardState);
            // Too few tiles only logs a warning; the loop below then spawns as many as fit.
            if (freeTiles.Count < numDoppelsToSpawn)
                RG.LogWarn(
                    $"Tried to spawn {numDoppelsToSpawn} wizard doppelgangers, but only found {freeTiles.Count} free spawn tiles");
            // This shuffle uses the behaviour's own rnd, unlike the other shuffles here, which use
            // boardQuery.rnd.
            rnd.DeterministicShuffle(ref freeTiles);
            int spawnPoints = Mathf.Min(freeTiles.Count, numDoppelsToSpawn);
            for (int i = 0; i < spawnPoints; i++)
                events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId,
                    DataKeys.AbilityKey.WizardBossSpawnDoppelgangers, freeTiles[i], boardQuery.piece.gridPos.min));

            // Wait, we want to kill enemy floodspawn that could eventually escape to the center Facility tile
            // so they don't have a chance to move towards the center
            var killPieceIds = new List<int>();
            // Halves the tile set size: 40 by 40 gives (20, 20).
            var mapCenter = boardModel.tileSet.Size; 
            mapCenter.x /= 2;
            mapCenter.y /= 2;
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
            {
                float distFromCenter = IntPoint2D.Distance(piece.gridPos.min, mapCenter);
                // Checks the uncharmed base team, so charmed team Two pieces are also included.
                bool isEnemy = (piece.UncharmedBaseTeam == Team.Two);
                // The check uses strict less-than, so a piece at distance exactly 15 survives.
                if ((distFromCenter < 15 && isEnemy && !piece.HasPieceType(DataKeys.PieceType.Boss)))
                {
                    killPieceIds.Add(piece.networkID);
                }
            }
            // Added even when the list is empty.
            events.Add(SerializableEvent.CreatePieceDied(killPieceIds, false, false, false));
        }

        private void Shuffle(BoardQuery boardQuery)
        {
            Logger.Log("Wizard doin' a shuffle.");
            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, DataKeys.AbilityKey.WizardBossShuffle,
                boardQuery.piece.gridPos.min,
                boardQuery.piece.gridPos.min));
        }

        private void FocusFire(BoardQuery boardQuery, Piece target)
        {
            Logger.Log("Wizard focuses fire.");
            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId,
                DataKeys.AbilityKey.WizardBossFocusFire,
                target.gridPos.min, boardQuery.piece.gridPos.min));
        }

        /// <summary>
        /// Adds the dedicated individual-attacks event and always returns true.
        /// </summary>
        private bool ZapAttacks(BoardQuery boardQuery)
        {
            events.Add(new SerializableEventWizardBossIndividualAttacks(boardQuery.PieceId));
            return true;
        }

        private void SqueezeAttack(BoardQuery boardQuery)
        {
            Logger.Log("Wizard uses squeeze attack.");
            events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID,
                DataKeys.AbilityKey.WizardBossSqueeze, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
        }

        /// <summary>
        /// Builds the reveal tour as a chain of nodes. The wizard appears high above centerTile,
        /// floats and laughs, then a movement effect visits every WizardBossReveal or
        /// WizardBossRevealFOW tile in ForEachTileEffect order. Fog tiles become reveal tiles, and
        /// the model is hidden and put back at its original position. With no non-doppelganger
        /// wizard it returns an empty sequence.
        /// </summary>
        public static ISequenceNode DesertBossHint(PieceAndTurnController pieceAndTurnController, BoardModel boardModel, global::Utils.IRnd random)
        {
            SequentialSequence seq = new SequentialSequence();

            Piece wizard = null;
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
            {
                if (piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && !piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger))
                {
                    wizard = piece;
                    break;
                }
            }
            if (wizard == null)
            {
                Debug.LogWarning("WizardBossBehaviour: No wizard found, skipping DesertBossHint sequence");
                return seq;
            }

            var wizardGO = wizard.GameObject;
            var wizardWobbleHolder = wizard.GetPieceInternalAssets().wobbleAnimator.gameObject;
            var wizardMid = wizard.GetPieceInternalAssets().midTransform;
            var wizardT = wizardGO.transform;
            // Assigned only when its node runs; the later nodes read it through the closure, which
            // is why that node has to come before them.
            PooledGameObject movementEffect = default;
            // Captured when the sequence is built and restored in the final node.
            Vector3 originPosition = wizardT.position;

            // teleport to the center tile
            Vector3 startPosition = boardModel.GetLocalPosForTile(centerTile) + Vector3.up * wizardStartHeight;
            // The first reveal tile gets no wait before it; every later tile gets one. Three tiles
            // produce two waits.
            bool prependWait = false;

            // set position high above the level, show appearance
            seq.AddSequence(new LambdaSequenceNode(() =>
            {
                wizardT.position = startPosition;
                SpawnVFX(DataKeys.VFXId.wizardSqueeze, wizardMid.position);
                MotherbrainAudio.WizardBossEnterOrExit(wizard.GameObject.transform, random.Next());
            }));

            // float in
            seq.AddSequence(new LambdaSequenceNode(waitTimeWizardAppear, () =>
            {
                wizardWobbleHolder.SetActive(true);
                NonVRCameraHighlight.RunCameraHighlight(startPosition, wizardFloatTime, rotate: 0, distance: 12);
                LeanTween.moveY(wizardGO, startPosition.y + wizardFloatHeight, wizardFloatTime).setEaseOutCubic();
                MotherbrainAudio.WizardBossLaugh(wizard.GameObject.transform, random.Next());
            }));

            seq.AddSequence(new LambdaSequenceNode(wizardLaughTime, () =>
            {
                movementEffect = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(movementVFX), null, "");
                movementEffect.gameObject.transform.position = wizard.GetPieceInternalAssets().shootTransform.position;
            }));

            // vary move speed, play vfx storage, change fow tiles to eye layer tiles
            boardModel.ForEachTileEffect((IntPoint2D tile, TileEffect effect) =>
            {
                // Tiles are added while the sequence is being built, so the tile set and its order
                // are fixed at build time.
                if (effect == TileEffect.WizardBossRevealFOW || effect == TileEffect.WizardBossReveal)
                {
                    if (prependWait)
                    {
                        seq.AddSequence(new WaitSequenceNode(waitTimeBetweenFlashes));
                    }
                    else
                    {
                        prependWait = true;
                    }

                    var tilePos = boardModel.GetLocalPosForTile(tile);
                    var tileTravelPos = new Vector3(tilePos.x, tilePos.y + wizardFloatHeight, tilePos.z);
                    // Travel time is measured from the wizard's position at build time, not from
                    // the effect's position when the node runs.
                    var travelTime = Vector3.Distance(wizardT.position, tileTravelPos) / wizardMovementSpeed;

                    seq.AddSequence(new LambdaSequenceNode(() =>
                    {
                        NonVRCameraHighlight.RunCameraHighlight(movementEffect.gameObject.transform, travelTime, rotate: 0, distance: wizardMovementSpeed, animationDelay: 0, leanTweenType: LeanTweenType.linear);

                        LeanTween.move(movementEffect.gameObject, tileTravelPos, travelTime);

                        MotherbrainAudio.WizardBossRevealBeam(movementEffect.gameObject.transform, random.Next());
                    }));

                    // The swap runs after travelTime, once the effect has arrived. Fog tiles lose
                    // both the fog and blank layers and gain the reveal layer.
                    seq.AddSequence(new LambdaSequenceNode(travelTime, () =>
                    {
                        if (effect == TileEffect.WizardBossRevealFOW)
                        {
                            boardModel.RemoveTileLayer(TileEffect.WizardBossRevealFOW, tile);
                            boardModel.RemoveTileLayer(TileEffect.WizardBossBlank, tile);
                            boardModel.AddTileLayer(TileEffect.WizardBossReveal, new TileRect(tile));
                            effect = TileEffect.WizardBossReveal;
                        }

                        SpawnVFX(DataKeys.VFXId.pblindingLightHit, tilePos);
                        MotherbrainAudio.WizardBossRevealEyeTile(movementEffect.gameObject.transform, random.Next());
                    }));
                }
            });

            seq.AddSequence(new LambdaSequenceNode(() =>
            {
                NonVRCameraHighlight.RunCameraHighlight(wizard.GameObject.transform.position, wizardLaughTime, 20f, wizardMovementSpeed, animationDelay: 1, leanTweenType: LeanTweenType.easeInOutSine);
                // Returns the movement effect to the pool once every tile has been visited.
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObject(movementEffect);
            }));

            // play laughing sound and position
            seq.AddSequence(new LambdaSequenceNode(waitBeforeLanding, () =>
            {
                MotherbrainAudio.WizardBossLaugh(wizard.GameObject.transform, random.Next());
                NonVRCameraHighlight.RunCameraHighlight(wizard.GameObject.transform.position, wizardMovementSpeed, rotate: 180, distance: 6, animationDelay: 0f, leanTweenType: LeanTweenType.notUsed);
            }));

            // play disappearance
            seq.AddSequence(new LambdaSequenceNode(wizardFloatTime, () =>
            {
                MotherbrainAudio.WizardBossEnterOrExit(wizard.GameObject.transform, random.Next());
                SpawnVFX(DataKeys.VFXId.wizardSqueeze, wizardMid.position);
            }));

            // toggle model to hide, change model to original position
            seq.AddSequence(new LambdaSequenceNode(waitTimeWizardExit, () =>
            {
                // Hides the model and moves it back to where it stood before the sequence was
                // built.
                wizardWobbleHolder.SetActive(false);
                wizardT.position = originPosition;
            }));

            return seq;
        }

        /// <summary>
        /// The piece id and the grabbable component are checked when the node runs, so other
        /// pieces, or pieces without the component, are left unchanged.
        /// </summary>
        public static ISequenceNode SetGrabEnabled(Piece piece, bool isEnabled, GameContext gameContext)
        {
            var seq = new SequentialSequence();
            seq.AddSequence(new LambdaSequenceNode(() =>
            {
                if (piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss &&
                    piece.GameObject.TryGetComponent<BoardPiece.BaseGrabbableMiniature>(out BoardPiece.BaseGrabbableMiniature grabbable))
                {
                    if (isEnabled)
                    {
                        grabbable.EnableGrabbing();
                    }
                    else
                    {
                        grabbable.DisableGrabbing();
                    }
                }
            }));
            return seq;
        }

        /// <summary>
        /// The platform check happens at build time. On VR platforms the returned sequence is
        /// empty. Otherwise the panel is hidden only if it is showing a wizard when the node runs.
        /// </summary>
        public static ISequenceNode ForceUndockInfoPanel(Piece piece, GameContext gameContext)
        {
            var seq = new SequentialSequence();

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                seq.AddSequence(new LambdaSequenceNode(() =>
                {
                    if (piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
                    {
                        Piece current = gameContext.nonVr.nonVrGameHud.GetCurrentInfoPanelPiece();
                        if (current != null && current.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
                            gameContext.nonVr.nonVrGameHud.ForceHideInfoPanel();
                    }
                }));
            }

            return seq;
        }

        /// <summary>
        /// Takes an effect from the pool, places it, starts every child particle system and hands
        /// it back for release when it finishes.
        /// </summary>
        internal static void SpawnVFX(DataKeys.VFXId vfx, Vector3 pos)
        {
            PooledGameObject pooledVfx =
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(
                    VFXRegistry.Instance.GetVFX(vfx), null, "");
            pooledVfx.gameObject.transform.position = pos;
            foreach (var ps in pooledVfx.gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }

            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObjectWhenFinished(pooledVfx);
        }
    }
}
