/*
 * Sends a number of qualifying rats into a frenzy. It gathers turn-queue pieces that
 * ValidReceiverForVerminFrenzyStatus accepts, shuffles them with a seed built from positions, and
 * picks a count between the min and max limits. The coroutine then waits, plays the per-rat
 * wobble, turn, particles and sound with gaps between rats, and only after all the visuals enables
 * the Frenzy state on the chosen rats.
 */
using System.Collections;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Sequence;
using DataKeys;
using Utils;
using UnityEngine;


namespace Boardgame.GameplayEffects
{
	public class VerminFrenzy : GameplaySequence
    {
        public ParticleSetting frenzyParticles;
        public SpellOrigin frenzyParticlesAchor;
        public SoundTriggerCollection soundOnRatBecomeFrenzied;
        public float hardcodedDelay = 0.8f;
        public int maxAffectedRats = 5;
        public int minAffectedRats = 3;

        bool isDone = false;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var attacker = abilityContext.attacker;
            var targetTile = abilityContext.targetTile;

            // The seed depends only on the target tile and the attacker's column, so the same
            // inputs give the same shuffle and count. For example, target (2,3) with attacker x 4
            // gives 14 + 9 + 20 = 43.
            var random = Rnd.Factory(targetTile.x * 7 + targetTile.y * 3 + attacker.piecePosition.x * 5);
            var rats = gameContext.pieceAndTurnController.GetPieces(
                PieceAndTurnController.SearchPiece.TurnQueue,
                p => VerminFrenzyBehaviour.ValidReceiverForVerminFrenzyStatus(p, attacker.piece, abilityContext.boardModel)
            );
            random.DeterministicShuffle(ref rats);
            // Both limits are capped by the number of rats available. With only 2 qualifying rats,
            // min and max are both 2.
            var min = Mathf.Min(rats.Length, minAffectedRats);
            var max = Mathf.Min(rats.Length, maxAffectedRats);
            var numRats = random.Range(min, max);
            //we want to return a non-null sequence node, even if there are no target pieces
            return new CoroutineSequenceNode(SequenceCoroutine(rats, numRats, abilityContext)); 
        }

        /// <summary>
        /// The rats are processed in shuffled order, and only the first numRats of them are used.
        /// </summary>
        IEnumerator SequenceCoroutine(Piece[] rats, int numRats, AbilityContext abilityContext)
        {
            var random = Rnd.Factory(numRats * 7 + abilityContext.targetTile.x * 3);
            var transSettings = new TransformSettings() { spellOrigin = frenzyParticlesAchor };
            var lookAt = abilityContext.boardModel.GetLocalPosForTile(abilityContext.targetTile);


            float rotationDuration = .65f;
            float delayBetweenRats = .55f;
            // The first rat reacts only after hardcodedDelay. Later rats follow at
            // delayBetweenRats intervals.
            yield return new WaitForSeconds(hardcodedDelay);

            for (int i = 0; i < numRats; i++)
            {
                rats[i].AnimateWobble();
                RotateTowardsPlayer(rats[i], lookAt, rotationDuration);
                var transform = GetSpellOriginTransform(transSettings, abilityContext, rats[i]);
                VFXExtensions.Play( frenzyParticles.vfxId, transform );
                
                var ratObject = rats[i].GameObject;
                // The sound needs a transform, so it is played only when the rat has a GameObject.
                if (ratObject != null)
                {
                    soundOnRatBecomeFrenzied.Play(ratObject.transform, abilityContext.randomSeed);
                }
                yield return new WaitForSeconds(delayBetweenRats);
            }

            yield return new WaitForSeconds(.55f);

            // The state is enabled only after all visuals and a final pause, so every chosen rat
            // becomes frenzied at the same moment.
            for (int i = 0; i < numRats; i++)
            {
                rats[i].EnableEffectState(EffectStateType.Frenzy);
            }



            yield return new WaitForSeconds(1f);
            isDone = true;
        }

        void RotateTowardsPlayer(Piece rat, Vector3 lookAt, float duration)
        {
            var ratObject = rat.GameObject;
            var diff = lookAt - ratObject.transform.position;
            // Zeroing y keeps the turn around the vertical axis, so the rat faces the target tile
            // without tilting.
            diff.y = 0;

            diff = diff.normalized;
            var euler = Quaternion.LookRotation(diff, Vector3.up).eulerAngles;

            // Only active objects are tweened. An inactive rat keeps its rotation.
            if (ratObject.activeSelf)
            {
                var tween = LeanTween.rotate(ratObject, euler, duration).setEase(LeanTweenType.easeOutQuad);
            }
        }
    }

}
