/*
 * Teleports other pieces to the area around the target tile. It lists free tiles near the target
 * and gathers the pieces the ability may affect that stand at least minDistanceToTargetTile away.
 * These are ordered by descending PowerIndex, and the i-th piece goes to the i-th free tile. All
 * teleports run in parallel through TeleportBase.BuildTeleportSequence.
 */
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class TeleportOther : TeleportBase
    {
        [Tooltip("If you try to teleport to an occupied tile, how many steps outward from that tile are we allowed to try and find before declaring invalid?")]
        [SerializeField] private int maxStepsToSolveWhenOccupied = 4;
        
        [Tooltip("The minimum distance the teleported piece must be from the target location to be eligible for teleportation")]
        [SerializeField] private int minDistanceToTargetTile = 5;

        /// <summary>
        /// Caps how many pieces one cast moves.
        /// </summary>
        [SerializeField] private int maxNumOfPiecesToTeleport = 1;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            IntPoint2D targetTile = abilityContext.targetTile;
            
            // Let's build a transient board so we can figure out where to teleport to (each of these will be called)
            TransientBoardState boardState = TransientBoardState.CreateTransientBoardState(
                boardModel: gameContext.boardModel,
                pieceAndTurnController: gameContext.pieceAndTurnController,
                currentPiece: -1
            );
            
            List<IntPoint2D> freeSpawnPoints = abilityContext.boardModel.FindAllFreeSpawnPointsInside(
                targetTile,
                maxStepsToSolveWhenOccupied,
                ref boardState
            );
            
            BoardQuery boardQuery = abilityContext.boardModel.CreateBoardQuery(
                    abilityContext.attacker.piece.networkID,
                    abilityContext.pieceAndTurnController,
                    abilityContext.boardModel,
                    abilityContext.Random
            );

            Ability ability = AbilityFactory.GetAbility(abilityContext.damage.AbilityKey);

            // Each team mode of the ability is turned into a concrete team relative to the
            // caster's team.
            var validTeams = new List<Team>(3);
            foreach (Ability.TeamMode teamMode in ability.validEffectTeams)
            {
                validTeams.Add(TeamData.GetAbilityTeamFromTeamMode(abilityContext.attacker.piece.Team, teamMode));
            }
            
            List<Piece> validTargets = boardQuery.GetValidTeleportationAdvanceTargets(validTeams.ToArray(), ability.validEffectTargets);

            List<Piece> validPiecesToTeleport = new List<Piece>();
            foreach (var target in validTargets)
            {
                // Pieces closer than minDistanceToTargetTile are skipped; with the default 5, a
                // piece at distance 4 stays.
                if (IntPoint2D.Distance(target.gridPos.min, targetTile) >= minDistanceToTargetTile)
                {
                    validPiecesToTeleport.Add(target);
                }
            }

            // Sort by power index, so high power pieces are teleported first
            validPiecesToTeleport.Sort((a, b) => b.GetPieceConfig().PowerIndex - a.GetPieceConfig().PowerIndex);
            
            // This limit counts both eligible pieces and free spots, so every piece teleported
            // below has its own free point.
            int pieceNum = System.Math.Min(System.Math.Min(maxNumOfPiecesToTeleport, validPiecesToTeleport.Count), freeSpawnPoints.Count);

            var container = new ParallelSequence();
            
            // Only teleport the top most ones
            for (int i = 0; i < pieceNum; i++)
            {
                // Example: with a limit of 2, three eligible pieces and one free tile, only the
                // highest-power piece moves, to the first free tile.
                container.AddSequence(BuildTeleportSequence(new Target(validPiecesToTeleport[i]), freeSpawnPoints[i], abilityContext, gameContext));
            }
            
            return container;
        }
    }
}
