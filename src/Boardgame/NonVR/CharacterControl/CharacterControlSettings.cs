/*
 * Shared settings asset for non-VR character control. It holds the camera target and miniature
 * that act this turn, the parabola, approach and gamepad tween tuning values, and the active
 * controller with its pending action. The runtime members are assigned by the control system; the
 * tuning fields are edited on the asset.
 */
using Boardgame.NonVR.CameraControl;
using UnityEngine;

namespace Boardgame.NonVR.CharacterControl
{
    [CreateAssetMenu(fileName = "CharacterControlSettings", menuName = "ScriptableObjects/Non VR/Character Control Settings")]
    public class CharacterControlSettings : ScriptableObject
    {
        public CameraTargetBase ThisTurnLocalTarget { get; private set; }
        /// <summary>
        /// Null while no target has been set; otherwise the miniature of the current target.
        /// </summary>
        public BoardPiece.NonVrGrabbableMiniature ThisTurnLocalMiniature => ThisTurnLocalTarget == null
            ? null
            : ThisTurnLocalTarget.miniature;

        public float parabolaHeight = 2.0f;
        public float parabolaSpeed = 2.0f;
        public float parabolaHeightMin = 0.1f;
        public float parabolaSpeedMin = 1f;

        public float actionApproachAngle = -15.0f;
        public float actionApproachHeight = 1.5f;

        public LeanTweenType gamepadPickupAnimType;
        public float gamepadPickupAnimTime = 0.5f;

        public LeanTweenType gamepadPieceMoveAnimType;
        public float gamepadPieceMoveAnimTime = 0.3f;

        public LeanTweenType gamepadPieceCancelMoveAnimType;
        public float gamepadPieceCancelMoveAnimTime = 0.3f;

        public LeanTweenType gamepadPieceDropOnTileAnimType;
        public float gamepadPieceDropOnTileAnimTime = 0.3f;

        public LeanTweenType gamepadSnapAnimType;
        public float gamepadSnapAnimTime = 0.2f;

        /// <summary>
        /// The target must be non-null and carry a miniature, because ResetActionSelect is called
        /// on it without a null check, clearing any action selection left over from the previous
        /// character.
        /// </summary>
        public void SetThisTurnLocalCharacter(CameraTargetBase target)
        {
            ThisTurnLocalTarget = target;
            ThisTurnLocalMiniature.ResetActionSelect();
        }

        /// <summary>
        /// Reads through currentController, so this is only valid once a controller has been
        /// assigned.
        /// </summary>
        public CharacterControlType currentControlType => currentController.ControlType;

        public CharacterSnappingType characterSnappingType { get; set; }

        public BaseCharacterController currentController { get; set; }
        public CharacterAction characterAction { get; set; }
    }
}
