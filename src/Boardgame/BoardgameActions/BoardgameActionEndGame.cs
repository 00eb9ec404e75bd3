/*
 * Ends the game. It records analytics and the session end time right away. It then queues an
 * optional desert boss hint and a 5 s pause. Last comes a coroutine that fades the camera out,
 * hands control to the state machine's EndGame, and fades back in. The hint plays only on a loss
 * in a desert boss level whose boss has not yet been revealed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.NonVR;
using Boardgame.Sequence;
using DataKeys;
using Photon.Realtime;
using PlayFab.ClientModels;
using Prototyping;
using Utils;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionEndGame : BoardgameAction
    {
        readonly GameContext gameContext;
        GameStateMachine gameStateMachine;
        bool gameWasWon;
        
        /// <summary>
        /// This is the pause, in seconds, before the fade-out begins.
        /// </summary>
        float waitTime = 5;

        public BoardgameActionEndGame(GameContext gameContext, GameStateMachine gameStateMachine, bool gameWasWon, int randomSeed)
        {
            this.gameContext = gameContext;
            this.gameStateMachine = gameStateMachine;
            this.gameWasWon = gameWasWon;
            RG.Log("BoardgameActionEndGame - execute EndGame");
            
            // The tracked outcome follows the controller's GameOver flag, not gameWasWon.
            var endOfGameContext = gameContext.pieceAndTurnController.GameOver ? MotherTracker.EndOfGameContext.Defeated : MotherTracker.EndOfGameContext.Victory;
            MotherTracker.TrackEndOfLevel(endOfGameContext);
            MotherTracker.TrackEndOfGame(
                gameContext.pieceAndTurnController.GetDeadPlayerPieces().Count,
                gameContext.pieceAndTurnController.GetPlayerPieces().Count,
                endOfGameContext,
                DisconnectCause.None);

            // Stores seconds since startup, truncated to an int.
            gameContext.playerDataController.playSessionData.endTime = (int)UnityEngine.Time.time;

            if (ShouldPlayDesertBossHintSequence())
            {
                AddSequence(
                    WizardBossBehaviour.DesertBossHint(
                        gameContext.pieceAndTurnController, 
                        gameContext.boardModel,
                        Rnd.Factory(randomSeed)));
            }
            AddSequence(new WaitSequenceNode(waitTime));
            AddSequence(new CoroutineSequenceNode(WaitThenEndGame()));
        }

        IEnumerator WaitThenEndGame()
        {
            // The fade-out callback clears this flag. The loop yields one frame at a time until
            // then, so EndGame does not run before the fade-out has reported completion.
            bool fadingOut = true;
            gameContext.cameraFadeController.FadeOut(() => { fadingOut = false;}, 0.4f);
            
            while (fadingOut)
            {
                yield return null;
            }
            // The state machine receives the stored result, and its completion callback is empty.
            gameStateMachine.EndGame(gameWasWon, () => { });
            gameContext.cameraFadeController.FadeIn(0.4f);
        }

        bool ShouldPlayDesertBossHintSequence()
        {
            if (gameWasWon)
            {
                return false;
            }
            return gameContext.levelManager.GetCurrentGameType() == LevelSequence.GameType.Desert && gameContext.levelManager.IsBossLevel() && !HasRevealedDesertBoss();
        }
        
        /// <summary>
        /// The boss counts as revealed when any piece, in or out of the turn queue, is the
        /// WizardBoss and lacks the Invisible state.
        /// </summary>
        bool HasRevealedDesertBoss()
        {
            return gameContext.pieceAndTurnController.FindFirstPiece(
                piece => piece.boardPieceId == BoardPieceId.WizardBoss && !piece.HasEffectState(EffectStateType.Invisible),
                PieceAndTurnController.SearchPiece.All) != null;
        }
    }
}
