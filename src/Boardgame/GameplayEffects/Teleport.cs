/*
 * Teleports the caster to the target tile or, if that tile is taken, to a free tile nearby. The
 * free tile is searched on a transient copy of the board, within maxStepsToSolveWhenOccupied
 * steps. Movement and effects come from TeleportBase.BuildTeleportSequence.
 */
using Boardgame.Sequence;
using UnityEngine;
using Boardgame.Data;
using Boardgame.Board;
using System.Collections.Generic;
using Boardgame.PrefabRegistries;
using Boardgame.BoardPiece;

namespace Boardgame.GameplayEffects
{
    public class Teleport : TeleportBase
    {
        [Tooltip("If you try to teleport to an occupied tile, how many steps outward from that tile are we allowed to try and find before declaring invalid?")]
        [SerializeField] private int maxStepsToSolveWhenOccupied = 4;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            Target target = abilityContext.attacker;
            
            // Let's build a transient board so we can figure out where to teleport to
            TransientBoardState boardState = TransientBoardState.CreateTransientBoardState(
                boardModel: gameContext.boardModel,
                pieceAndTurnController: gameContext.pieceAndTurnController,
                currentPiece: -1
            );
            
            List<IntPoint2D> freeSpawnPoints = abilityContext.boardModel.FindAllFreeSpawnPointsInside(
                abilityContext.targetTile,
                maxStepsToSolveWhenOccupied,
                ref boardState
            );
            
            // The first free point returned by FindAllFreeSpawnPointsInside becomes the
            // destination.
            return BuildTeleportSequence(target, freeSpawnPoints[0], abilityContext, gameContext);
        }
    }
}
