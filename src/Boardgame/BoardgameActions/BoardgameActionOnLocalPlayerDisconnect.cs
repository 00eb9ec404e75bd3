/*
 * Handles the local client leaving a room. The constructor immediately resets the UI, pieces,
 * player slots, voice, dice roll, NPC state, HUD and team chat, with the event queue cleared and
 * paused. It then queues a coroutine that fades out, unloads the level and leaves the Photon room.
 * After that, the coroutine goes either to the reconnect state or back to the lobby, and finally
 * clears and unpauses the queue. The action completes only when that whole callback chain has
 * finished.
 */
using System.Collections;
using Boardgame.Networking;
using Boardgame.Sequence;
using Photon.Pun;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionOnLocalPlayerDisconnect : BoardgameAction
    {
        public enum DisconnectContext
        {
            ReconnectState,
            MenuState
        }
        
        private readonly GameContext gameContext;
        
        public BoardgameActionOnLocalPlayerDisconnect(GameContext gameContext, DisconnectContext context)
        {
            this.gameContext = gameContext;
            
            gameContext.gameUi.OnLeftRoom();
            GameUI.HideAndResetHandTurnIndicator();

            // Paused here so no queued event runs during teardown. Execution is re-enabled only at
            // the end of DoTransition, after a second clear.
            SerializableEventQueue.ClearEventQueue();
            SerializableEventQueue.GetInstance().PauseExecution = true;

            gameContext.pieceAndTurnController.OnLeftRoom();
            // Player slots are reset to an empty hub of MaxSlot size.
            PlayerHub.Init(PlayerHub.MaxSlot);

            gameContext.voiceSettings.DestroyAllPhotonVoice();
            
            if (gameContext.diceRollingController.WaitingForDiceRoll)
            {
                gameContext.diceRollingController.CancelDiceRoll(false);
            }

            gameContext.npcController.OnLocalPlayerDisconnects();
            

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameContext.gameStateMachine.hudController?.OnLocalPlayerDisconnects();
            }

            // put hands back 
            if (GameHub.GetGameMode == GameHub.GameMode.PVP &&
                gameContext.gameStateMachine.voiceSettings.IsPlayerInTeamChat())
            {
                // also need to go to the default channel
                gameContext.voiceSettings.GoToDefaultChatRoom();
                GameUI.ShowTeamChatInfo(false);
                gameContext.avatarController.ShowHands(true);
            }
            


            AddSequence(new CoroutineSequenceNode(DoTransition(context)));
        }

        private IEnumerator DoTransition(DisconnectContext context)
        {
            bool isFinished = false;
            // Three steps are chained through callbacks: a 0.2-second fade-out, then the level
            // unload, then leaving the room and switching state. The loop below polls isFinished
            // once per frame so the sequence waits for the entire chain.
            gameContext.cameraFadeController.FadeOut(() =>
            {
                gameContext.levelManager.UnloadLevel("", () =>
                {
                    PhotonNetwork.LeaveRoom(true);


                    if (context == DisconnectContext.ReconnectState)
                    {
                        gameContext.gameStateMachine.GoToReconnectState();
                    }

                    if (context == DisconnectContext.MenuState)
                    {
                        // Only the lobby path fades back in here.
                        gameContext.cameraFadeController.FadeIn(0.2f);
                        gameContext.gameStateMachine.GoBackToLobby();
                    }

                    gameContext.avatarController.OnLeftRoom();

                    // The queue is cleared again before unpausing, so events buffered during the
                    // transition are dropped rather than run.
                    SerializableEventQueue.ClearEventQueue();
                    SerializableEventQueue.GetInstance().PauseExecution = false;

                    isFinished = true;
                });
            }, 0.2f);

            while (!isFinished)
                yield return null;
        }
    }
}
