/*
 * Reveals the level's key holder and its exit. At build time it searches all pieces for one
 * holding Key or KeyEndChest, and during that search it marks a visible, non-doppelganger
 * WizardBoss with KeyEndChest. It also finds the first LevelExit interactable at build time. It
 * then returns a sequence that can play an eye particle on the attacker and later enables Revealed
 * on the found piece and on the exit. When no key holder is found it returns null.
 */
using System;
using Boardgame.Data;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardPiece;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using UnityEngine;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.PrefabRegistries;

namespace Boardgame.GameplayEffects
{
    internal class RevealPath : GameplaySequence
    {
        [SerializeField]
        private GameObject particleEffectWhenApplied;
        public float waitSecondsUntilSpawnEye = 1.5f;
        public float waitSecondsUntilRevealPieces = 2.6f;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            bool invisibleWizardFound = false;

            // The predicate has side effects. A visible, real WizardBoss that it visits gets
            // KeyEndChest, so it also passes the return check and becomes the search result. An
            // invisible WizardBoss only sets invisibleWizardFound.
            var search = gameContext.pieceAndTurnController.FindFirstPiece((p) => 
            {
                if (p.boardPieceId == DataKeys.BoardPieceId.WizardBoss && !p.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger)
                    && !p.HasEffectState(DataKeys.EffectStateType.Invisible))
                {
                    p.EnableEffectState(DataKeys.EffectStateType.KeyEndChest);
                }
                if (p.boardPieceId == DataKeys.BoardPieceId.WizardBoss && p.HasEffectState(DataKeys.EffectStateType.Invisible))
                {
                    invisibleWizardFound = true;
                }
                return p.HasEffectState(DataKeys.EffectStateType.Key) || p.HasEffectState(DataKeys.EffectStateType.KeyEndChest);
            }, PieceAndTurnController.SearchPiece.All
                );

            // A null return means no sequence is produced. The error is logged only when no
            // invisible wizard accounts for the missing key.
            if (search == null)
            {
                if (!invisibleWizardFound)
                    Debug.LogError("There is no Key in the current Level");
                Debug.Log("Ability suppressed due to hidden wizard");
                return null;
            }

            Piece levelExit = null;
            // The exit is chosen at build time: it is the first Interactable-type piece whose
            // Interactable component has type LevelExit, or null if there is none.
            var interactablePieces = gameContext.pieceAndTurnController.GetPieceByType(DataKeys.PieceType.Interactable);
            foreach(var interactablePiece in interactablePieces)
            {
                if (interactablePiece.GameObject.GetComponent<Interactable>().type == Interactable.Type.LevelExit)
                {
                    levelExit = interactablePiece;
                    break;
                }
            }
            var sequence = new SequentialSequence();

            var attacker = abilityContext.attacker;

            if (particleEffectWhenApplied != null)
            {
                sequence
                    .AddSequence(new LambdaSequenceNode(waitSecondsUntilSpawnEye, () =>
                    {
                        var effect = AquireAndPlayParticleSystem(particleEffectWhenApplied, attacker.gameObject.transform);
                        StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObjectWhenFinished(effect);
                    }));
            }
            sequence
                .AddSequence(new LambdaSequenceNode(waitSecondsUntilRevealPieces, () =>
                {
                    search.EnableEffectState(DataKeys.EffectStateType.Revealed);
                    // The fog-of-war component may be absent, which is why the call is
                    // null-conditional.
                    search.GetPieceFogOfWar()?.OnRevealed();
                    if(levelExit != null)
                        levelExit.EnableEffectState(DataKeys.EffectStateType.Revealed);
                }));
            return sequence;
        }
    }
}
