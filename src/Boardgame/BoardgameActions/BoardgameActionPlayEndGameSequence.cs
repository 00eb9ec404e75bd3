/*
 * Closes a finished level. Outside brain tests, the constructor awards experience for the current
 * level and deletes the active save before anything plays. It then picks an end-game sequence by
 * game type. Forest, Desert and every other type except Town make the end-game key visible. Each
 * of these adds a sequence built from the key, the first end-level chest piece found, and the
 * random seed. Forest wraps the key with the killed boss id. Town adds no sequence.
 */
using System.Linq;
using static Boardgame.Board.TileEffect;
using UnityEngine;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.EndGameSequences;
using static MotherTracker;

namespace Boardgame.BoardgameActions {

    public class BoardgameActionPlayEndGameSequence : BoardgameAction {

        private const string LOG_CAT = "BoardgameActionPlayEndGameSequence";

        private readonly GameContext gameContext;
        private readonly int randomSeed;
        private readonly DataKeys.BoardPieceId killedBossBoardPieceId;

        public BoardgameActionPlayEndGameSequence(GameContext gameContext, int randomSeed, DataKeys.BoardPieceId killedBossBoardPieceId) {
            if (!MotherbrainGlobalVars.isRunningBrainTests) {
                gameContext.playerDataController.GiveExperienceAfterLevel(gameContext.levelManager.GetCurrentLevelObject());
                SaveGameManager.instance.DeleteActiveSave();
            }
            this.gameContext = gameContext;
            this.randomSeed = randomSeed;
            this.killedBossBoardPieceId = killedBossBoardPieceId;
            // This call must come after the fields are assigned, because the Add methods read
            // randomSeed and killedBossBoardPieceId.
            AddEndGameSequenceForGameType(gameContext.levelManager.GetCurrentGameType());
        }

        private void AddEndGameSequenceForGameType(LevelSequence.GameType currentGameType) {
            if (currentGameType == LevelSequence.GameType.Forest) {
                // The key is made active before the sequence that uses it is created.
                ActivateKeyIfHidden();
                AddForestEndGameSequence();
            }
            else if (currentGameType == LevelSequence.GameType.Desert) {
                ActivateKeyIfHidden();
                AddDesertEndGameSequence();
            } else if (currentGameType == LevelSequence.GameType.Town) {
                //town has no end game sequence.
                return;
            } else {
                // Any game type not named above, including new ones, ends with the elven sequence.
                ActivateKeyIfHidden();
                AddElvenEndGameSequence();
            }
        }

        private void AddElvenEndGameSequence() {
            var endGameKey = EndGameKeyObject.instance;
            Piece endLevelSquest = gameContext.pieceAndTurnController.FindFirstPiece(
                piece => piece.HasPieceType(DataKeys.PieceType.EndLevelChest), PieceAndTurnController.SearchPiece.All);
            AddSequence(new ElvenEndGameSequence(endGameKey, endLevelSquest, randomSeed));
        }
        private void AddForestEndGameSequence() {
            Piece endLevelSquest = gameContext.pieceAndTurnController.FindFirstPiece(
                piece => piece.HasPieceType(DataKeys.PieceType.EndLevelChest), PieceAndTurnController.SearchPiece.All);
            var killedBossData = new KilledBossData(killedBossBoardPieceId, EndGameKeyObject.instance);

            AddSequence(new ForestEndGameSequence(killedBossData, endLevelSquest, randomSeed));
        }
        private void AddDesertEndGameSequence() {
            var endGameKey = EndGameKeyObject.instance;
            Piece endLevelSquest = gameContext.pieceAndTurnController.FindFirstPiece(
                piece => piece.HasPieceType(DataKeys.PieceType.EndLevelChest), PieceAndTurnController.SearchPiece.All);
            AddSequence(new DesertEndGameSequence(endGameKey, endLevelSquest, randomSeed));
        }

        private void ActivateKeyIfHidden() {
            // The key is enabled only when an instance exists and is currently inactive.
            if (EndGameKeyObject.instance != null && !EndGameKeyObject.instance.gameObject.activeSelf) {
                EndGameKeyObject.instance.gameObject.SetActive(true);
            }
        }
    }

}
