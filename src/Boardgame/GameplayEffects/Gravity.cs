/*
 * Builds the pull of a gravity effect. Defenders are split into movable pieces, summoning rifts
 * and other immovable pieces. Movable ones are sorted by heat towards the target tile and pulled
 * step by step as far as the board allows. Rifts are killed outright, and other immovable pieces
 * only take damage. Final positions are written to the pieces' gridPos at build time, while
 * visuals, damage and position updates run later in the sequence. GravitySequence is public and
 * static, so it can run without this component's startup animation.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity;
using Fidelity.UnityMisc;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
    public class Gravity : GameplaySequence
    {
        [SerializeField] private DataKeys.VFXId vfxId;
        [SerializeField] private DataKeys.VFXId vfxIdCrit;
        public bool hasStartupAnimation;

        /*
         * The gravity ability will cause all pieces in its radius to be attracted to the spawning Totem,
         * in the order such that those closest to the totem will be handled first.
         *
         * For example, if A is directly west of B is directly west of the totem, the gravity effect
         * will process B first (attract B to the totem), then A (if B vacates the spot, A will
         * get attracted to the Totem -- if B is still there, A can only go as far west as B's old tile).
         */
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var vfx = abilityContext.damage.IsCritical ? vfxIdCrit : vfxId;
            // With the startup animation, the SpellSequence on the same game object plays its
            // init, buildup and projectile before the pull.
            if (hasStartupAnimation)
            {
                var sequence = new SequentialSequence();
                var spell = GetComponent<SpellSequence>();
                sequence.AddSequence(spell.GetInitSequence(abilityContext));
                sequence.AddSequence(spell.GetBuildupSequence(abilityContext));
                sequence.AddSequence(spell.GetProjectileSequence(abilityContext));
                sequence.AddSequence(GravitySequence(abilityContext, gameContext, Ability, vfx));
                return sequence;
            }
            return GravitySequence(abilityContext, gameContext, Ability, vfx);
        }

        public static ISequenceNode GravitySequence(AbilityContext abilityContext, GameContext gameContext, Ability ability, DataKeys.VFXId vfx)
        {
            var sequence = new SequentialSequence();
            IntPoint2D targetTile = abilityContext.targetTile;

            var riftList = new List<Target>();
            var movableTargets = new List<Target>();
            var immovableTargets = new List<Target>();

            foreach (Target defender in abilityContext.defenders)
            {
                // Immovable pieces (such as distraction) are NOT pulled, whereas Bosses and
                // boss minons etc aren't.
                if (!defender.HasPieceType(DataKeys.PieceType.Immovable))
                    movableTargets.Add(defender);
                else if (defender.HasPieceType(DataKeys.PieceType.SummoningRift))
                    riftList.Add(defender);
                else
                    immovableTargets.Add(defender);
            }

            // abilityContext.defenders is overwritten with only the movable targets, and the pull
            // code below works on that array.
            abilityContext.defenders = movableTargets.ToArray();
            HeatMap gravityHeatMap = CreateGravityHeatMap(abilityContext, ability, targetTile);

            // Lowest heat comes first, and ties go to the lower networkID; e.g. heat 1 comes
            // before heat 3, and two pieces at heat 2 with IDs 5 and 9 go 5 then 9.
            Array.Sort(abilityContext.defenders, (left, right) => {
                var diff = gravityHeatMap.GetMinHeatValue(left.piece.gridPos) - gravityHeatMap.GetMinHeatValue(right.piece.gridPos);
                if (diff != 0)
                    return diff;
                return left.piece.networkID - right.piece.networkID;
            });

            // The VFX plays at the target tile, and the pull starts after a fixed 1 s wait.
            sequence.AddSequence( new LambdaSequenceNode(()
                => { VFXExtensions.Play(vfx, abilityContext.boardModel.GetLocalPosForTile(targetTile), null); }
            ));
            sequence.AddSequence(new WaitSequenceNode(1f));
            if (abilityContext.defenders.Length > 0 || immovableTargets.Count > 0 || riftList.Count > 0)
            {
                ParallelSequence pullPieces = new ParallelSequence();
                if (abilityContext.defenders.Length > 0)
                {
                    ParallelSequence snappedPieces = SnapPiecesTowardsCentre(abilityContext, gameContext, gravityHeatMap);
                    // When there are movable pieces, the snapped sequence becomes the container,
                    // so the rift and immovable nodes below run alongside the pulls.
                    pullPieces = snappedPieces;
                }
                if (riftList.Count > 0)
                {
                    foreach (Target rift in riftList)
                    {
                        pullPieces.AddSequence(new LambdaSequenceNode(() =>
                        {
                            // A rift takes damage equal to its health, read when the node runs.
                            Damage.DealDamage(rift, new Damage(rift.piece.GetHealth()), abilityContext.targetTile, abilityContext.attacker, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController);
                        }));
                    }
                }
                if (immovableTargets.Count > 0)
                {
                    foreach (Target target in immovableTargets)
                    {
                        pullPieces.AddSequence(new LambdaSequenceNode(() =>
                        {
                            DealAttackDamage(target, abilityContext);
                        }));
                    }
                }
                sequence.AddSequence(pullPieces);
            }
            return sequence;

        }

        /// <summary>
        /// Creates a fresh heat map with a single hot spot on the centre. The factory is attached
        /// with no piece lookup and fills the move map over the ability's area range for the
        /// attacker's team.
        /// </summary>
        private static HeatMap CreateGravityHeatMap(AbilityContext abilityContext, Ability ability, IntPoint2D centre)
        {
            BoardModel board = abilityContext.boardModel;
            HeatMap gravityHeatMap = board.CreateHeatMap();

            var heatMapFactory = board.levelHeatMaps.HeatMapFactory;
            heatMapFactory.AttachTo(gravityHeatMap, HeatMapFactory.PieceLookupType.None);
            heatMapFactory.AddHotSpot(centre.x, centre.y);
            heatMapFactory.UpdateMoveMap(board.tileSet, ability.GetAreaOfEffectRange(), abilityContext.attacker.piece.Team);

            return gravityHeatMap;
        }

        /// <summary>
        /// Works in two phases: the logical positions are settled first, then one sequential branch
        /// per piece deals damage, snaps the miniature and sends the position update.
        /// </summary>
        private static ParallelSequence SnapPiecesTowardsCentre(AbilityContext abilityContext, GameContext gameContext, HeatMap gravityHeatMap)
        {
            ParallelSequence sequence = new ParallelSequence();
            // Contract heat maps repeatedly until no more piece can contract. This allows us to
            // visit the pieces in the correct order (pieces with lower heat values contract onto
            // the closest tile possibles).
            int noPiecesMoved;
            // Each pass asks every piece, in sorted order, for a step towards lower heat that the
            // board allows, and applies it to gridPos at once; passes repeat until one moves
            // nobody. In the A, B, totem case, B steps first, so A can later step into the tile B
            // left.
            do
            {
                noPiecesMoved = 0;
                int lenght = abilityContext.defenders.Length;
                for (int i = 0; i < lenght; i++)
                {
                    TileRect tile = abilityContext.defenders[i].piece.gridPos;
                    // Copied so the predicate closure has its own index variable.
                    int localIndex = i;
                    TileRect nextPiecePosition = gravityHeatMap.MoveTowardsMin(tile, pieceRect => abilityContext.boardModel.CanPieceMoveToPosition(pieceRect, abilityContext.defenders[localIndex].piece));
                    if (nextPiecePosition == tile)
                        continue;

                    abilityContext.defenders[i].piece.gridPos = abilityContext.defenders[i].piece.gridPos.GetMoveTo(nextPiecePosition.min);
                    noPiecesMoved++;
                }
            } while (noPiecesMoved > 0);

            foreach (Target defender in abilityContext.defenders)
            {
                // Pieces with no game object get no damage, snap or position update.
                if (defender.piece.GameObject == null)
                    continue;


                BaseGrabbableMiniature miniature = Find.ComponentOnGameObject<BaseGrabbableMiniature>(defender.piece.GameObject.transform);

                var onePieceSequence = new SequentialSequence();
                onePieceSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    DealAttackDamage(defender, abilityContext);
                }));
                onePieceSequence.AddSequence(new TweenSequenceNode(miniature.SnapToTileTween()));
                onePieceSequence.AddSequence(new UpdatePiecePositionSequence(defender.piece.networkID, defender.piece.gridPos.min, abilityContext.Random.Next(), gameContext));

                sequence.AddSequence(onePieceSequence);
            }

            return sequence;
        }
    }
}
