/*
 * Queues the forest key transition when the boss dies. The key rises, pauses, floats above lock 0
 * of the chest and turns down. The chest is then put into its half-opened effect state, and a
 * final node starts the key's goal animation and waits for it. There is no timeline or voice line,
 * and IsDone isn't overridden, so the sequence finishes with its queue. If the key, chest or
 * IEndGameChest is missing, the constructor logs an error and adds no nodes.
 */
using System;
using Prototyping;
using Fidelity.UnityMisc;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.Sequence;

namespace Boardgame.EndGameSequences {
    public class ForestBossKilledSequence : SequentialSequence { 
        private const    string LOG_CAT               = nameof(ForestBossKilledSequence);
        private const    float  PAUSE_DURATION         = 0.8f;
        private const    float  KEY_MOVEMENT_SPEED     = 0.2f;
        private const    float  KEY_HEIGHT_ABOVE_CHEST = 5f;
        private const    int    LOCK_INDEX            = 0;
        /// <summary>
        /// Rotates about z, unlike the Elven sequence's x rotation.
        /// </summary>
        private static readonly Vector3 KEY_ROTATE_DOWN_VECTOR = new Vector3(0, 0, 90);


        /// <summary>
        /// Only keyObject is read from this data here.
        /// </summary>
        private readonly KilledBossData      killedBossData;
        private readonly EndGameKeyObject    key;
        private readonly Transform           audioPlaybackTransform;
        private readonly Vector3             keyFinalPosition;
        private readonly Vector3             keyAboveLock;
        /// <summary>
        /// Kept so the queued lambda can set the chest's effect state when it runs.
        /// </summary>
        private readonly Piece               chestPiece;
        private          Vector3             keyInitialPosition;

        public ForestBossKilledSequence(KilledBossData killedBossData, Piece chest) {
            this.killedBossData          = killedBossData;
            // With the null-conditional, a null killedBossData falls through to the missing-key
            // check below.
            key                          = killedBossData?.keyObject;
            this.chestPiece              = chest; 
            
            if (killedBossData == null || key == null) {
                RG.LogError($"{LOG_CAT}: No key to operate on!");
                return;
            }

            if (chestPiece == null) {
                RG.LogError($"{LOG_CAT}: No chest to operate on");
                return;
            }
            
            audioPlaybackTransform = RG.ActiveCamera.transform;

            var endGameChest = chestPiece.GameObject.GetComponent<IEndGameChest>();
            
            if (endGameChest == null) {
                RG.LogError($"{LOG_CAT}: No {nameof(IEndGameChest)} component found on chest");
                return;
            }

            keyFinalPosition = endGameChest.GetLockPosition(LOCK_INDEX);
            keyAboveLock = endGameChest.GetKeyPositionBeforeEnteringLock(LOCK_INDEX);

            // This reads key.transform; key was checked for null above.
            keyInitialPosition = key.transform.position;

            // Runs only after both lock positions and the key start are known, since the move
            // durations depend on them.
            SetupUnlockTransition();
        }

        void SetupUnlockTransition() {
            AddKeyMovesUpFromSlainBossSequence();
            AddPause(PAUSE_DURATION);
            AddKeyMovesTowardChestSequence();
            AddKeyRotatesDownwardSequence();

            // Runs after the rotation node. ForestEndGameSequence later disables this same state.
            AddSequence(new LambdaSequenceNode(() => {
                chestPiece.EnableEffectState(DataKeys.EffectStateType.ForestEndLevelChestHalfOpened);
            }));
            
            // The last node, so the sequence ends when the key's goal animation stops or times
            // out.
            AddSequence(new OnKeyReachedGoalSequence(key));
        }
        
        void AddKeyRotatesDownwardSequence() {
            AddLeenTween(LeanTween.rotate(key.gameObject, KEY_ROTATE_DOWN_VECTOR, 1.0f).setEase(LeanTweenType.easeOutCubic));
        }
		
        void AddKeyMovesTowardChestSequence() {
            AddMotherbrainAudioCallback(() => MotherbrainAudio.KeyTransitionFloatTowardsChest(key.transform));

            // The duration is distance times 0.2 with a floor of 0.5 s: 5 units give 1 s.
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

                // Moves the start up so the next duration uses the distance from the raised key.
                keyInitialPosition.y = keyAboveLock.y;
                AddLeenTween(LeanTween.moveY(key.gameObject, keyAboveLock.y, height).setEase(LeanTweenType.easeOutSine));

            }
        }

        void AddLeenTween(LTDescr descr) { AddSequence(new TweenSequenceNode(descr)); }
        void AddPause(float seconds) { AddSequence(new WaitSequenceNode(seconds)); }
        void AddMotherbrainAudioCallback(Action a) { AddLeenTween(LeanTween.delayedCall(float.Epsilon, a)); }
        void AddMethodCallback(Action a) { AddLeenTween(LeanTween.delayedCall(float.Epsilon, a)); }

        /// <summary>
        /// Starts the key's goal animation and completes when the key stops animating or the
        /// timeout passes, whichever comes first.
        /// </summary>
        private class OnKeyReachedGoalSequence : SequenceNode {
            private readonly EndGameKeyObject key;
            private readonly float timeoutSeconds;

            private float timeoutTime;
            private bool isDone;
            
            /// <summary>
            /// Defaults to 5 s, so a key that never stops animating can't stall the sequence.
            /// </summary>
            public OnKeyReachedGoalSequence(EndGameKeyObject key, float timeoutSeconds = 5) {
                this.key = key;
                this.timeoutSeconds = timeoutSeconds;
            }

            protected override void OnStarted() {
                // The deadline is taken when the node starts, not when it is constructed.
                timeoutTime = Time.time + timeoutSeconds;
                key.OnGoalReached();
            }

            public override void Tick() {
                // If IsAnimating is already false, the node completes on its first tick.
                if (Time.time > timeoutTime || !key.IsAnimating()) {
                    isDone = true;
                }
            }

            public override bool IsDone() {
                return isDone;
            }
        }
    }
}
