/*
 * Builds a ranged attack that hits one defender and then splits sideways to strike up to one more
 * piece on each flank. BuildSequence deals primaryDamage to the first defender and waits. It then
 * works out which of eight directions the shot travelled from the attacker-to-defender offset, and
 * lists tiles perpendicular to that line out to splitRange on both sides. The nearest occupied
 * tile on each side gets a SplitDamageSequence, which pushes that piece away from the defender and
 * deals splitDamage. Both split hits sit in one parallel sequence that follows the primary hit,
 * and every nested node finishes on its first Tick.
 */
using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using UnityEngine.Events;
using Utils;
using System.Linq;
using System.Runtime.CompilerServices;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity;
using Fidelity.UnityMisc;
using static Boardgame.BoardEntities.Inventory;
using DataKeys;
using static EffectConfig;
using Prototyping;

namespace Boardgame.GameplayEffects {
    public class SplittingArrow : GameplaySequence
    {
        /// <summary>
        /// Damage dealt by MaintDamageSequence to the defender the arrow lands on.
        /// </summary>
        [SerializeField] private int primaryDamage = 2;
        /// <summary>
        /// How many tiles out on each side of the defender are searched for a split target; with 2,
        /// four tiles are searched in total.
        /// </summary>
        [SerializeField] private int splitRange = 2;
        /// <summary>
        /// Damage each split target takes.
        /// </summary>
        [SerializeField] private int splitDamage = 1;
        /// <summary>
        /// Range handed to TriggerPushback for each split target.
        /// </summary>
        [SerializeField] private int pushbackRange = 1;
        /// <summary>
        /// Direction of the shot; Invalid is the value before a direction is chosen and makes the
        /// tile switch add nothing.
        /// </summary>
        private enum Directions { N, S, E, W, NW, NE, SE, SW, Invalid };
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
            Target[] defenders = abilityContext.defenders;
            Target attacker = abilityContext.attacker;

            // seq runs the primary hit, a wait and then parSeq, while parSeq holds the split hits
            // so they play together.
            var seq = new SequentialSequence();
            ParallelSequence parSeq = new ParallelSequence();
            /// temp vars
            Directions dir = Directions.Invalid; //default invalid
            List<IntPoint2D> tilesToHit;
            bool hitLeft, hitRight;

            //primary hit
            if (defenders.Length > 0) {
                // Only defenders[0] is used, both for the primary hit and as the centre of the
                // split; further entries are ignored.
                var defender = defenders[0]; //is only ever one enemy
                seq.AddSequence(new MaintDamageSequence(defender, attacker, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, primaryDamage));
                // Wait of 0.3 seconds between the primary hit and the split hits.
                seq.AddSequence(new WaitSequenceNode(0.3f));

                //determine direction
                IntPoint2D pDiff = attacker.piece.gridPos.min - defender.piece.gridPos.min;
                // pDiff is attacker minus defender, and change holds its absolute parts so the
                // dominant axis can be compared. Example: attacker (7,5), defender (4,4) gives
                // pDiff (3,1); x dominates and pDiff.x > 0 gives W.
                IntPoint2D change = new IntPoint2D(Mathf.Abs(pDiff.x), Mathf.Abs(pDiff.y));
                if (change.x > change.y) { //hit W or E
                    dir = (pDiff.x > 0) ? Directions.W : Directions.E;
                }
                else if (change.x < change.y) { //hit S or N
                    dir = (pDiff.y > 0) ? Directions.S : Directions.N;
                }
                else { //diagonal hit -check which direction enemy is from
                    // Equal absolute offsets mean a diagonal shot, and the signs of pDiff pick the
                    // quadrant: (2,2) gives SW and (-2,-2) gives NE. Any case not matched by the
                    // first three tests, such as (-2,2), falls to SE.
                    if (pDiff.x > 0 && pDiff.y > 0) {
                        dir = Directions.SW;
                    }
                    else if (pDiff.x < 0 && pDiff.y < 0) {
                        dir = Directions.NE;
                    }
                    else if (pDiff.x > 0 && pDiff.y < 0) {
                        dir = Directions.NW;
                    } else {
                        dir = Directions.SE;
                    }
                }
            }
            else { //No defender... not needed
                // Without a defender the empty sequence is returned, so neither the primary nor
                // the split damage happens.
                return seq;
            }
            tilesToHit = new List<IntPoint2D> { };

            // Each pass adds a pair of tiles at distance i from the defender's min corner, across
            // the line of the shot. The first tile of the pair lands on an even index and the
            // second on an odd one. Example: dir N, defender at (5,5), splitRange 2 gives (6,5),
            // (4,5), (7,5), (3,5).
            for (var i = 1; i <= splitRange; i++) {
                switch (dir) {
                    case Directions.N:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x + i, defenders[0].piece.gridPos.min.y));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x - i, defenders[0].piece.gridPos.min.y));
                        break;
                    case Directions.S:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x + i, defenders[0].piece.gridPos.min.y));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x - i, defenders[0].piece.gridPos.min.y));
                        break;
                    case Directions.E:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x, defenders[0].piece.gridPos.min.y + i));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x, defenders[0].piece.gridPos.min.y - i));
                        break;
                    case Directions.W:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x, defenders[0].piece.gridPos.min.y + i));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x, defenders[0].piece.gridPos.min.y - i));
                        break;
                    // Diagonal shots split along the other diagonal: NW and SE use (+i,+i) and
                    // (-i,-i), while NE and SW use (-i,+i) and (+i,-i).
                    case Directions.NW:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x + i, defenders[0].piece.gridPos.min.y + i));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x - i, defenders[0].piece.gridPos.min.y - i));
                        break;
                    case Directions.NE:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x - i, defenders[0].piece.gridPos.min.y + i));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x + i, defenders[0].piece.gridPos.min.y - i));
                        break;
                    case Directions.SE:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x + i, defenders[0].piece.gridPos.min.y + i));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x - i, defenders[0].piece.gridPos.min.y - i));
                        break;
                    case Directions.SW:
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x - i, defenders[0].piece.gridPos.min.y + i));
                        tilesToHit.Add(new IntPoint2D(defenders[0].piece.gridPos.min.x + i, defenders[0].piece.gridPos.min.y - i));
                        break;
                    default:
                        break;
                }
            }

            // These flags limit the split to one hit per side.
            hitLeft = hitRight = false;
            // Tiles are walked nearest first, so each side hits its closest piece and skips
            // farther ones. In the N example, a piece at (7,5) is passed over when (6,5) is
            // occupied.
            for (var i = 0; i < tilesToHit.Count; i++) {
                var defender = gameContext.pieceAndTurnController.FindPieceWithPosition(tilesToHit[i], PieceAndTurnController.SearchPiece.All);
                if (defender != null) {
                    // Even indices are the first tile of each pair and count as the left side; odd
                    // indices count as the right side.
                    if (i % 2 == 0 && !hitLeft) { //left side
                        hitLeft = true;
                        // defenders[0].piece is passed as the centre that the split target is
                        // pushed away from.
                        parSeq.AddSequence(new SplitDamageSequence(new Target(defender), attacker, defenders[0].piece, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, pushbackRange, splitDamage));
                    }
                    else if (i % 2 == 1 && !hitRight) { //right side
                        hitRight = true;
                        parSeq.AddSequence(new SplitDamageSequence(new Target(defender), attacker, defenders[0].piece, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, pushbackRange, splitDamage));
                    }
                }
            }

            // parSeq is appended even when it holds no split hits.
            seq.AddSequence(parSeq);
            return seq;
        }

        /// <summary>
        /// Sequence node for one split hit: it pushes the target away from the primary defender,
        /// then deals damage.
        /// </summary>
        public class SplitDamageSequence : SequenceNode
        {
            private bool isDone = false;
            private readonly Target target;
            private readonly Target attacker;
            private readonly Piece centerPiece;
            private PieceAndTurnController pieceAndTurnController;
            private readonly BoardModel boardModel;
            private readonly OverkillController overkillController;
            private int pbRange;
            private int damage;
            public SplitDamageSequence(Target target, Target attacker, Piece centerPiece, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, OverkillController overkillController, int pbRange, int damage) {
                this.target = target;
                this.attacker = attacker;
                this.centerPiece = centerPiece;
                this.pieceAndTurnController = pieceAndTurnController;
                this.boardModel = boardModel;
                this.overkillController = overkillController;
                this.pbRange = pbRange;
                this.damage = damage;
            }

            public override void Tick() {
                // tPos is the offset from the primary defender to this target, e.g. (2,0) for a
                // piece two tiles along x. It is handed to TriggerPushback with pbRange, and a
                // zero offset skips the pushback.
                IntPoint2D tPos = target.piece.gridPos.min - centerPiece.gridPos.min;
                if (tPos != new IntPoint2D(0, 0)) {
                    TriggerPushback(tPos, target.piece, pbRange, boardModel);
                }
                // Damage comes after the pushback call, and the tile passed to DealDamage is read
                // from the piece after that call.
                var splitDamage = new Damage(damage, DataKeys.DamageTag.PhysicalRanged);
                Damage.DealDamage(target, splitDamage, target.piece.gridPos.min, attacker, pieceAndTurnController, boardModel, overkillController);
                // The node finishes after a single Tick.
                isDone = true;
            }
            public override bool IsDone() { return isDone; }
        }

        /// <summary>
        /// Deals a fixed amount of PhysicalRanged damage to one target at its min tile and finishes
        /// on its first Tick; here it carries the primary hit.
        /// </summary>
        public class MaintDamageSequence : SequenceNode
        {
            private bool isDone = false;
            private readonly Target target;
            private readonly Target attacker;
            private PieceAndTurnController pieceAndTurnController;
            private readonly BoardModel boardModel;
            private readonly OverkillController overkillController;
            private int damage;
            public MaintDamageSequence(Target target, Target attacker, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, OverkillController overkillController, int damage) {
                this.target = target;
                this.attacker = attacker;
                this.pieceAndTurnController = pieceAndTurnController;
                this.boardModel = boardModel;
                this.overkillController = overkillController;
                this.damage = damage;
            }

            public override void Tick() {
                var damage = new Damage(this.damage, DataKeys.DamageTag.PhysicalRanged);
                Damage.DealDamage(target, damage, target.piece.gridPos.min, attacker, pieceAndTurnController, boardModel, overkillController);
                isDone = true;
            }
            public override bool IsDone() { return isDone; }
        }
    }
}
