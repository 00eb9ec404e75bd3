/*
 * Plays a player's move of a piece to a target tile. NPC buttons are disabled at once. A drop
 * sound and a snap to the target rect's world center are then queued. Unconfirmed moves show
 * cancel controls and queue nothing more. Confirmed moves reset the cancel controller, queue the
 * board position update and a step that may append a panic sequence, and in PVP track the move and
 * stop the turn timer.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.BoardPieceBehaviourHelpers;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using Photon.Pun;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionPlayerPieceMove : BoardgameAction {
        private GameObject gameObject;
        private Piece piece;

        public BoardgameActionPlayerPieceMove(GameContext gameContext, int pieceId, IntPoint2D targetTile, bool isComfirmed, int randomSeed) {
            piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            gameObject = piece.GameObject;
            TileRect moveRect = piece.gridPos.GetMoveTo(targetTile);

            gameContext.npcController.DisableNPCInteractionButtons();

            AddSequence(new LambdaSequenceNode(() => {
                MotherbrainAudio.OnPieceDropped(piece, randomSeed);
            }));

            BaseCancelMoveController cancelController = gameContext.cancelMoveController;
            if (!isComfirmed) {
                PlayerId ownerPlayerId;
                // If the owner lookup fails, isLocalPiece is false and ownerPlayerId keeps its
                // default value.
                bool isLocalPiece = gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceId, out ownerPlayerId) && ownerPlayerId.Value == PhotonNetwork.LocalPlayer.ActorNumber;
                cancelController.ShowCancelControls(moveRect, piece.gridPos, ownerPlayerId, isLocalPiece);
            }

            // The snap is queued in both cases, so an unconfirmed move still shows the piece at
            // the target while cancel controls are up.
            AddSequence(SnapToWorldSequenceNode.Create(gameObject, moveRect.GetWorldCenter(gameContext.boardModel)));

            if (isComfirmed) {
                // The cancel controller is reset at construction, not when the sequence plays.
                cancelController.Reset();
                AddSequence(new UpdatePiecePositionSequence(pieceId, moveRect.min, randomSeed, gameContext));
                // The panic check runs only when this step plays, after the position-update step
                // queued just before it. Any panic sequence it returns is added from inside the
                // running sequence.
                AddSequence(new LambdaSequenceNode(() => {
                    ISequenceNode panickSequence = PanicHelper.CreatePanickingPiecesSequenceIfMovedPlayerIsFearless(gameContext, piece, randomSeed, gameContext.pieceAndTurnController, gameContext.boardModel);
                    if (panickSequence != null) {
                        AddSequence(panickSequence);
                    }
                }));
                if (GameHub.GetGameMode == GameHub.GameMode.PVP) {
                    MotherTracker.TrackPlayerPieceMove(piece, targetTile);
                    gameContext.turnTimerController.StopTimer(false);
                }
            }
        }
    }
}
