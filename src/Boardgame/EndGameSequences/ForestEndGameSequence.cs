/*
 * Queues the forest end-of-level unlock against lock 1 of a ForestEndGameChest. First comes the
 * boss-killed sound, then the chest's first lid objects appear, and the half-opened effect state
 * is cleared after 2 s. The key then rises, pauses, floats above the lock, turns down and is told
 * it reached its goal. Next the chest timeline plays after 1 s, and the last voice line starts 9.5
 * s after that node starts. Missing parts set isDone and add no nodes. IsDone waits for the queue
 * and, once started, the timeline's end.
 */
using System;
using Prototyping;
using Fidelity.UnityMisc;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.Sequence;

using UnityEngine.Playables;

namespace Boardgame.EndGameSequences {
	public class ForestEndGameSequence : SequentialSequence {
		const string LOG_CAT = nameof(ForestEndGameSequence);
		
		const float PAUSE_DURATION = 0.8f;
		const float KEY_MOVEMENT_SPEED = 0.2f;
		const float KEY_HEIGHT_ABOVE_CHEST = 5f;
		const float LAST_VO_START_DELAY = 8.5f;
		private static readonly Vector3 KEY_ROTATE_DOWN_VECTOR = new Vector3(0, 0, 90);

		/// <summary>
		/// Lock 1, while ForestBossKilledSequence moves its key to lock 0.
		/// </summary>
		const int LOCK_INDEX = 1;
		private const float TIMELINE_INITIAL_DELAY = 1f;
		private const float DISABLE_STATUS_EFFECT_INITIAL_DELAY = 2f;
		private const int DM_VO_INDEX = 0;

		readonly EndGameKeyObject key;
		readonly KilledBossData killedBossData;
		readonly Piece    chestPiece;
		readonly int randomSeed;
		readonly PlayableDirector bossPlayableDirector;
		readonly Transform audioPlaybackTransform;
		readonly ForestEndGameChest endGameChest;
		readonly Vector3 keyFinalPosition;
		readonly Vector3 keyAboveLock;

		Vector3 keyInitialPosition;
		/// <summary>
		/// Stays false after a successful setup until the timeline has played to its duration.
		/// </summary>
		bool isDone;
		bool timelineRunning;

		public ForestEndGameSequence(KilledBossData killedBossData, Piece chest, int randomSeed) {
			this.killedBossData          = killedBossData;
			key                          = killedBossData?.keyObject;
			this.chestPiece              = chest;
			this.randomSeed              = randomSeed;

			if (key == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No key to operate on!");
				return;
			}

			if (chestPiece == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No chest to operate on");
				return;
			}

			bossPlayableDirector = chestPiece.GameObject.GetComponentInChildren<PlayableDirector>();
			if (bossPlayableDirector == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No playableDirector found on chest");
				return;
			}

			audioPlaybackTransform = RG.ActiveCamera.transform;
			
			// Needs the concrete ForestEndGameChest, because ActivateFirstLidObjects is called on
			// it.
			endGameChest = chest.GameObject.GetComponent<ForestEndGameChest>();
			
			if (endGameChest == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No {nameof(ForestEndGameChest)} component found on chest");
				return;
			}

			keyFinalPosition = endGameChest.GetLockPosition(LOCK_INDEX);
			keyAboveLock = endGameChest.GetKeyPositionBeforeEnteringLock(LOCK_INDEX);

			keyInitialPosition = key.transform.position;

			SetupUnlockTransition();
		}

		public override bool IsDone() {

			// Polled here, since nothing else sets isDone when the timeline ends.
			if (timelineRunning && bossPlayableDirector.time >= bossPlayableDirector.duration) {
				isDone = true;
			}
			
			return base.IsDone() && isDone;
		}

		void SetupUnlockTransition() {
			AddMotherbrainAudioCallback(() => MotherbrainAudio.BossWasKilled(audioPlaybackTransform));
			
			AddSequence(new LambdaSequenceNode(()=> {
				endGameChest.ActivateFirstLidObjects();
			}));

			// Clears the half-opened state that ForestBossKilledSequence set. The 2 s is counted
			// from when this node is reached.
			AddDisableStatusEffectAfterDelay(DISABLE_STATUS_EFFECT_INITIAL_DELAY);
			AddKeyMovesUpFromSlainBossSequence();
			AddPause(PAUSE_DURATION);
			AddKeyMovesTowardChestSequence();
			AddKeyRotatesDownwardSequence();
			AddSequence(new LambdaSequenceNode(() => {
				// Calls OnGoalReached directly, with no wait for the key's animation, and goes
				// straight on to the timeline node.
				key.OnGoalReached();
			}));
			AddPlayTimelineAndWaitSequence(TIMELINE_INITIAL_DELAY);
			// The delay adds up to 8.5 + 1 = 9.5 s.
			AddTriggerVOAndWaitForPause(DM_VO_INDEX, LAST_VO_START_DELAY + TIMELINE_INITIAL_DELAY);
			
		}
        
		void AddPlayTimelineAndWaitSequence(float initialDelay = float.Epsilon) {
			AddLeenTween(LeanTween.delayedCall(initialDelay, ()=> {
				// Set inside the callback, so IsDone's timeline test applies only after the play
				// has actually started.
				timelineRunning = true;
				bossPlayableDirector.Play();
			}));
		}
		
		void AddKeyRotatesDownwardSequence() {
			AddLeenTween(LeanTween.rotate(key.gameObject, KEY_ROTATE_DOWN_VECTOR, 1.0f).setEase(LeanTweenType.easeOutCubic));
		}

		void AddKeyMovesTowardChestSequence() {
			AddMotherbrainAudioCallback(() => MotherbrainAudio.KeyTransitionFloatTowardsChest(key.transform));

			// The result is a duration: distance times 0.2, at least 0.5 s, so 3 units give 0.6 s.
			var height = Mathf.Max(0.5f, (keyInitialPosition - keyAboveLock).magnitude * KEY_MOVEMENT_SPEED);
			AddLeenTween(LeanTween.move(key.gameObject, keyAboveLock, height).setEase(LeanTweenType.easeInOutSine));
		}
		
		void AddKeyMovesUpFromSlainBossSequence() {
			AddMotherbrainAudioCallback(() => MotherbrainAudio.KeyTransitionStarted(key.transform));
			AddMethodCallback(key.OnSequenceStart);
			
			// move the key to the desired height by translating the y value
			if (keyInitialPosition.y < keyAboveLock.y) {
				var yDifference = Mathf.Abs(keyAboveLock.y - keyInitialPosition.y);
				var height = Mathf.Max(0.5f, yDifference * KEY_MOVEMENT_SPEED);

				// Updates the start so the float step's duration uses the raised position.
				keyInitialPosition.y = keyAboveLock.y;
				AddLeenTween(LeanTween.moveY(key.gameObject, keyAboveLock.y, height).setEase(LeanTweenType.easeOutSine));
			}
		}
		
		void AddDisableStatusEffectAfterDelay(float delay) {
			AddLeenTween(LeanTween.delayedCall(delay, ()=> {
				chestPiece.DisableEffectState(DataKeys.EffectStateType.ForestEndLevelChestHalfOpened);
			}));
		}

		void AddLeenTween(LTDescr descr) { AddSequence(new TweenSequenceNode(descr)); }
		void AddPause(float seconds) { AddSequence(new WaitSequenceNode(seconds)); }
		void AddMotherbrainAudioCallback(Action a) { AddLeenTween(LeanTween.delayedCall(float.Epsilon, a)); }
		void AddTriggerVOAndWaitForPause(int endGameVOSequenceIndex, float initialDelay = float.Epsilon) {
			var totalLengthInSec = MotherbrainAudio.GetEndSequenceVOLengthInSeconds(endGameVOSequenceIndex, randomSeed);
				
			// A non-positive length skips both the voice line and its pause.
			if (totalLengthInSec <= 0) return;
				
			AddLeenTween(LeanTween.delayedCall(initialDelay, ()=>MotherbrainAudio.PlayEndSequenceVO(endGameVOSequenceIndex, audioPlaybackTransform, randomSeed)));
			AddPause(totalLengthInSec);
		}
		void AddMethodCallback(Action a) { AddLeenTween(LeanTween.delayedCall(float.Epsilon, a)); }
	}
}
