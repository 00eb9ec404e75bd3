/*
 * Turns a grapple ability into a timed sequence. BuildSequenceImpl chooses a branch. With no
 * target, or only gold when that is configured, the attacker is pulled to a free tile or the hook
 * just whiffs. A whip flings the targets away. A target listed in boardPieceToCard is removed and
 * becomes a card for the attacker. A too-heavy or immovable target pulls the attacker to it, and
 * any other targets are dragged to free tiles near the attacker. Each branch plays the hook
 * animation from TriggerHookAnimation, and the pull, drag and whip branches apply DealDamage after
 * positions update. GetPieceMovement runs similar checks for one tile to report a move without
 * playing it.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using DataKeys;
using Fidelity.Singleton;
using Fidelity.Localization;
using Prefabs.ParticleEffects;
using System;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
    public class Grapple : GameplaySequence
    {
        /// <summary>
        /// Pairs a board piece id with the card the attacker receives when the grapple picks that
        /// piece up; matched against a target's boardPieceId.
        /// </summary>
        [Serializable]
        public class PieceToCard
        {
            public BoardPieceId piece;
            public AbilityKey card;
        }

        public GameObject grappleHookPrefab;
        public GrappleHook.Config config;
        /// <summary>
        /// On a critical hit the attacker gets this ability's replenishable use back, on every
        /// branch including misses; a failed restore is only logged.
        /// </summary>
        public bool restoreReplenishableOnCrit = true;
        /// <summary>
        /// When nothing is hit, true pulls the attacker to a free tile near the aimed tile; false
        /// only throws and retracts the hook.
        /// </summary>
        public bool missGrapplesToTile = false;
        /// <summary>
        /// Makes a single gold pile target count as no target, so the miss handling applies to it.
        /// </summary>
        public bool treatGoldAsEmptyTile = false;
        public bool whipTarget = false;
        public VFXId impactVfx;
        /// <summary>
        /// The on-hit heal applies only to hits that are neither critical nor crit fail, and the
        /// on-crit heal only to criticals, so a crit fail heals neither.
        /// </summary>
        public int healAmountOnHit = 0;
        public int healAmountOnCrit = 0;
        /// <summary>
        /// If the attacker has any of these states, a pick-up target is dragged like an ordinary
        /// piece and the lamp-slot-full text replaces the grabbed text.
        /// </summary>
        public EffectStateType[] effectsDisablingPickup;
        /// <summary>
        /// Switched on for the attacker after the picked-up piece has been pulled in.
        /// </summary>
        public EffectStateType[] effectsToEnableOnPickup;
        /// <summary>
        /// Defenders with any of these piece types are neither damaged nor trigger a heal in
        /// DealDamage.
        /// </summary>
        public PieceType[] dontDamagePieces;
        public PieceToCard[] boardPieceToCard;
        //Loc string keys
        public string grappleLocalizationKey = "Ui/pieceUi/notification/grabbed";
        public string tooHeavyToGrappleLocalizationKey = "Ui/pieceUi/notification/reverseGrab";
        public string lampSlotFullLocalizationKey = "Ui/pieceUi/notification/lampSlotFull";

        /// <summary>
        /// BuildSequence plays this collection only when a miss pulls the attacker to a tile, and
        /// the other one in every other case.
        /// </summary>
        [DrawIf(nameof(missGrapplesToTile), true, DrawIfAttribute.DisablingType.DontDraw)]
        public SoundTriggerCollection soundOnGrappleToTile;

        [DrawIf(nameof(missGrapplesToTile), true, DrawIfAttribute.DisablingType.DontDraw)]
        public SoundTriggerCollection soundOnNotGrappleToTile;

        /// <summary>
        /// BuildSequenceImpl runs now, while the sequence is being built, so the crit restore and
        /// the chosen tiles are settled up front. The sound lambda runs first at play time and
        /// reads the toTile value captured from that call.
        /// </summary>
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var seq = new SequentialSequence();
            var grappleSeq = BuildSequenceImpl(abilityContext, gameContext, out bool toTile);

            seq.AddSequence(new LambdaSequenceNode(() =>
            {
                var soundCollection = toTile ? soundOnGrappleToTile : soundOnNotGrappleToTile;
                soundCollection.InjectHapticModule(gameContext.hapticModule);
                soundCollection.Play(abilityContext.attacker.gameObject.transform, abilityContext.Random.Next());
            }));
            seq.AddSequence(grappleSeq);
            return seq;
        }

        private ISequenceNode BuildSequenceImpl(AbilityContext abilityContext, GameContext gameContext, out bool toTile)
        {
            Target attacker = abilityContext.attacker;
            if (restoreReplenishableOnCrit && abilityContext.damage.IsCritical)
            {
                if (!attacker.piece.RestoreReplenishableAbility(this.Ability.abilityKey))
                {
                    Debug.LogWarning($"Couldn't restore {this.Ability.abilityKey} replenishable after crit");
                }
            }

            // No defenders, or exactly one defender that is a gold pile while treatGoldAsEmptyTile
            // is set, counts as a miss.
            if (abilityContext.defenders.Length == 0 ||
                (treatGoldAsEmptyTile &&
                 abilityContext.defenders.Length == 1 &&
                 abilityContext.defenders[0].piece.boardPieceId == BoardPieceId.GoldPile))
            {
                if (missGrapplesToTile)
                {
                    toTile = true;
                    // The search is centred on the aimed tile and uses the attacker's footprint,
                    // because the attacker is the piece that moves.
                    IntPoint2D freeTile = FindFreeTile(gameContext.boardModel, attacker.piece, abilityContext.targetTile);
                    return GrappleToTile(abilityContext, gameContext, freeTile);
                }
                else
                {
                    toTile = false;
                    return WhiffGrapple(abilityContext, gameContext);
                }
            }

            // Every branch below leaves the attacker's tile unchanged or moves it toward a piece,
            // so the not-to-tile sound plays.
            toTile = false;

            if (whipTarget)
            {
                return Whip(abilityContext, gameContext);
            }

            bool lampSlotFull = false;
            Target[] defenders = abilityContext.defenders;
            // Defenders are checked in order, and the first pick-up match or too-heavy defender
            // decides the branch alone. A pick-up match blocked by effectsDisablingPickup only
            // sets lampSlotFull. That defender then falls through to the later checks and, if
            // nothing else returns, is dragged with the rest under the lamp-slot-full text.
            foreach (Target defender in defenders)
            {
                foreach (PieceToCard pieceToCard in boardPieceToCard)
                {
                    if (pieceToCard.piece != defender.piece.boardPieceId)
                        continue;

                    if (attacker.piece.HasAnyEffectState(effectsDisablingPickup))
                    {
                        lampSlotFull = true;
                        continue;
                    }

                    return GrapplePickUpPiece(abilityContext, gameContext, defender.piece, pieceToCard.card);
                }

                if (defender.HasPieceType(PieceType.TooHeavyToGrapple) || defender.HasPieceType(PieceType.Immovable))
                {
                    // The attacker is pulled toward the heavy defender's min corner; the text is
                    // shown before the hook flies.
                    IntPoint2D tile = FindFreeTile(gameContext.boardModel, attacker.piece, defender.piece.gridPos.min);
                    
                    SequentialSequence seq = new SequentialSequence();
                    seq.AddSequence(new LambdaSequenceNode(() =>
                    {
                        Locale loc = Locale.Instance;
                        Notification.ShowGoldenText(defender.piece, defender.gameObject,
                            loc.GetString(tooHeavyToGrappleLocalizationKey));
                    }));
                    seq.AddSequence(GrappleToTile(abilityContext, gameContext, tile));
                    return seq;
                }
            }

            // Reached only when no defender was picked up or was too heavy.
            IntPoint2D[] targetTiles = FindGrappleDestinationTiles(gameContext, attacker.piece.gridPos, abilityContext.defenders);
            return GrapplePiecesToTiles(abilityContext, gameContext, targetTiles, lampSlotFull);
        }

        /// <summary>
        /// Returns the source tile, destination tile and a flag that is false only for a pick-up,
        /// where the target is removed rather than placed. Null means no movement: a miss without
        /// missGrapplesToTile, an invalid target, a whip, or a heavy target with no attacker piece
        /// found. The miss case reports the aimed tile itself, without searching for a free one.
        /// </summary>
        public (IntPoint2D, IntPoint2D, bool) ? GetPieceMovement(BoardModel boardModel,
            PieceAndTurnController pieceAndTurnController,
            Team attackerTeam,
            IntPoint2D attacker, IntPoint2D targetTile)
        {
            Piece attackerPiece = pieceAndTurnController.FindPieceWithPosition(attacker, PieceAndTurnController.SearchPiece.All);
            Piece piece = pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.All);
            if (piece == null || (treatGoldAsEmptyTile && piece.boardPieceId == BoardPieceId.GoldPile))
            {
                if (missGrapplesToTile)
                    return new(attacker, targetTile, true);
                return null;
            }

            // Target validity is checked here against the sibling Ability component.
            if (!GetComponent<Ability>().IsValidTarget(piece, attackerTeam))
                return null;

            if (whipTarget)
                return null;

            // A pick-up reports the target moving onto the attacker's tile.
            if (attackerPiece != null &&
                !attackerPiece.HasAnyEffectState(effectsDisablingPickup))
            {
                foreach (PieceToCard pieceToCard in boardPieceToCard)
                {
                    if (pieceToCard.piece != piece.boardPieceId)
                        continue;
                    return new(piece.gridPos.min, attacker, false);
                }
            }

            if (piece.HasPieceType(PieceType.TooHeavyToGrapple) || piece.HasPieceType(PieceType.Immovable))
            {
                if (attackerPiece == null)
                    return null;
                IntPoint2D meTile = FindFreeTile(boardModel, attackerPiece, targetTile);
                return new(attacker, meTile, true);
            }

            {
                // Mirrors the single-defender drag: a free tile near the attacker, searched using
                // the target's footprint.
                IntPoint2D grappleTile = FindFreeTile(boardModel, piece, attacker);
                return new(targetTile, grappleTile, true);
            }
        }

        /// <summary>
        /// Damage needs a positive rolled amount and a defender on another team. The heal is
        /// appended to lazySeq, so it plays after the damage is dealt.
        /// </summary>
        void DealDamage(SequentialSequence lazySeq, AbilityContext abilityContext, GameContext gameContext, Target defender)
        {
            if (defender.piece.HasAnyOf(dontDamagePieces))
                return;

            if (abilityContext.damage.Amount > 0 && abilityContext.attacker.piece.Team != defender.piece.Team)
            {
                DealAttackDamage(defender, abilityContext, false);
                if (healAmountOnHit > 0 && !abilityContext.damage.IsCritical && !abilityContext.damage.IsCritFail)
                {
                    lazySeq.AddSequence(
                        new Heal.HealSequence(abilityContext.attacker.piece, healAmountOnHit,
                            gameContext.pieceAndTurnController, -1));
                }
                else if (healAmountOnCrit > 0 && abilityContext.damage.IsCritical)
                {
                    lazySeq.AddSequence(
                        new Heal.HealSequence(abilityContext.attacker.piece, healAmountOnCrit,
                            gameContext.pieceAndTurnController, -1));
                }
            }
        }
        
        /// <summary>
        /// Waits twice for attacker animations, spawns the hook when play reaches it, then waits so
        /// that the steps that follow start after the throw and hold, plus the retract when
        /// waitForRetract is set. targetTile defaults to the ability's aimed tile.
        /// </summary>
        ISequenceNode TriggerHookAnimation(AbilityContext abilityContext, GameContext gameContext,
            string displayLocString, bool retractHook, bool waitForRetract, IntPoint2D? targetTile = null)
        {
            SequentialSequence seq = new SequentialSequence();
            seq.AddSequence(abilityContext.attacker.pieceAssets.CreateWaitForAnimationSequence());
            seq.AddSequence(abilityContext.attacker.pieceAssets.CreateWaitForAnimationSequence());
            seq.AddSequence(new LambdaSequenceNode(() =>
            {
                // Acquired inside the lambda, so the hook only appears when the sequence reaches
                // this step, not at build time.
                PooledGameObject poolGo = GameObjectPool.Instance.AquireGameObject(grappleHookPrefab, null);
                GrappleHook hook = poolGo.gameObject.GetComponent<GrappleHook>();

                hook.Init(poolGo,
                    gameContext.boardModel,
                    gameContext.pieceAndTurnController,
                    abilityContext.Random,
                    config,
                    abilityContext.attacker.piece,
                    targetTile ?? abilityContext.targetTile,
                    retractHook);
            }));
            
            // With VFX or text, the wait is split at throwDuration so they appear as the hook tip
            // lands.
            if (impactVfx != 0 || !string.IsNullOrEmpty(displayLocString))
            {
                float hookTipMoveTime = config.throwDuration;
                seq.AddSequence(new WaitSequenceNode(hookTipMoveTime));
                if (impactVfx != 0)
                {
                    seq.AddSequence(new LambdaSequenceNode(() => impactVfx.Play(gameContext.boardModel.GetLocalPosForTile(targetTile ?? abilityContext.targetTile))));
                }
                if (!string.IsNullOrEmpty(displayLocString))
                {
                    // The piece is looked up now, at build time; if its GameObject is null, the
                    // text is shown over the attacker instead.
                    Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile ?? abilityContext.targetTile, PieceAndTurnController.SearchPiece.All);
                    GameObject go = piece.GameObject;
                    if (go == null)
                    {
                        go = abilityContext.attacker.gameObject;
                        piece = abilityContext.attacker.piece;
                    }
                    seq.AddSequence(new LambdaSequenceNode(() =>
                    {
                        Locale loc = Locale.Instance;
                        Notification.ShowGoldenText(piece, go, loc.GetString(displayLocString));
                    }));
                }
                // Example: throw 0.3, hold 0.2, retract 0.4 with waitForRetract gives 0.3 then 0.6
                // here, 0.9 s in total, the same as the single wait in the else branch.
                float wait = config.holdDuration + (waitForRetract ? config.retractDuration: 0);
                seq.AddSequence(new WaitSequenceNode(wait));
            }
            else
            {
                float wait = config.throwDuration + config.holdDuration + (waitForRetract ? config.retractDuration: 0);
                seq.AddSequence(new WaitSequenceNode(wait));
            }

            return seq;
        }

        /// <summary>
        /// The hook does not wait for its retract, so the pull, which lasts retractDuration, plays
        /// alongside the hook coming back. Effects and the card follow the pull, while the piece's
        /// death runs in parallel with that whole chain.
        /// </summary>
        ISequenceNode GrapplePickUpPiece(AbilityContext abilityContext, GameContext gameContext, Piece defender, AbilityKey card)
        {
            Vector3 grapplePosition = gameContext.boardModel.GetLocalPosForTile(abilityContext.attacker.piecePosition);

            SequentialSequence seq = new SequentialSequence();
            
            seq.AddSequence(TriggerHookAnimation(abilityContext, gameContext, grappleLocalizationKey, false, false));

            LTDescr moveTweenParams = LeanTween.moveLocal(defender.GameObject, grapplePosition, config.retractDuration)
                .setEase(LeanTweenType.easeOutBounce);

            var parallelSeq = new ParallelSequence();

            var pickupSeq = new SequentialSequence();

            pickupSeq.AddSequence(new TweenSequenceNode(moveTweenParams));
            if (effectsToEnableOnPickup.Length > 0)
            {
                pickupSeq.AddSequence(new LambdaSequenceNode(() =>
                {
                    abilityContext.attacker.EnableEffectStates(effectsToEnableOnPickup);
                }));
            }
            // The card is given as rechargeable when its configured tags include Replenishing.
            bool rechargable = Array.IndexOf(gameContext.gameDataAPI.CardConfig[MotherbrainGlobalVars.CurrentConfig][card].Tags, CardTag.Replenishing) != -1;
            pickupSeq.AddSequence(new BoardgameActionAddCardToPiece(gameContext, card, abilityContext.attacker.piece.networkID, abilityContext.Random.Next(), rechargable, MotherTracker.Context.Grapple, false));

            parallelSeq.AddSequence(pickupSeq);
            // The lazy node builds the death action only when play reaches it, with a fresh random
            // draw.
            parallelSeq.AddSequence(new LazySequenceNode((lazySeq) => lazySeq.AddSequence(new BoardgameActionPieceDied(gameContext, new[] { defender.networkID }, false, false, true, abilityContext.Random.Next()))));

            seq.AddSequence(parallelSeq);

            return seq;
        }

        /// <summary>
        /// The attacker tweens to the tile, then its board position is updated, then each defender
        /// is damaged. A miss has no defenders, so only the move happens; the heavy-target case
        /// damages the heavy defender.
        /// </summary>
        ISequenceNode GrappleToTile(AbilityContext abilityContext, GameContext gameContext, IntPoint2D targetTile)
        {
            Vector3 targetTilePosition = gameContext.boardModel.GetLocalPosForTile(targetTile);

            SequentialSequence seq = new SequentialSequence();
            
            seq.AddSequence(TriggerHookAnimation(abilityContext, gameContext, null, false, false));

            LTDescr moveAnimation = LeanTween.moveLocal(abilityContext.attacker.gameObject, targetTilePosition, config.retractDuration)
                .setEase(LeanTweenType.easeOutBounce);
            seq.AddSequence(new TweenSequenceNode(moveAnimation));

            seq.AddSequence(new UpdatePiecePositionSequence(abilityContext.attacker.piece.networkID, targetTile,
                    abilityContext.Random.Next(), gameContext));
            
            seq.AddSequence(new LazySequenceNode((SequentialSequence lazySeq) =>
            {
                if (abilityContext.defenders.Length > 0)
                    MotherbrainAudio.OnPieceDropped(abilityContext.defenders[0].piece, abilityContext.randomSeed);

                foreach (Target defender in abilityContext.defenders)
                {
                    DealDamage(lazySeq, abilityContext, gameContext, defender);
                }
            }));

            return seq;
        }

        /// <summary>
        /// Retracts the hook and waits for the retract, with no movement or damage.
        /// </summary>
        ISequenceNode WhiffGrapple(AbilityContext abilityContext, GameContext gameContext)
        {
            return TriggerHookAnimation(abilityContext, gameContext, null, true, true);
        }

        /// <summary>
        /// Tile i is paired with defender i. Each defender's tween, position update, drop sound and
        /// damage chain runs in parallel with the others after the hook animation. The hook does
        /// not wait for its retract, and the drags share its retractDuration.
        /// </summary>
        ISequenceNode GrapplePiecesToTiles(AbilityContext abilityContext, GameContext gameContext, IntPoint2D[] targetTiles,
            bool lampSlotFull)
        {
            SequentialSequence seq = new SequentialSequence();
            
            seq.AddSequence(TriggerHookAnimation(abilityContext, gameContext, lampSlotFull ? lampSlotFullLocalizationKey : grappleLocalizationKey, false, false));

            ParallelSequence parallelSeq = new ParallelSequence();
            
            Target[] defenders = abilityContext.defenders;
            for (int i = 0; i < targetTiles.Length; ++i)
            {
                Target defender = defenders[i];
                IntPoint2D targetTile = targetTiles[i];

                Vector3 targetTilePosition = gameContext.boardModel.GetLocalPosForTile(targetTile);

                LTDescr moveTweenParams = LeanTween.moveLocal(defender.gameObject, targetTilePosition, config.retractDuration)
                    .setEase(LeanTweenType.easeOutBounce);

                SequentialSequence grappleSeq = new SequentialSequence();

                grappleSeq.AddSequence(new TweenSequenceNode(moveTweenParams));
                grappleSeq.AddSequence(new UpdatePiecePositionSequence(defender.piece.networkID, targetTile, abilityContext.Random.Next(), gameContext));
                grappleSeq.AddSequence(new LazySequenceNode((lazySeq) =>
                {
                    MotherbrainAudio.OnPieceDropped(defender.piece, abilityContext.randomSeed);

                    DealDamage(lazySeq, abilityContext, gameContext, defender);
                }));

                parallelSeq.AddSequence(grappleSeq);
            }
            
            seq.AddSequence(parallelSeq);

            return seq;
        }

        /// <summary>
        /// Destinations are fixed for all defenders before anything animates. The transient board
        /// state marks each chosen tile occupied, so two defenders can't be given the same tile.
        /// </summary>
        ISequenceNode Whip(AbilityContext abilityContext, GameContext gameContext)
        {
            bool TooHeavy(Target defender)
            {
                return defender.HasPieceType(PieceType.TooHeavyToGrapple) ||
                       defender.HasPieceType(PieceType.Immovable);
            }

            var transientBoardState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel.tileSet, abilityContext.pieceAndTurnController, -1);

            var destArray = new IntPoint2D[abilityContext.defenders.Length];

            for (int i = 0; i < abilityContext.defenders.Length; ++i)
            {
                var defender = abilityContext.defenders[i];
                // A too-heavy or immovable defender keeps its own tile, which is still marked
                // occupied, and is skipped in the flight loop below.
                IntPoint2D dest = TooHeavy(defender)
                    ? defender.piecePosition
                    : OnHitWhip.GetDestTile(abilityContext, gameContext, transientBoardState, 3, 7);
                transientBoardState.MarkTileAsOccupied(dest);
                destArray[i] = dest;
            }

            var seq = new SequentialSequence();

            // The hook retracts but is not waited for, so the flights begin during the retract.
            seq.AddSequence(TriggerHookAnimation(abilityContext, gameContext, null, true, false));

            var whipParallelSeq = new ParallelSequence();

            for (int i = 0; i < abilityContext.defenders.Length; ++i)
            {
                var defender = abilityContext.defenders[i];
                if (TooHeavy(defender))
                {
                    continue;
                }
                var whipOutcome = gameContext.boardModel.GetLocalPosForTile(destArray[i]);
                var animDest = whipOutcome;
                var updatePositionSeq = new SequentialSequence();
                updatePositionSeq.AddSequence(OnHitWhip.SendPieceFlyingInArc(defender.gameObject, animDest, 4f, 2f));
                updatePositionSeq.AddSequence(new UpdatePiecePositionSequence(
                    defender.piece.networkID,
                    destArray[i],
                    abilityContext.Random.Next(),
                    gameContext));
                whipParallelSeq.AddSequence(updatePositionSeq);
            }
            
            seq.AddSequence(whipParallelSeq);
            // Damage runs after every flight has landed and applies to all defenders, including
            // heavy ones that did not move.
            seq.AddSequence(new LazySequenceNode((lazySeq) =>
            {
                if (abilityContext.defenders.Length > 0)
                    MotherbrainAudio.OnPieceDropped(abilityContext.defenders[0].piece, abilityContext.randomSeed);

                foreach (Target defender in abilityContext.defenders)
                {
                    DealDamage(lazySeq, abilityContext, gameContext, defender);
                }
            }));

            return seq;
        }

        /// <summary>
        /// Offsets are examined ring by ring, with the ring being the larger of |x| and |y|. Among
        /// the valid tiles in the first ring holding any, the one with the smallest sum of distance
        /// to and distance along the line from the walker's min corner to dest is kept. It is
        /// returned as soon as the next ring starts. Example: if dest itself is valid, ring 0 picks
        /// it and the first ring-1 offset returns it.
        /// </summary>
        static IntPoint2D FindFreeTile(BoardModel boardModel, Piece walker, IntPoint2D dest)
        {
            var src = walker.gridPos.min;

            float bestDist = float.MaxValue;
            IntPoint2D bestPoint = IntPoint2D.Invalid;
            int lastRing = 0;

            foreach (IntPoint2D nt in IntPoint2D.NearbyTileIterator())
            {
                int ring = Mathf.Max(Mathf.Abs(nt.x), Mathf.Abs(nt.y));
                if (lastRing != ring)
                {
                    lastRing = ring;
                    if (bestPoint != IntPoint2D.Invalid)
                        return bestPoint;
                }
                
                var tile = dest + nt;
                if (!boardModel.CanPieceMoveToPosition(walker.gridPos.GetMoveTo(tile), walker, false, false))
                    continue;

                float dist = IntPoint2D.DistanceToLine(src, dest, tile) + IntPoint2D.DistanceAlongLine(src, dest, tile);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestPoint = tile;
                }
            }

            // Reached when the iterator runs out before a ring change returns a candidate.
            throw new Exception("Could not find free tile");
        }

        /// <summary>
        /// Same ring search, but occupancy is read from the transient board state, so tiles
        /// reserved there count as taken.
        /// </summary>
        public static IntPoint2D FindFreeTile(Board.TransientBoardState transientBoardState, Piece walker, IntPoint2D dest)
        {
            var src = walker.gridPos.min;

            float bestDist = float.MaxValue;
            IntPoint2D bestPoint = IntPoint2D.Invalid;
            int lastRing = 0;

            foreach (IntPoint2D nt in IntPoint2D.NearbyTileIterator())
            {
                int ring = Mathf.Max(Mathf.Abs(nt.x), Mathf.Abs(nt.y));
                if (lastRing != ring)
                {
                    lastRing = ring;
                    if (bestPoint != IntPoint2D.Invalid)
                        return bestPoint;
                }

                var tile = dest + nt;
                if (!transientBoardState.CanMoveTo(tile, false, false))
                    continue;

                float dist = IntPoint2D.DistanceToLine(src, dest, tile) + IntPoint2D.DistanceAlongLine(src, dest, tile);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestPoint = tile;
                }
            }

            throw new Exception("Could not find free tile");
        }


        /// <summary>
        /// One defender gets a free tile near the attacker's min corner, searched using its own
        /// footprint. Several defenders get tiles in flood-fill order from the attacker's rect,
        /// where empty tiles and tiles under any defender qualify, filled until one exists per
        /// defender.
        /// </summary>
        private static IntPoint2D[] FindGrappleDestinationTiles(GameContext gameContext, TileRect origin, Target[] defenders)
        {
            if (defenders.Length == 1)
            {
                return new[]
                {
                    FindFreeTile(gameContext.boardModel, defenders[0].piece, origin.min)
                };
            }

            IntPoint2D[] targetTiles = new IntPoint2D[defenders.Length];

            int tilesFound = 0;

            gameContext.boardModel.FloodFill(origin, int.MaxValue, (IntPoint2D tile, int _) =>
            {
                if (tilesFound == targetTiles.Length)
                    return false;

                Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);

                if (piece is null)
                {
                    targetTiles[tilesFound++] = tile;
                    return true;
                }

                foreach (Target defender in defenders)
                {
                    if (defender.piece == piece)
                    {
                        targetTiles[tilesFound++] = tile;
                        return true;
                    }
                }

                return true;
            });

            return targetTiles;
        }
    }
}
