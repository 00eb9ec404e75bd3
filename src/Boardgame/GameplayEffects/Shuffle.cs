/*
 * Swaps the positions of the attacker's opponents by teleport. A board query finds valid teleport
 * targets among the other team's Player and Creature pieces. With no target it logs an error and
 * returns null, and with one it hands off to a Banish that deals drop damage. With several targets
 * it rotates their tiles so each piece takes another's place. The attacker first turns toward the
 * first target, then all the teleports run in parallel, each offset so that their Teleport hit
 * moments line up.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Changes the positions of some targets on the board, essentially shuffling them.
    /// </summary>
    public class Shuffle : TeleportBase
    {
        internal override ISequenceNode BuildSequence(
            AbilityContext abilityContext,
            GameContext gameContext)
        {
            var randomNonReadOnly = abilityContext.Random;
            BoardQuery boardQuery =
                abilityContext.boardModel.CreateBoardQuery(abilityContext.attacker.piece.networkID, abilityContext.pieceAndTurnController, abilityContext.boardModel, randomNonReadOnly);


            var attackerPiece = abilityContext.attacker.piece;
            var searchTeams = new Team[] { TeamData.GetOtherTeam(attackerPiece.Team) };
            var searchPieceTypes = new List<DataKeys.PieceType>();
            searchPieceTypes.Add(DataKeys.PieceType.Player);
            searchPieceTypes.Add(DataKeys.PieceType.Creature);
            var foundPieces = boardQuery.GetValidTeleportationAdvanceTargets(searchTeams, searchPieceTypes);

            if (foundPieces.Count == 0)
            {
                Prototyping.RG.LogError("Shuffle.cs: Ability was used when there were no targets in LoS. This is a bug!");
                return null;
            }
            else if (foundPieces.Count == 1)
            {
                // The single target's tile is written into the shared context's targetTile before
                // the Banish sequence is built from that context.
                abilityContext.targetTile = foundPieces[0].gridPos.min;
                var singleTargetShuffle = new Banish();
                singleTargetShuffle.dealDropDamage = true;
                return new SequentialSequence()
                .AddSequence(new RotatePieceTowardsPointSequence(gameContext, abilityContext.attacker.piece, foundPieces[0], Mathf.PI))
                .AddSequence(singleTargetShuffle.BuildSequence(abilityContext, gameContext))
                ;
            }

            var originalPos = new List<Data.IntPoint2D>(4);
            foreach (var target in foundPieces)
            {
                originalPos.Add(target.gridPos.min);
            }

            var finalPos = new List<Data.IntPoint2D>(4);
            // Positions are rotated by rnd, so piece i goes to the original tile of piece (i +
            // rnd) % count. With 4 pieces and rnd = 1, piece 0 takes piece 1's tile and piece 3
            // takes piece 0's. No piece keeps its own tile unless rnd is a multiple of the count.
            int rnd = randomNonReadOnly.Range(1, originalPos.Count - 1);
            for (int i = 0; i < originalPos.Count; i++)
            {
                finalPos.Add(originalPos[(i + rnd) % originalPos.Count]);
            }

            SequenceContainer teleportationSequence = new SequentialSequence()
                .AddSequence(new RotatePieceTowardsPointSequence(gameContext, abilityContext.attacker.piece, foundPieces[0], Mathf.PI))
            ;
            var multipleTargetsShuffle = new ParallelSequence();

            // The longest Teleport hit time among the targets is the reference that all the other
            // pieces are synced to.
            float maxSyncWindup = 0;
            foreach (var target in foundPieces)
            {
                var targetConfig = target.GetPieceConfig();
                float singleTargetSyncWindup = targetConfig.GetAnimationHitTime("Teleport");
                if (singleTargetSyncWindup > maxSyncWindup)
                {
                    maxSyncWindup = singleTargetSyncWindup;
                }
            }

            for (int i = 0; i < foundPieces.Count; i++)
            {
                var target = new Target(foundPieces[i]);
                var destinationPos = finalPos[i];

                var targetConfig = foundPieces[i].GetPieceConfig();
                float singleTargetSyncWindup = targetConfig.GetAnimationHitTime("Teleport");

                multipleTargetsShuffle.AddSequence(
                    BuildTeleportSequence(target, destinationPos, abilityContext, gameContext, (maxSyncWindup - singleTargetSyncWindup))
                );
            }

            return teleportationSequence.AddSequence(multipleTargetsShuffle);
        }
    }
}
