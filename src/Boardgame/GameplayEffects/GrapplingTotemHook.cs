/*
 * Builds the grappling totem's recurring turn. Before anything plays, nearby valid pieces not held
 * by any totem are added to this totem's hooked list in AI memory. Each hooked piece then gets its
 * own timed branch inside one parallel sequence. A branch waits a staggered delay and throws a
 * pooled hook object unless one already points at that piece. If the piece is farther than
 * maxAllowedDistance, the branch also drags it to a free tile near the totem, updates its position
 * and damages it. A scratch board state marks each chosen tile as occupied before the next pulled
 * piece is planned.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Fidelity;
using Prefabs.ParticleEffects;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class GrapplingTotemHook : GameplaySequence
    {
        /// <summary>
        /// Pieces at this chessboard distance or less from the totem are only hooked in place;
        /// farther ones are pulled in.
        /// </summary>
        public int maxAllowedDistance = 2;
        public float delayBeforeFiring = 0.5f;
        public float delayBetweenHooks = 0.1f;
        public GameObject grappleHookPrefab;
        public GrappleHook.Config config;

        [Tooltip("Played only when there are enemies hooked")]
        public SoundTriggerCollection onAbilityUsedWithEnemies;

        /// <summary>
        /// Reused between builds; the hooked pieces are read into it each time.
        /// </summary>
        private List<Piece> cachedPieceList = new List<Piece>();

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            HookEnemiesThatWanderedTooClose(abilityContext, gameContext);

            // Read after the helper above, so pieces it has just added are handled this turn too.
            abilityContext.attacker.piece.pieceAI.memory.GetExistingAssociatedPieces(gameContext.pieceAndTurnController, cachedPieceList);
            List<Piece> boardPiecesHookedByGrapple = cachedPieceList;

            var transientBoardState = Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
            var allHooks = new ParallelSequence();

            if (boardPiecesHookedByGrapple.Count > 0) {
                allHooks.AddSequence(new LambdaSequenceNode(() => {
                    onAbilityUsedWithEnemies.InjectHapticModule(gameContext.hapticModule);
                    onAbilityUsedWithEnemies.Play(abilityContext.attacker.gameObject.transform,
                                                  abilityContext.Random.Next());
                }));
            }

            int currentHookCascadeNumber = 0;
            foreach (var defender in boardPiecesHookedByGrapple)
            {
                // Set while the sequence is being built, not when the branch plays.
                defender.EnableEffectState(DataKeys.EffectStateType.GrappledByTotem);
                
                var singleHook = new SequentialSequence();
                // Stagger is delayBeforeFiring plus delayBetweenHooks times the number of hooks
                // already fired or pulled; with the defaults the third such branch waits 0.5 + 0.1
                // × 2 = 0.7 s.
                singleHook.AddSequence(new WaitSequenceNode(delayBeforeFiring + delayBetweenHooks * currentHookCascadeNumber));
                // didHook is false when a hook already points at this piece, and the returned node
                // is then null.
                singleHook.AddSequence(TriggerHookAnimation(abilityContext, gameContext, defender, out var didHook));
                if (IntPoint2D.ChessboardDistance(abilityContext.attacker.piecePosition, defender.gridPos.min) <= maxAllowedDistance)
                {
                    // A piece already hooked in place does not advance the cascade, so the next
                    // new hook is not delayed on its account.
                    if (didHook)
                        currentHookCascadeNumber++;
                    allHooks.AddSequence(singleHook);
                    continue;
                }

                // The piece's own tile is freed in the scratch state first, so it counts as free
                // when a destination is searched, and the chosen tile is marked taken before the
                // next piece is planned.
                transientBoardState.MarkTileAsUnoccupied(defender.gridPos.min);
                IntPoint2D freeTile = Grapple.FindFreeTile(transientBoardState, defender, abilityContext.attacker.piecePosition);
                transientBoardState.MarkTileAsOccupied(freeTile);

                Vector3 localPos = gameContext.boardModel.GetLocalPosForTile(freeTile);
                // The drag lasts config.retractDuration with a bouncing ease.
                LTDescr moveLocalDescription = LeanTween.moveLocal(defender.GameObject, localPos, config.retractDuration).setEase(LeanTweenType.easeOutBounce);

                singleHook.AddSequence(new TweenSequenceNode(moveLocalDescription));
                singleHook.AddSequence(new UpdatePiecePositionSequence(defender.networkID, freeTile, abilityContext.Random.Next(), gameContext));
                singleHook.AddSequence(new LambdaSequenceNode(() =>
                {
                    MotherbrainAudio.OnPieceDropped(defender, abilityContext.randomSeed);
                    // Damage is dealt only after the piece has landed and its position update has
                    // run.
                    DealAttackDamage(new Target(defender), abilityContext, false);
                }));
                
                allHooks.AddSequence(singleHook);
                currentHookCascadeNumber++;
            }

            return allHooks;
        }

        /// <summary>
        /// Collects the IDs held by every grappling totem on the board. It then takes each piece
        /// that is closer than the GrapplingTotem ability's range, is not held anywhere and is a
        /// valid effect for the totem's team. If any are found, the attacker's list is rewritten
        /// with the new IDs first, followed by the existing ones.
        /// </summary>
        private static void HookEnemiesThatWanderedTooClose(AbilityContext abilityContext, GameContext gameContext)
        {
            // Figure out pieces that have become eligible for hooking since last time the Arachnios
            // has been used:
            var areaOfEffect = AbilityFactory.GetAbility(DataKeys.AbilityKey.GrapplingTotem);
            var alreadyHookedPieces = new HashSet<int>();
            foreach (Piece piece in gameContext.pieceAndTurnController.Pieces())
            {
                if (piece.boardPieceId != DataKeys.BoardPieceId.GrapplingTotem)
                    continue;

                foreach (int hookedPieceId in piece.pieceAI.memory.AssociatedPieces)
                {
                    alreadyHookedPieces.Add(hookedPieceId);
                }
            }

            // Left null when nothing qualifies, so the memory is written only when there is
            // something to add.
            List<int> newPieces = null;
            foreach (Piece potentialTarget in gameContext.pieceAndTurnController.Pieces())
            {
                if (potentialTarget.gridPos.DistanceTo(abilityContext.attacker.piece.gridPos) >= areaOfEffect.areaOfEffectRange)
                    continue;
                if (alreadyHookedPieces.Contains(potentialTarget.networkID))
                    continue;
                if (!areaOfEffect.IsValidEffect(potentialTarget, abilityContext.attacker.piece.Team))
                    continue;

                if (newPieces == null)
                    newPieces = new List<int>();
                newPieces.Add(potentialTarget.networkID);
            }

            if (newPieces != null)
            {
                Debug.Log($"Adding new hooked pieces: {string.Join(", ", newPieces)}");
                newPieces.AddRange(abilityContext.attacker.piece.pieceAI.memory.AssociatedPieces);
                abilityContext.attacker.piece.pieceAI.memory.SetAssociatedPieces(newPieces.ToArray());
            }
        }

        /// <summary>
        /// Returns null with didHook false when a GrappleHook under the attacker already targets
        /// this defender's mid transform. Otherwise it returns a node that spawns a pooled hook
        /// aimed at the defender's tile, followed by a wait of throwDuration + holdDuration.
        /// </summary>
        private ISequenceNode TriggerHookAnimation(AbilityContext abilityContext,
                                                   GameContext gameContext,
                                                   Piece defender,
                                                   out bool didHook)
        {
            var parent = abilityContext.attacker.piece.GameObject;

            foreach (GrappleHook existingHook in parent.GetComponentsInChildren<GrappleHook>())
            {
                if (existingHook.DestTf != defender.GetPieceInternalAssets().midTransform)
                    continue;

                // Already hooked didn't hook again.
                didHook = false;
                return null;
            }

            var sequence = new SequentialSequence();

            sequence.AddSequence(new LambdaSequenceNode(() => {
                var gameObject = GameObjectPool.Instance.AquireGameObject(grappleHookPrefab, parent.transform);
                GrappleHook grappleHook = gameObject.gameObject.GetComponent<GrappleHook>();
                grappleHook.Init(gameObject,
                                 gameContext.boardModel,
                                 gameContext.pieceAndTurnController,
                                 abilityContext.Random,
                                 config,
                                 abilityContext.attacker.piece,
                                 defender.gridPos.min,
                                 true);
            }));
            float wait = config.throwDuration + config.holdDuration;
            sequence.AddSequence(new WaitSequenceNode(wait));
            // Set at build time, before the hook is actually spawned.
            didHook = true;

            return sequence;
        }

        /// <summary>
        /// Destroys every hook under the totem's game object that is aimed at this piece's mid
        /// transform; with no such hook nothing happens.
        /// </summary>
        public static void RemoveHookGameobject(Piece totem, Piece hooked)
        {
            var hooks = totem.GameObject.GetComponentsInChildren<GrappleHook>();
            foreach (var hook in hooks)
            {
                if (hook.DestTf != hooked.GetPieceInternalAssets().midTransform)
                    continue;

                hook.Destroy();
            }
        }
    }
}
