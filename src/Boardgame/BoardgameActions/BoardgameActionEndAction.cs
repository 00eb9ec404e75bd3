/*
 * Wraps up one piece's action. It signals that the action ended, then, if the piece still exists
 * and has a game object, restores a player's facing and handles the PVP turn timer. On the local
 * turn it also queues highlight and camera refreshes. When the piece is missing, only the
 * end-of-action signal runs.
 */
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionEndAction : BoardgameAction
    {
        readonly int pieceId;
        public BoardgameActionEndAction(GameContext gameContext, int pieceId, int randomSeed)
        {
            // This is fired before the piece lookup, so it runs even when the piece is gone.
            gameContext.pieceAndTurnController.InvokeOnActionEnded();
            this.pieceId = pieceId;
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece))
                return;

            if (piece.IsPlayer()) {
                gameContext.cancelMoveController.UpdatePlayerPeiceOrientation(piece);
            }

            if (piece.GameObject == null) {
                return;
            }
            // With no time left, the local turn ends now; otherwise the timer restarts from the
            // remaining time.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                if (gameContext.turnTimerController.TimeLeft <= 0)
                    gameContext.pieceAndTurnController.EndLocalPlayerTurn();
                else
                    gameContext.turnTimerController.StartTimer(gameContext.turnTimerController.TimeLeft);
            }
            
            if (gameContext.pieceAndTurnController.IsMyTurn())
            {
                // The highlight and camera work is deferred until the sequence plays.
                AddSequence(new LambdaSequenceNode(() =>
                {
                    // add check only if on nonvr platform
                    bool allowOutlineHighlight = true;
                    if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                        // On non-VR, outlines are left untouched while the user is in the middle
                        // of using a card.
                        allowOutlineHighlight = gameContext.nonVr.settings.CurrentUserAction != NonVR.UserActionType.UseCard;
                    }
                    if(allowOutlineHighlight) 
                    {
                        TileHighlightController.Instance.UpdatePlayerMoveOutline(piece);
                        TileHighlightController.Instance.UpdateNPCInteractOutline();
                        TileHighlightController.Instance.UpdateElvenKingShockwaveHighLight();
                    }

                    if (CameraMoveAndScaleControl.autoTeleportationEnabled)
                    {
                        CameraMoveAndScaleControl.instance.AutoTeleportAvatar();
                    }
                }));
            }

            // Both early returns above skip this step.
            gameContext.pieceAndTurnController.UpdateEnemiesNearExitEffects();
        }
    }
}
