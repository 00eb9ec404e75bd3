/*
 * Holds the scene references and tuning for the archery minigame (target rings, distance
 * multipliers, score popup and scoreboard) and turns incoming Photon RPCs into calls on assignable
 * callbacks. Each RPC method receives the bow color as an int, casts it to
 * ArcheryMinigame.BowColor and invokes the matching action only if one has been assigned. An RPC
 * that arrives before a handler has set its action is dropped.
 */
using Bowser.Core;
using Bowser.Legacy;
using System;
using TMPro;
using UnityEngine;
using Photon.Pun;

namespace Bowser
{
    public class ArcheryMinigameData : MonoBehaviour
    {
        public enum HitSoundEffect
        {
            Low,
            Medium,
            High
        }

        [Header("References")]
        public PhotonView photonView;
        public PhotonObservableProxy photonObservableProxy;
        public Canvas canvas;

        [Header("Target & Scoring")]
        public Color[] bowColors = new Color[]
        {
            Color.red,
            Color.blue,
            Color.green,
            Color.yellow
        };
        public float minScale = 0.4f; 
        public float maxScale = 0.8f;
        
        public Transform targetCenter;
        public ScoreRing[] scoreRings;

        /// <summary>
        /// The tooltip's rule is kept by keeping a single transform here: only the base line's
        /// forward direction is stored, and each DistanceMultiplier gives just a distance from it.
        /// </summary>
        [Tooltip("The forward direction of the base score line transform determines the direction of all score lines")]
        public Transform baseScoreLine;
        public DistanceMultiplier[] distanceMultipliers;
        
        [Header("Score Popup")]
        public ScorePopup scorePopup;
        public Vector3 scorePopupOffset;

        [Header("Scoreboard")]
        public BowserButtonData resetAllButton;
        public TextMeshProUGUI[] arrowCounts;
        public TextMeshProUGUI[] scoreCounts;

        [Header("Debug")]
        public bool debugDrawScoreLogic;

        [Serializable]
        public class ScoreRing
        {
            public float radiusFromCenter;
            public int score;
        }

        [Serializable]
        public class DistanceMultiplier
        {
            public float distanceFromBaseLine;
            public int multiplier = 1;
        }

        /// <summary>
        /// These actions are assigned by whatever drives the minigame. The RPC methods below only
        /// forward to them, so an action left null turns its RPC into a no-op.
        /// </summary>
        public Action<ArcheryMinigame.BowColor, int> onArrowFiredRPC;
        public Action<ArcheryMinigame.BowColor, int, Vector3, Vector3> onArrowHitTargetRPC;
        public Action<int> onResetRPC;
        public Action<ArcheryMinigame.BowColor, Vector3, int, int> onShowScorePopupRPC;

        /// <summary>
        /// PUN sends the bow color as an int. It is cast back to ArcheryMinigame.BowColor without a
        /// range check, so both ends must agree on the enum's values.
        /// </summary>
        [PunRPC]
        public void BowserOnArrowFiredRPC(int playerColor, int arrowId) => onArrowFiredRPC?.Invoke((ArcheryMinigame.BowColor)playerColor, arrowId);

        [PunRPC]
        public void BowserOnArrowHitTargetRPC(int playerColor, int arrowId, Vector3 hitPosition, Vector3 firingPosition) => onArrowHitTargetRPC?.Invoke((ArcheryMinigame.BowColor)playerColor, arrowId, hitPosition, firingPosition);

        /// <summary>
        /// The single int is passed through unchanged, and its meaning is decided by whichever
        /// handler assigns onResetRPC.
        /// </summary>
        [PunRPC]
        public void BowserResetArcheryGameRPC(int playerTargets) => onResetRPC?.Invoke(playerTargets);

        [PunRPC]
        public void BowserShowArcheryScorePopupRPC(int playerColor, Vector3 hitPosition, int baseScore, int multiplier) => onShowScorePopupRPC?.Invoke((ArcheryMinigame.BowColor)playerColor, hitPosition, baseScore, multiplier);

    }
}
