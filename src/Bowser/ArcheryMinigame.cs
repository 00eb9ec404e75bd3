/*
 * Keeps a networked archery scoreboard with arrow counts and scores for four colored bows. Local
 * fire, hit and reset events go out as Photon RPCs through the data component, whose delegates
 * call back into the private handlers here. Only the owning view counts arrows and scores hits;
 * other clients get the totals through OnPhotonSerializeView. A hit's score comes from how far it
 * lands from the target center and how far the shooter stood from a base line. Score popups and
 * reset notifications run on every client, and Tick must be called each frame to advance the
 * popup.
 */
using Photon.Pun;
using System;
using Bowser.Legacy;
using UnityEngine;

namespace Bowser {
    public class ArcheryMinigame : IPunObservable {
        private ArcheryMinigameData data;
        private DebugMenu debugMenu;
        private GameIntegration.MotherbrainBowserTracking tracking;

        public enum BowColor {
            Red,
            Blue,
            Green,
            Yellow,
        }
        public const int BOW_COUNT = 4;
        /// <summary>
        /// Sentinel bow index meaning every bow in reset RPCs. It lies outside 0..3, so it can
        /// never be mistaken for a real bow.
        /// </summary>
        public const int RESET_ALL_BOWS = 1000;
        /// <summary>
        /// Per-bow totals indexed by the BowColor value. The owner changes them directly, and every
        /// other client overwrites them from the Photon stream.
        /// </summary>
        private int[] arrowCount = new int[BOW_COUNT];
        private int[] score = new int[BOW_COUNT];
        public const int ARROW_COUNT_MAXIMUM = 999;

        public event Action onScoreReset;

        public ArcheryMinigame(ArcheryMinigameData data, BowserButtonHandler buttonHandler, GameIntegration.MotherbrainBowserTracking tracking, CameraManager cameraManager) {
            this.data = data;
            this.tracking = tracking;

            // Adds this instance to the proxy's targets, so its OnPhotonSerializeView joins the
            // view's serialization.
            data.photonObservableProxy.AddTarget(this);

            // The data component's RPC methods invoke these delegates, so incoming network
            // messages reach the private handlers below.
            data.onArrowFiredRPC = OnArrowFiredRPC;
            data.onArrowHitTargetRPC = OnArrowHitTargetRPC;
            data.onResetRPC = OnResetRPC;
            data.onShowScorePopupRPC = OnShowScorePopupRPC;

            data.canvas.worldCamera = cameraManager.MainCamera;

            // Broadcasts the all-bows sentinel. Every client runs OnResetRPC, but only the owner
            // clears the counts.
            buttonHandler.RegisterBowserButton(data.resetAllButton, _ =>
                data.photonView.RPC(nameof(data.BowserResetArcheryGameRPC), RpcTarget.All, RESET_ALL_BOWS));

            // Only checks and logs; the data is not reordered. Scoring takes the first ring whose
            // radius exceeds the hit distance, so the radii must ascend.
            float lowestScoreRing = 0f;
            for (int i = 0; i < data.scoreRings.Length; i++) {
                var scoreRing = data.scoreRings[i];
                if (scoreRing.radiusFromCenter < lowestScoreRing) {
                    Debug.LogError($"[ArcheryMinigame] The score ring radiuses must come in ascending order for the scoring to work properly!");
                }
                lowestScoreRing = scoreRing.radiusFromCenter;
            }

            // Same check for the multiplier distances, which are also matched by the first entry
            // that fits.
            float lowestMultiplier = 0f;
            for (int i = 0; i < data.distanceMultipliers.Length; i++) {
                var multiplier = data.distanceMultipliers[i];
                if (multiplier.distanceFromBaseLine < lowestMultiplier) {
                    Debug.LogError($"[ArcheryMinigame] The multiplier line distances must come in ascending order for the scoring to work properly!");
                }
                lowestMultiplier = multiplier.distanceFromBaseLine;
            }

            // Starts with the popup hidden, every counter at zero and the text fields showing
            // those zeros.
            data.scorePopup.Hide();
            ResetAll();
            OnScoreboardChanged();
        }

        void ResetAll() {
            for (int i = 0; i < arrowCount.Length; i++) {
                arrowCount[i] = 0;
                score[i] = 0;
            }
        }

        public void AddDebugging(DebugMenu debugMenu) {
            this.debugMenu = debugMenu;
            string group = GetType().Name;

            // The button lambda captures these locals, so they persist across clicks. Bows cycle
            // 0, 1, 2, 3, 0 while the arrow id keeps rising.
            int debugBowIndex = 0;
            int debugArrowId = 0;
            debugMenu.AddButton(group, "Fire Arrow RPC", () => {
                OnArrowFiredLocally((BowColor)debugBowIndex, debugArrowId);
                debugBowIndex = (debugBowIndex + 1) % BOW_COUNT;
                debugArrowId++;
            });
        }

        /// <summary>
        /// Removes the buttons that AddDebugging registered under the class-name group.
        /// </summary>
        public void Stop() {
            if(debugMenu != null) {
                debugMenu.ClearDebugElementsFrom(GetType().Name);
            }
        }

        public void Tick() {
            if (data.debugDrawScoreLogic) {
                DebugDrawScoreLogic();
            }

            data.scorePopup.Tick();
        }

        public void OnArrowFiredLocally(BowColor color, int arrowId) {
            // Sent to all clients, but only the owner's handler counts the arrow.
            data.photonView.RPC(nameof(data.BowserOnArrowFiredRPC), RpcTarget.All, (int)color, arrowId);
        }

        private static bool IsBowIndexInRange(int bowIndex) {
            return bowIndex >= 0 && bowIndex < BOW_COUNT;
        }

        private void OnArrowFiredRPC(BowColor color, int arrowId) {
            // Non-owners ignore this and wait for serialized totals. A bow index from the network
            // outside 0..3 is dropped, and the count stops at 999.
            if (!data.photonView.IsMine) { return; }
            if (!IsBowIndexInRange((int)color)) { return; }

            if (arrowCount[(int)color] < ARROW_COUNT_MAXIMUM) {
                arrowCount[(int)color]++;
                OnScoreboardChanged();
            }
        }

        public void OnArrowHitTargetLocally(BowColor color, int arrowId, Vector3 hitPosition, Vector3 firingPosition) {
            data.photonView.RPC(nameof(data.BowserOnArrowHitTargetRPC), RpcTarget.All,
                (int)color, arrowId, hitPosition, firingPosition);
        }

        private void OnArrowHitTargetRPC(BowColor color, int arrowId, Vector3 hitPosition, Vector3 firingPosition) {
            if (!data.photonView.IsMine) { return; }
            if (!IsBowIndexInRange((int)color)) { return; }
            // A hit from a bow already at the arrow cap is ignored entirely, so it neither scores
            // nor shows a popup.
            if (arrowCount[(int)color] >= ARROW_COUNT_MAXIMUM) { return; }

            Transform targetCenter = data.targetCenter;

            // Both points are projected onto the plane of the target face. The result is the
            // radial distance from the center, whatever the depth along forward.
            float targetRelativeHitDist = Vector3.Distance(Vector3.ProjectOnPlane(hitPosition, targetCenter.forward),
                Vector3.ProjectOnPlane(targetCenter.position, targetCenter.forward));

            int colorIndex = (int)color;
            int baseScore = 0;

            // The first ring whose radius exceeds the distance wins. With radii 0.1 and 0.3, a hit
            // at 0.2 takes the second ring's score, and a hit at 0.35 matches no ring and scores
            // 0.
            foreach (var scoreRing in data.scoreRings) {
                if (targetRelativeHitDist < scoreRing.radiusFromCenter) {
                    baseScore = scoreRing.score;
                    break;
                }
            }

            int multiplier = 0;
            Transform baseScoreLine = data.baseScoreLine;

            {
                // Flattens the firing point onto the plane normal to the line's up vector.
                // Crossing the unit forward with the offset then gives the perpendicular distance
                // from the base line.
                Vector3 firingPosFlat = Vector3.ProjectOnPlane(firingPosition, baseScoreLine.up);

                float distanceFromBaseScoreLine =
                    Vector3.Cross(baseScoreLine.forward, firingPosFlat - Vector3.ProjectOnPlane(baseScoreLine.position, baseScoreLine.up)).magnitude;

                // Picks the first entry that fits, as for the rings. A shot from beyond the last
                // distance keeps multiplier 0 and scores nothing.
                foreach (var multiplierDef in data.distanceMultipliers) {
                    if (distanceFromBaseScoreLine < multiplierDef.distanceFromBaseLine) {
                        multiplier = multiplierDef.multiplier;
                        break;
                    }
                }
            }

            // Example: base score 5 with multiplier 3 adds 15 to this bow.
            int scoreToAdd = baseScore * multiplier;
            score[colorIndex] += scoreToAdd;

            // The popup and tracking happen only for positive scores. The scoreboard text below is
            // refreshed even for misses.
            if (scoreToAdd > 0) {
                data.photonView.RPC(nameof(data.BowserShowArcheryScorePopupRPC), RpcTarget.All, colorIndex, hitPosition, baseScore, multiplier);

                tracking.OnArrowHitScoreboard(color, baseScore, multiplier);
            }
   
            OnScoreboardChanged();
        }

        /// <summary>
        /// Runs on every client. The score's fraction of the maximum (last ring score times last
        /// multiplier) picks the trigger tier and the popup size. For example, 20 of 100 gives 0.2:
        /// the low trigger fires and the scale sits 20% of the way from minScale to maxScale.
        /// </summary>
        private void OnShowScorePopupRPC(BowColor color, Vector3 hitPosition, int baseScore, int multiplier) {
            if (!IsBowIndexInRange((int)color)) { return; }

            Vector3 posOffset = hitPosition + data.scorePopupOffset;

            int actualScore = baseScore * multiplier;
            int maximumScore = data.scoreRings[data.scoreRings.Length - 1].score *
                                data.distanceMultipliers[data.distanceMultipliers.Length - 1].multiplier;

            float normalAmount = (float)actualScore / maximumScore;

            if (normalAmount < 0.33f) {
                GameIntegration.BowserMotherbrainTriggerHandler.OnLowArrowScore(hitPosition);
            } else if(normalAmount < 0.66f) {
                GameIntegration.BowserMotherbrainTriggerHandler.OnMediumArrowScore(hitPosition);
            } else {
                GameIntegration.BowserMotherbrainTriggerHandler.OnHighArrowScore(hitPosition);
            }

            data.scorePopup.Play($"{multiplier} x {baseScore}", posOffset, Mathf.Lerp(data.minScale, data.maxScale, normalAmount) * Vector3.one, data.bowColors[(int)color]);
        }

        private void OnResetRPC(int bowIndex) {
            // Accepts a real bow index or the all-bows sentinel and drops anything else.
            if (bowIndex != RESET_ALL_BOWS && !IsBowIndexInRange(bowIndex)) { return; }

            if (data.photonView.IsMine) {
                if (bowIndex == RESET_ALL_BOWS) {
                    ResetAll();
                } else {
                    arrowCount[bowIndex] = 0;
                    score[bowIndex] = 0;
                }
                OnScoreboardChanged();
            }

            // The event and trigger fire on every client, not only on the owner that changed the
            // counts.
            onScoreReset?.Invoke();
            GameIntegration.BowserMotherbrainTriggerHandler.OnArcheryMinigameScoreReset(data.resetAllButton.transform.position);
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            // Writes the arrow count and then the score for each bow. The reading branch must
            // consume them in exactly this order and number.
            if (stream.IsWriting) {
                for (int i = 0; i < BOW_COUNT; i++) {
                    stream.SendNext(arrowCount[i]);
                    stream.SendNext(score[i]);
                }
            } else {
                // Refreshes the text only when a received value differs from the local one.
                bool changed = false;
                for (int i = 0; i < BOW_COUNT; ++i) {
                    int newArrowCount = (int)stream.ReceiveNext();
                    int newScore = (int)stream.ReceiveNext();
                    if (newArrowCount != arrowCount[i]) {
                        arrowCount[i] = newArrowCount;
                        changed = true;
                    }

                    if (newScore != score[i]) {
                        score[i] = newScore;
                        changed = true;
                    }

                    if (changed) {
                        OnScoreboardChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites both text fields for all four bows, so both arrays need at least BOW_COUNT
        /// entries.
        /// </summary>
        private void OnScoreboardChanged() {
            for (int i = 0; i < BOW_COUNT; i++) {
                data.arrowCounts[i].text = string.Format("{0}", arrowCount[i]);
                data.scoreCounts[i].text = string.Format("{0}", score[i]);
            }
        }

        /// <summary>
        /// Editor visualization. Ring radii are drawn as alternating white and red segments in four
        /// directions across the target plane. The base line is drawn with one parallel segment per
        /// multiplier distance, offset to its right.
        /// </summary>
        private void DebugDrawScoreLogic() {
            Transform targetCenter = data.targetCenter;

            Debug.DrawRay(targetCenter.position, targetCenter.forward * 0.1f, Color.blue);

            {
                var scoreRings = data.scoreRings;
                Vector3 currentDir = targetCenter.up;
                for (int j = 0; j < 4; j++) {
                    currentDir = Quaternion.AngleAxis(j * 90.0f, targetCenter.forward) * currentDir;

                    Vector3 lastPos = targetCenter.position;
                    float lastRadius = 0f;

                    for (int i = 0; i < scoreRings.Length; i++) {
                        ArcheryMinigameData.ScoreRing scoreRing = scoreRings[i];

                        float length = scoreRing.radiusFromCenter - lastRadius;

                        Debug.DrawRay(lastPos, currentDir * (length), i % 2 == 0 ? Color.white : Color.red);

                        lastPos = targetCenter.position + currentDir * scoreRing.radiusFromCenter;
                        lastRadius = scoreRing.radiusFromCenter;
                    }
                }
            }

            {
                Transform baseScoreLine = data.baseScoreLine;

                float baseLineLength = 10f;

                Debug.DrawRay(baseScoreLine.position - baseScoreLine.forward * (baseLineLength / 2f), baseScoreLine.forward * (baseLineLength), Color.blue);
                

                for(int i = 0; i < data.distanceMultipliers.Length; i++) {
                    Debug.DrawRay(baseScoreLine.position - baseScoreLine.forward * (baseLineLength / 4f) + baseScoreLine.right * data.distanceMultipliers[i].distanceFromBaseLine, baseScoreLine.forward * (baseLineLength / 2f), i % 2 == 0 ? Color.white : Color.red);
                }
            }
        }
    }
}
