/*
 * Points the non-VR camera at one board position when the step is entered. Enter picks a target
 * from the public flags, turns a tile into a board-local position through the board model, and
 * passes it to NonVRCameraHighlight.SetFixedFocusOnPosition with an optional angle and the
 * distance. On VR platforms it returns at once.
 */
using Boardgame;
using Boardgame.Data;
using UnityEngine;

namespace Onboarding.States
{
    public class CameraLookAtStep : OnboardingStateNode
    {
        public bool useCameraAngle;
        public float cameraAngle;
        public bool lookAtPlayerPiece;
        public bool lookAtSelectedTile;
        public bool lookAtTile;
        public IntPoint2D tile;
        /// <summary>
        /// Passed unchanged to the focus call. It defaults to -1.
        /// </summary>
        public float distance = -1;

        public override string Describe()
        {
            return "Set camera angle and distance, only works in non-VR tutorial but can be added safely even in vr version";
        }

        public override void Enter(OnboardingFSM fsm)
        {
            if( !MotherbrainGlobalVars.IsRunningOnNonVRPlatform )
            {
                return;
            }

            var lookAtPosition = Vector3.zero;
            // Stays NaN unless useCameraAngle is set. It is passed as-is to the focus call.
            float angle = float.NaN;
            // The flags are checked in a fixed order: lookAtTile wins over lookAtSelectedTile,
            // which wins over lookAtPlayerPiece. With none set, Enter returns without touching the
            // camera.
            if( lookAtTile )
            {
                lookAtPosition = fsm.gameContext.boardModel.GetLocalPosForTile( tile );
            }
            else if( lookAtSelectedTile )
            {
                // An unset selection throws instead of aiming at a default position.
                if( fsm.selectedTile == IntPoint2D.Invalid )
                {
                    throw new System.Exception("Cannot look at selectedTile, it is invalid, at step " + fsm.Debug());
                }
                lookAtPosition = fsm.gameContext.boardModel.GetLocalPosForTile( fsm.selectedTile );

            }
            else if( lookAtPlayerPiece )
            {
                var piece = fsm.gameContext.pieceAndTurnController.GetActivePieceForPlayer( PlayerHub.MyPlayerID );
                // With no active piece, lookAtPosition stays Vector3.zero, and the camera still
                // focuses there.
                if (piece != null)
                {
                    lookAtPosition = fsm.gameContext.boardModel.GetLocalPosForTile(piece.gridPos.min);
                }
            }
            else
            {
                return;
            }

            if( useCameraAngle )
            {
                angle = cameraAngle;
            }
            // The focus call is skipped when the game context has no non-VR component.
            if( fsm.gameContext.nonVr != null ) NonVRCameraHighlight.SetFixedFocusOnPosition(lookAtPosition, angle, distance);
            
        }
    }
}
