/*
 * Builds the whole boss-killed key cutscene as a fixed queue when it is constructed. The queue
 * runs as follows: a boss-killed sound, the key rises, a pause and a voice line. The key then
 * floats above lock 0 and turns down, another voice line plays, and it slides into the lock.
 * Finally the key is hidden, the chest's timeline plays and the last voice line follows. If the
 * key, chest, director or IEndGameChest is missing, the constructor logs an error, sets isDone and
 * adds no nodes. IsDone also waits for the timeline to reach its duration.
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
	public class ElvenEndGameSequence : SequentialSequence {
		const string LOG_CAT = nameof(ElvenEndGameSequence);
		
		const float PAUSE_DURATION = 0.8f;
		const float KEY_MOVEMENT_SPEED = 0.2f;
		const float KEY_HEIGHT_ABOVE_CHEST = 5f;
		const float LAST_VO_START_DELAY = 7.13f;
		
		const int LOCK_INDEX = 0;

		readonly EndGameKeyObject key;
		readonly int randomSeed;
		readonly PlayableDirector bossPlayableDirector;
		readonly Transform audioPlaybackTransform;
		readonly Vector3 keyFinalPosition;
		readonly Vector3 keyAboveLock;

		Vector3 keyInitialPosition;
		/// <summary>
		/// Becomes true only on a failed setup or once the timeline has finished, so a successful
		/// run can't report done before the timeline ends.
		/// </summary>
		bool isDone;
		bool timelineRunning;

		public ElvenEndGameSequence(EndGameKeyObject key, Piece chest, int randomSeed) {
			this.key = key;
			this.randomSeed = randomSeed;

			if (key == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No key to operate on!");
				return;
			}

			if (chest == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No chest to operate on");
				return;
			}

			bossPlayableDirector = chest.GameObject.GetComponentInChildren<PlayableDirector>();
			
			if (bossPlayableDirector == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No playableDirector found on chest");
				return;
			}

			audioPlaybackTransform = RG.ActiveCamera.transform;
			
			var endGameChest = chest.GameObject.GetComponent<IEndGameChest>();
			
			if (endGameChest == null) {
				isDone = true;
				RG.LogError($"{LOG_CAT}: No {nameof(IEndGameChest)} component found on chest");
				return;
			}

			keyFinalPosition = endGameChest.GetLockPosition(LOCK_INDEX);
			keyAboveLock = endGameChest.GetKeyPositionBeforeEnteringLock(LOCK_INDEX);

			// Read before the queue is built, because the move durations are computed now from
			// this position and not when the nodes play.
			keyInitialPosition = key.transform.position;

			SetupUnlockTransition();
		}

		public override bool IsDone() {

			// The timeline end is found only by polling here, so IsDone must keep being called
			// while the timeline plays.
			if (timelineRunning && bossPlayableDirector.time >= bossPlayableDirector.duration) {
				isDone = true;
			}
			
			return base.IsDone() && isDone;
		}
		
		/// <summary>
		/// The order of these calls is the playback order. Moving the rise step after the float
		/// step would break its adjustment of keyInitialPosition.
		/// </summary>
		void SetupUnlockTransition() {
			AddMotherbrainAudioCallback(() => MotherbrainAudio.BossWasKilled(audioPlaybackTransform));
			AddKeyMovesUpFromSlainBossSequence();
			AddPause(PAUSE_DURATION);
			AddTriggerVOAndWaitForPause(0);
			AddKeyMovesTowardChestSequence();
			AddKeyRotatesDownwardSequence();
			AddTriggerVOAndWaitForPause(1);
			AddKeySlidesIntoChestSequence();
			AddPlayTimelineAndWaitSequence();
			// This delay is counted from this node's start, after the timeline node, so the final
			// line starts about 7.13 s into the timeline.
			AddTriggerVOAndWaitForPause(2, LAST_VO_START_DELAY);

		}

		void AddPlayTimelineAndWaitSequence() {
			// The float.Epsilon delayed call turns an immediate action into a tween node, so it
			// keeps its place in the queue.
			AddLeenTween(LeanTween.delayedCall(float.Epsilon, () => {
				key.Hide();
				timelineRunning = true;
				bossPlayableDirector.Play();
			}));
		}

		void AddKeySlidesIntoChestSequence() {
			AddLeenTween(LeanTween.move(key.gameObject, keyFinalPosition, 2.5f).setEase(LeanTweenType.easeInOutSine));
			AddMotherbrainAudioCallback(() => MotherbrainAudio.KeyTransitionEnterLock(key.transform));
		}
		
		void AddKeyRotatesDownwardSequence() {
			// Rotates to the absolute angles (90, 0, 0) over 1 s.
			AddLeenTween(LeanTween.rotate(key.gameObject, new Vector3(90f, 0f, 0f), 1.0f).setEase(LeanTweenType.easeOutCubic));
		}
		
		void AddKeyMovesTowardChestSequence() {
			AddMotherbrainAudioCallback(() => MotherbrainAudio.KeyTransitionFloatTowardsChest(key.transform));

			// The result is a duration in seconds: distance times 0.2, at least 0.5. A distance of
			// 10 gives 2 s and a distance of 1 gives 0.5 s.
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

				// Lets the next move's duration be measured from the raised height.
				keyInitialPosition.y = keyAboveLock.y;
				AddLeenTween(LeanTween.moveY(key.gameObject, keyAboveLock.y, height).setEase(LeanTweenType.easeOutSine));

			}
		}

		void AddLeenTween(LTDescr descr) { AddSequence(new TweenSequenceNode(descr)); }
		void AddPause(float seconds) { AddSequence(new WaitSequenceNode(seconds)); }
		void AddMotherbrainAudioCallback(Action a) { AddLeenTween(LeanTween.delayedCall(float.Epsilon, a)); }

		void AddTriggerVOAndWaitForPause(int endGameVOSequenceIndex, float initialDelay = float.Epsilon) {
			var totalLengthInSec = MotherbrainAudio.GetEndSequenceVOLengthInSeconds(endGameVOSequenceIndex, randomSeed);
			
			// Indexes that have no voice length add neither the clip nor the pause.
			if (totalLengthInSec <= 0) return;
				
			// Playback uses the same index and seed as the length lookup, so the following pause
			// matches the clip that was chosen.
			AddLeenTween(LeanTween.delayedCall(initialDelay, ()=>MotherbrainAudio.PlayEndSequenceVO(endGameVOSequenceIndex, audioPlaybackTransform, randomSeed)));
			AddPause(totalLengthInSec);
		}
		
		void AddMethodCallback(Action a) { AddLeenTween(LeanTween.delayedCall(float.Epsilon, a)); }
	}
}
