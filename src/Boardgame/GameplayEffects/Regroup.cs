using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Boardgame.Board;
using UnityEngine;
using Math = System.Math;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// All other peices move in a collision free manner to tiles near the target tile (in LoS of target tile).
    /// </summary>
    public class Regroup : TeleportBase
    {
        [Tooltip("If you try to teleport to an occupied tile, how many steps outward from that tile are we allowed to try and find before declaring invalid?")]
        [SerializeField] private int maxStepsToSolveWhenOccupied = 4;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var sourcePiece = abilityContext.attacker.piece;
            var targetAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.Regroup);

            // Pieces are collected in controller order, which also decides which of them miss out
            // when tiles run short.
            var finalTargets = new List<Target>();
            foreach (var piece in abilityContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {                                                                               // The currently unaddressed case is when the sourcePiece
                if (piece == sourcePiece)                                                   // is Friendly, but so is the current piece, and the current
                    continue;                                                               // piece exists in a different player team.

                if (!targetAbility.IsValidEffect(piece, sourcePiece.Team))
                    continue;

                // Pieces typed NonTeleportable are skipped even when the ability would otherwise
                // accept them.
                if (piece.HasPieceType(DataKeys.PieceType.NonTeleportable))
                    continue;

                finalTargets.Add(new Target(piece));
            }

            // The transient state is passed by ref so the spawn-point search can record tiles it
            // has already handed out, giving each piece its own tile.
            var startingState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
            var teleportTargets = gameContext.boardModel.FindAllFreeSpawnPointsInside(
                abilityContext.targetTile,
                maxStepsToSolveWhenOccupied,
                ref startingState
            );

            // Only as many pieces move as there are free tiles found; with 5 eligible pieces and 3
            // free tiles, the last 2 pieces in iteration order stay where they are.
            int howManyTeleports = Math.Min(finalTargets.Count, teleportTargets.Count);

            var multipleSequence = new ParallelSequence();
            multipleSequence.SetDebugLabel("RegroupMultiple");

            var delayBetweenArrivals = 0.3f; // A smaller number looks nicer and more organized, but then you're shortchanging
                                             // the final animation

            for (int i = 0; i < howManyTeleports; i++)
            {
                var finalSequence = new SequentialSequence();
                finalSequence.SetDebugLabel($"RegroupSingle{i}");

                // Each arrival is staggered by its index, so piece 3 starts 0.9s after piece 0
                // while all branches run in parallel.
                finalSequence
                    .AddSequence(new WaitSequenceNode(i * delayBetweenArrivals))
                    .AddSequence(BuildTeleportSequence(finalTargets[i], teleportTargets[i], abilityContext, gameContext, 0));

                multipleSequence.AddSequence(finalSequence);
            }

            return multipleSequence;
        }
    }
}
