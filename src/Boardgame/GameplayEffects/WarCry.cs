/*
 * Shouts at every defender, turns each one to face the attacker, and then changes their status
 * effects. Defenders are shuffled, and each gets its own sequential track, with all tracks running
 * in parallel. Delays grow with each piece's shuffled index. When a track ends, its piece gets the
 * same-team lists if it shares the attacker's team and isn't confused, and the other-team lists
 * otherwise.
 */
using System.Collections;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class WarCry : GameplaySequence
	{
		public float animTime = 1f;
		public float effectWaitTime = 0.5f;
		
		public float effectGapTime = 0.18f;

		public EffectStateType[] applyStatusEffectsOtherTeam;
		public EffectStateType[] removeStatusEffectsOtherTeam;
		public EffectStateType[] applyStatusEffectsSameTeam;
		public EffectStateType[] removeStatusEffectsSameTeam;
		
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
			var defenders = abilityContext.defenders;
			// With no defenders the method returns null instead of an empty sequence.
			if( defenders.Length == 0) {
				return null;
			}

			abilityContext.Random.DeterministicShuffle( ref defenders );

			var masterSequence = new ParallelSequence();

			for( int i = 0, iEnd = defenders.Length ; i < iEnd ; i++ ) {
				var seq = new SequentialSequence();
				var piece = defenders[i].piece;
				seq.AddSequence( new LambdaSequenceNode( animTime, () => piece.AnimateWobble() ) );
				// Staggers the turn, for example by 0.4 seconds for the third shuffled defender (i
				// = 2).
				var pieceDelay = 0.2f * i;
				//ease between the targets:
				seq.AddSequence( new WaitSequenceNode(pieceDelay) );
				var defenderObject = defenders[i].gameObject;
				// The direction is computed now, from positions at build time, and flattened so
				// the piece turns only around the vertical axis.
				var diff = abilityContext.attacker.gameObject.transform.position - defenderObject.transform.position;
				diff.y = 0;
				diff = diff.normalized;
				seq.AddSequence( new CoroutineSequenceNode(TurnTowards( defenderObject.transform, diff,1f )  ) );
				// This node's duration also grows with the index. With the defaults, the first
				// piece gets 0.5 seconds and the third gets 0.86.
				seq.AddSequence( new LambdaSequenceNode( effectWaitTime + i * effectGapTime, () => {
					// A confused ally is treated like an enemy and gets the other-team lists.
					var allyToAlly = abilityContext.attacker.piece.Team == piece.Team && !piece.IsConfused();
					var applyList = allyToAlly ? applyStatusEffectsSameTeam : applyStatusEffectsOtherTeam;
					var removeList = allyToAlly ? removeStatusEffectsSameTeam : removeStatusEffectsOtherTeam;

					foreach (var applyStatus in applyList)
					{
						piece.EnableEffectState(applyStatus);
					}

					foreach (var removeStatus in removeList)
					{
						piece.DisableEffectState(removeStatus);
					}

				} ) );
				masterSequence.AddSequence( seq );
				
			}

			return masterSequence;
		}

		/// <summary>
		/// Turns the transform's forward vector from its current direction to newForward over time
		/// seconds, using eased progress. The coroutine ends once the eased value reaches 1.
		/// </summary>
		IEnumerator TurnTowards( Transform pieceTransform, Vector3 newForward, float time ) {
			var oldForward = pieceTransform.forward;

			var startTime = Time.time;
			while( true ) {
				var t = ( Time.time - startTime ) / time;
				if( t >= 1f ) {
					t = 1f;
				}

				t = LeanTween.easeOutQuad( 0f, 1f, t );

				pieceTransform.forward = Vector3.Slerp( oldForward, newForward, t );

				if( t == 1f )
					yield break;
				yield return null;
			}
		}
	}
}
