/*
 * Deals the ability's damage, then spawns the ability's pieces one after another on tiles that are
 * still free. Optional waits can come before the damage and between spawns. When the ability has
 * no pieces to spawn, no sequence is built and no damage is dealt.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Prototyping;
using Utils;
using UnityEngine;
using UnityEngine.Assertions;
using Fidelity.UnityMisc;

public class RaiseRoots : GameplaySequence
{
    public float waitSeconds = 0f;

    internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
    {
        List<PieceSpawnSettings> allSpawnablePieces = GetAbilityPieceSpawnSettings(abilityContext, gameContext.pieceAndTurnController, gameContext.gameDataAPI);
        if (allSpawnablePieces.Count == 0)
        {
            return null;
        }

        var sequence = new SequentialSequence();

        if (waitSeconds > 0)
        {
            sequence.AddSequence(new WaitSequenceNode(waitSeconds));
        }

        sequence.AddSequence(new LambdaSequenceNode(() =>
               {
                   DealAndShowDamage(abilityContext);
               }));

        // Occupancy is taken when the sequence is built, before the damage node has run.
        var transientBoardState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel.tileSet, gameContext.pieceAndTurnController);
        for (int i = 0; i < allSpawnablePieces.Count; i++)
        {
            PieceSpawnSettings spawn = allSpawnablePieces[i];
            // Marking each accepted tile makes later settings for the same tile fail CanSpawn, so
            // a tile gets at most one piece.
            if (transientBoardState.CanSpawn(spawn.pos, TransientBoardState.Flag.LevelEntry))
            {
                transientBoardState.MarkTileAsOccupied(spawn.pos);
                // Ids are assigned at build time. The spawn itself happens when the lambda node
                // runs, and it uses the spawn variable declared fresh in each iteration.
                spawn.SetNetworkId(NetworkIDController.GenerateLocalNetworkID());
                sequence.AddSequence(new LambdaSequenceNode(()
                    => gameContext.pieceSpawner.SpawnNewPiece(spawn)));
                if (Ability.delayBetweenSpawns > 0f)
                {
                    sequence.AddSequence(new WaitSequenceNode(Ability.delayBetweenSpawns));
                }
            }
        }

        return sequence;
    }
}
