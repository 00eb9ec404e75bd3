/*
 * Builds a boss hand's telegraph move as queued steps. First the hand's statuses switch and, if it
 * is on the ground, a short wait follows. Then, in parallel, it plays the use sound, turns toward
 * the target tile, glides there and sets its new visual flag. Its board position is then updated
 * and a one-second wait follows. Angles, distances and the move duration are computed from the
 * hand's position when the sequence is constructed. If the hand's AI has a patrol tile, a final
 * step turns the hand toward it.
 */
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity.UnityMisc;
using UnityEngine;
using DataKeys;

namespace Boardgame.GameplayEffects.Sequences
{
	public class EnemyTelegraphBossHandAbilitySequence : SequentialSequence
	{
		[System.Serializable]
		public class TelegraphSettings
		{
			public SoundTriggerCollection onUseSound;
			public SoundTriggerCollection onTargetReachedSound;
			public EffectStateType[] statusesToAdd;
			
			public EffectStateType[] statusesToRemove;
			
			public BoardPiece.PieceVisualStateFlag newVisualState;
			
			/// <summary>
			/// Speed in world units per second. The move lasts the distance to the target divided
			/// by this value.
			/// </summary>
			public float moveSpeed = 5;
			
			public float rotateTowardTargetTime = 0.3f;
		}
		
		const float waitBeforeCompleting = 1f;
		
		readonly int randomSeed;
		readonly IntPoint2D targetLocation;
		readonly Vector3 startPiecePos;
		
		public EnemyTelegraphBossHandAbilitySequence(GameContext gameContext, AbilityContext abilityContext, TelegraphSettings settings)
		{
			Log("Running!");
			Piece hand = abilityContext.attacker.piece;
			randomSeed = abilityContext.randomSeed;
			targetLocation = abilityContext.targetTile;
			
			Vector3 targetPos = gameContext.boardModel.GetLocalPosForTile(targetLocation);
			startPiecePos = hand.GameObject.transform.position;
			
			TileRect validPosRect = new TileRect(targetLocation);
			var handGO = hand.GameObject;
			
			float rotateTowardsTargetAngle = CalculateRotateTowardsTargetAngle(startPiecePos, targetPos, handGO);
			// Example: a target 10 units away at the default speed of 5 takes 2 seconds.
			float animTimeInSeconds = (handGO.transform.position - targetPos).magnitude / settings.moveSpeed;
			float waitInSecondsBeforeCasting = 0;
			if (hand.HasEffectState(EffectStateType.BossHandOnGroundState))
			{
				waitInSecondsBeforeCasting = 0.3f;
			}

			AddSequence(new LambdaSequenceNode(() =>
			{
				// Only statuses change here: an empty visual-flag array is passed, and the flag is
				// set later in the parallel step.
				EnemyBossHandSwitchStateHelper.SwitchState(hand, new BossHandSwitchStateData(settings.statusesToRemove, settings.statusesToAdd, new BoardPiece.PieceVisualStateFlag[0]));
			}));
			
			if (waitInSecondsBeforeCasting > 0)
			{
				AddSequence(new WaitSequenceNode(0.5f));
			}
			
			ParallelSequence useSoundAndTween = new ParallelSequence();

			useSoundAndTween.AddSequence(new LambdaSequenceNode(() =>
			{
				settings.onUseSound.InjectHapticModule(gameContext.hapticModule);
				settings.onUseSound.Play(hand.GetPieceInternalAssets().pieceAnimator.transform, randomSeed);
			}));

			useSoundAndTween.AddSequence(new TweenSequenceNode(LeanTween.rotateAround(handGO, Vector3.up, rotateTowardsTargetAngle, settings.rotateTowardTargetTime)));
			// The reached sound is tied to the tween's completion, so it plays on arrival rather
			// than when the parallel step starts.
			useSoundAndTween.AddSequence(new TweenSequenceNode(LeanTween.move(handGO, targetPos, animTimeInSeconds).setOnComplete(() =>
			{
				settings.onTargetReachedSound.InjectHapticModule(gameContext.hapticModule);
				settings.onTargetReachedSound.Play(handGO.transform, randomSeed);
			})));

			useSoundAndTween.AddSequence(new LambdaSequenceNode(() =>
			{
				hand.SetPieceVisualStateFlag(settings.newVisualState, true);
			}));

			AddSequence(useSoundAndTween);
			
			// Moves the piece in the board data to the target tile after the visual move.
			AddSequence(new UpdatePiecePositionSequence(hand.networkID, targetLocation, abilityContext.randomSeed, gameContext));
			AddSequence(new WaitSequenceNode(waitBeforeCompleting));
			
			// Without AI memory there is no patrol tile to face, so the sequence ends after the
			// wait.
			if (hand.pieceAI?.memory == null)
			{
				return;
			}
			
			// we have a patrol point after the ability, rotate towards it after the ability so the hand keeps facing the same way
			if (hand.pieceAI.memory.HasValidPatrolTargetTile)
			{
				Log("hand has patrol target");
				// Built lazily so that the patrol tile and the hand's position are read after the
				// move. The angle is then measured from where the hand now stands.
				LazySequenceNode sequenceNode = new LazySequenceNode(s =>
				{
					s.AddSequence(new LambdaSequenceNode(() =>
					{
						Vector3 phase2TargetPos = gameContext.boardModel.GetLocalPosForTile(hand.pieceAI.memory.PatrolTargetTile);
						float patrolTargetAngle = CalculateRotateTowardsTargetAngle(handGO.transform.position, phase2TargetPos, handGO);
						AddSequence(new TweenSequenceNode(LeanTween.rotateAround(handGO, Vector3.up, patrolTargetAngle, settings.rotateTowardTargetTime)));
					}));
				});
				
				AddSequence(sequenceNode);
			}
		}
		
		/// <summary>
		/// Height is dropped from both points, so the result is a signed turn about world up.
		/// Example: a target straight to the hand's right gives +90, and one to its left gives -90.
		/// </summary>
		float CalculateRotateTowardsTargetAngle(Vector3 start, Vector3 target, GameObject handGO)
		{			
			Vector3 towardTarget = new Vector3(target.x, 0, target.z) - new Vector3(start.x, 0, start.z);
			towardTarget = towardTarget.normalized;
			return Vector3.SignedAngle(handGO.transform.forward, towardTarget, Vector3.up);
		}
		
		void Log(string msg)
		{
			Debug.Log("EnemyTelegraphBossHandAbilitySequence: " + msg);
		}
	}
}
