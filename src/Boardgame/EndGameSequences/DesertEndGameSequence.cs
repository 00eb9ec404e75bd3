/*
 * Builds the desert end-game cutscene: the key rises from the slain boss, floats to the end-game
 * chest, turns to face its lock, slides in and vanishes, and then the chest opens alongside an
 * optional voice line. The constructor checks the key, the entrance piece, its
 * EndGameChestProvider and the chest in turn. If any of them is missing, it logs an error and
 * returns before any step is added. Otherwise SetupUnlockTransition appends the steps in play
 * order, and each Add helper queues one node on this sequential sequence, so later helpers read
 * positions that earlier ones computed.
 */
using Boardgame.BoardEntities;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.EndGameSequences
{
	public class DesertEndGameSequence : SequentialSequence
	{
		private const string LOG_CAT = "DesertEndGameSequence";
		const float PAUSE_DURATION = 0.8f;
		/// <summary>
		/// Seconds of travel per unit of distance. Key move durations are the distance times this
		/// value, with a floor of half a second.
		/// </summary>
		const float KEY_MOVEMENT_SPEED = 0.2f;

		private readonly EndGameKeyObject key;
		private readonly int randomSeed;

		private readonly Transform audioPlaybackTransform;
		private readonly EndGameChest endGameChest;
		private readonly Transform keyGoalInFrontOfLock;
		private readonly Vector3 aboveGoalPosition;
		/// <summary>
		/// Not readonly because the rise step raises its height, so the next step measures travel
		/// from where the key will be after rising.
		/// </summary>
		private Vector3 keyInitialPosition;

		public DesertEndGameSequence(EndGameKeyObject key, Piece entrancePiece, int randomSeed)
		{
			this.key = key;
			this.randomSeed = randomSeed;

			if (key == null)
			{
				Prototyping.RG.LogError($"DesertEndGameSequence: No key to operate on!");
				return;
			}

			if (entrancePiece == null)
			{
				Prototyping.RG.LogError("DesertEndGameSequence: No entrance to operate on");
				return;
			}

			audioPlaybackTransform = Prototyping.RG.ActiveCamera.transform;

			GameObject entranceGameObject = entrancePiece.GameObject;
			if (entranceGameObject == null)
			{
				Prototyping.RG.LogError("DesertEndGameSequence: Entrance gameObject was null");
				return;
			}

			EndGameChestProvider endGameChestProvider = entranceGameObject.GetComponent<EndGameChestProvider>();

			if (endGameChestProvider == null)
			{
				Prototyping.RG.LogError("DesertEndGameSequence: No EndGameChestProvider component found on level entrance");
				return;
			}

			endGameChest = endGameChestProvider.GetEndGameChest();

			if (endGameChest == null)
			{
				Prototyping.RG.LogError("DesertEndGameSequence: No EndGameChest component found");
				return;
			}

			// Lock index 0 is used both for the goal in front of the lock and for the hover point
			// above it.
			keyGoalInFrontOfLock = endGameChest.GetLockTransform(0);
			this.aboveGoalPosition = endGameChest.GetKeyPositionBeforeEnteringLock(0);
			this.keyInitialPosition = key.transform.position;
			SetupUnlockTransition();
		}

		private void SetupUnlockTransition()
		{
			AddMotherbrainAudioCallback(() => MotherbrainAudio.BossWasKilled(audioPlaybackTransform));
			AddKeyMovesUpFromSlainBossSequence();
			AddPause(PAUSE_DURATION);
			AddKeyMovesTowardDoor();
			AddKeyRotatesTowardsLock();
			AddKeyMovesIntoGoalPosition();
			AddKeyDisappears();

			// The chest opening and the voice line run side by side, so this step lasts as long as
			// the longer of the two.
			ParallelSequence audioAndDoorOpening = new ParallelSequence();
			AddTriggerVOAndWaitForPause(0, audioAndDoorOpening, 1f);

			audioAndDoorOpening.AddSequence(endGameChest.CreateOpenChestSequence());
			AddSequence(audioAndDoorOpening);
		}

		private void AddKeyMovesUpFromSlainBossSequence()
		{
			AddMotherbrainAudioCallback(() => MotherbrainAudio.KeyTransitionStarted(key.transform));
			AddMethodCallback(key.OnSequenceStart);

			// The key rises only when it starts below the hover point. Example: rising from height
			// 2 to 12 covers 10 units, giving 10 × 0.2 = 2 seconds, while a 1-unit rise gives 0.2,
			// which is raised to the 0.5 floor.
			if (keyInitialPosition.y < aboveGoalPosition.y)
			{
				float deltaY = Mathf.Abs(aboveGoalPosition.y - keyInitialPosition.y);
				float duration = Mathf.Max(0.5f, deltaY * KEY_MOVEMENT_SPEED);

				keyInitialPosition.y = aboveGoalPosition.y;

				AddLeenTween(
					LeanTween.moveY(key.gameObject, aboveGoalPosition.y, duration).setEase(LeanTweenType.easeOutSine)
				);
			}
		}

		private void AddKeyMovesTowardDoor()
		{
			AddMotherbrainAudioCallback(() => MotherbrainAudio.KeyTransitionFloatTowardsChest(key.transform));
			// Travel time runs from the raised start to the hover point, with the same 0.5 second
			// floor. The camera highlight starts now, while the sequence is being built, not as a
			// queued step. It is held two seconds longer than the move and angled along the key's
			// line of travel.
			float duration = Mathf.Max(0.5f, (keyInitialPosition - aboveGoalPosition).magnitude * KEY_MOVEMENT_SPEED);
			NonVRCameraHighlight.RunCameraHighlightAndSetAngle(
				aboveGoalPosition,
				duration + 2f,
				Quaternion.LookRotation(keyInitialPosition - aboveGoalPosition, Vector3.up).eulerAngles.y,
				6f);

			AddLeenTween(
				LeanTween.move(key.gameObject, aboveGoalPosition, duration).setEase(LeanTweenType.easeInOutSine)
			);
		}

		private void AddKeyRotatesTowardsLock()
		{
			// Both camera highlights start at build time. They aim 1.5 units below the lock and
			// swing 45 degrees to either side of the lock's yaw.
			NonVRCameraHighlight.RunCameraHighlightAndSetAngle(
				keyGoalInFrontOfLock.position + Vector3.down * 1.5f,
				4f,
				keyGoalInFrontOfLock.rotation.eulerAngles.y - 45f, 
				4f);

			NonVRCameraHighlight.RunCameraHighlightAndSetAngle(
				keyGoalInFrontOfLock.position + Vector3.down * 1.5f,
				8f,
				keyGoalInFrontOfLock.rotation.eulerAngles.y + 45f,
				4f);

			// Turns the key over one second to match the lock's orientation before it slides in.
			AddLeenTween(
				LeanTween.rotate(key.gameObject, keyGoalInFrontOfLock.rotation.eulerAngles, 1.0f).setEase(LeanTweenType.easeOutCubic)
			);
		}

		private void AddKeyMovesIntoGoalPosition()
		{
			AddLeenTween(
				LeanTween.move(key.gameObject, keyGoalInFrontOfLock.position, 2.5f).setEase(LeanTweenType.easeInOutSine)
			);
		}

		private void AddKeyDisappears()
		{
			AddSequence(new LambdaSequenceNode(() =>
			{
				key.OnGoalReached();
			}));
		}

		private void AddLeenTween(LTDescr descr)
		{
			AddSequence(new TweenSequenceNode(descr));
		}
		
		private void AddPause(float seconds)
		{
			AddSequence(new WaitSequenceNode(seconds));
		}

		private void AddMotherbrainAudioCallback(System.Action a)
		{
			// A tween with a near-zero delay wraps the callback, so the callback runs as an
			// ordered step of the sequence rather than at build time.
			AddLeenTween(LeanTween.delayedCall(float.Epsilon, a));
		}

		private void AddTriggerVOAndWaitForPause(int endGameVOSequenceIndex, ParallelSequence seq, float initialDelay = float.Epsilon)
		{
			// This is the length of the voice line chosen for this seed. The play call and a wait
			// of this length both go into seq, so seq cannot finish before the line ends. Example:
			// a 3 s line beside a 2 s chest opening keeps the parallel step running about 3 s.
			float length = MotherbrainAudio.GetEndSequenceVOLengthInSeconds(endGameVOSequenceIndex, randomSeed);
			
			// if the line has no length in audio, don't bother with a pause etc
			if (length <= 0) return; 

			seq.AddSequence(
				new TweenSequenceNode(
					LeanTween.delayedCall(initialDelay, () => MotherbrainAudio.PlayEndSequenceVO(endGameVOSequenceIndex, audioPlaybackTransform, randomSeed)))
				);
			seq.AddSequence(new WaitSequenceNode(length));
		}
		
		/// <summary>
		/// Uses the same near-zero-delay wrapping as the audio callback, here for calls on the key.
		/// </summary>
		private void AddMethodCallback(System.Action a)
		{
			AddLeenTween(LeanTween.delayedCall(float.Epsilon, a));
		}
	}
}
