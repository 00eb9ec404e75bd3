/*
 * Spawns a chosen hero only after all clients share the same spawn tile and rotation. Outside
 * post-game state, the constructor queues a coroutine sequence. The master computes the spawn once
 * (a team spawn point in PVP, otherwise the level entry for the player's slot) and publishes it
 * through the event queue, keyed by randomSeed. Every client, master included, then reads the
 * packet and calls SelectHero. SelectHero spawns the piece, notifies NPCs, registers the piece
 * with the PVP session, tracks the pick, and may reopen character select for the local player. In
 * post-game state no sequence is added, so no hero is spawned.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boardgame.Data;
using Photon.Pun;
using UnityEngine;
using Utils;
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using Photon.Realtime;

using Boardgame.BoardPiece;
using Boardgame.GameplayEffects;
using Boardgame.LevelLoading;
using static Prototyping.RG;
using DataKeys;

namespace Boardgame.BoardgameActions {
    public class BoardGameActionSelectHero : BoardgameAction {
        private PlayerId playerId;
        private int photonId;
        private BoardPieceId hero;
        private readonly Team team;
        private readonly GameContext gameContext;
        private int randomSeed;

        /// <summary>
        /// The PVE path replaces these only while a coordinate is negative, so coordinates given
        /// earlier through DebugSetSpawnCoords are kept.
        /// </summary>
        private int spawnTileX = IntPoint2D.Invalid.x;
        private int spawnTileY = IntPoint2D.Invalid.y;
        /// <summary>
        /// Only the PVE path assigns rotation. In PVP the -1 set here is what gets serialized and
        /// passed to SetFixedRotation.
        /// </summary>
        private float rotation = -1;

        public BoardGameActionSelectHero(GameContext gameContext, PlayerId playerId, BoardPieceId hero, Team team, 
            int photonId, int randomSeed) {
            this.gameContext = gameContext;
            this.randomSeed = randomSeed;
            this.playerId = playerId;
            this.hero = hero;
            this.team = team;
            this.photonId = photonId;
            // we only need to recover the correct game state if the game is still going
            if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState) {
                AddSequence(new CoroutineSequenceNode(WaitForGameState()));
            }
        }

        /// <summary>
        /// This has effect only if called before the master runs SerializeData, because that is
        /// where the spawn fields are read and sent.
        /// </summary>
        public void DebugSetSpawnCoords(int x, int y) {
            spawnTileX = x;
            spawnTileY = y;
        }
        
        public IEnumerator WaitForGameState() {
            bool sentGameState = false;

            byte[] packet = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            while (packet == null) {
                if (!sentGameState && gameContext.networkController.IsMasterClient) {
                    gameContext.serializableEventQueue.SynchronizeGameStateInBoardGameAction(randomSeed, SerializeData());
                    sentGameState = true;
                }
                yield return null; // keep waiting
                packet = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            }

            // The master also reads its own packet, so every client spawns from identical values.
            BinaryReader reader = new BinaryReader(new MemoryStream(packet));
            ReadData(reader);
           
            // all vars are set, we're safe to continue
            SelectHero();
        }

        public byte[] SerializeData() {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // in solo sometimes gridPos is invalid when selecting hero
            // reset player spawn if in PVE with spawn pos invalid or in PVP
            // dont reset if i click the play again btn and spawn in PVE
            var levelSceneRefs = gameContext.levelManager.currentLevelSceneReferences;
            // SerializeData is called only from the master branch of WaitForGameState, so spawn
            // selection runs on the master alone.
            SetSpawnTile(levelSceneRefs);

            // The layout is int32 x, int32 y, then float rotation, 12 bytes in all. ReadData must
            // keep this order.
            writer.Write(spawnTileX);
            writer.Write(spawnTileY);
            writer.Write(rotation);

            return stream.ToArray();
        }

        private void SetSpawnTile(LevelSceneReferences levelSceneRefs) {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP) {
                SetPVPSpawnPoint(levelSceneRefs.levelAssets.GetComponentsInChildren<TeamSpawnPoint>());
            } else {
                SetPVESpawnPoint(levelSceneRefs.levelEntry);
            }
        }

        private void SetPVPSpawnPoint(TeamSpawnPoint[] pvpSpawnPoints) {
            // The loop does not break, so when several points belong to the team the last one
            // wins. If none match, the tile keeps its earlier values.
            for (int i = 0; i < pvpSpawnPoints.Length; i++) {
                if(pvpSpawnPoints[i].team == team) {
                    IntPoint2D tilePos = gameContext.boardModel.GetTileCoordinatesAtLocalPos(pvpSpawnPoints[i].transform.position);
                    tilePos = gameContext.boardModel.TryFindFreeSpawnPoint(new TileRect(tilePos.x, tilePos.y, 1), 999).min;
                    spawnTileX = tilePos.x;
                    spawnTileY = tilePos.y;
                }
            }
        }

        private void SetPVESpawnPoint(BoardPieceLevelEntry.LevelEntries levelEntries) {
            int slot = PlayerHub.GetSlotForPlayer(playerId);
            levelEntries.SetCurrentPlayerSlot(slot); // make sure CurrentPlayerSlot is set when clients select heroes
            
            if (spawnTileX < 0 || spawnTileY < 0) {
                spawnTileX = levelEntries.Tile.x;
                spawnTileY = levelEntries.Tile.y;
            }
            // Rotation always comes from the level entry, even when a preset tile was kept.
            rotation = levelEntries.RotationY;
        }

        public void ReadData(BinaryReader binaryReader) {
            spawnTileX = binaryReader.ReadInt32();
            spawnTileY = binaryReader.ReadInt32();
            rotation = binaryReader.ReadSingle();
        }

        public void SelectHero() {
            // The sent tile goes through TryFindFreeSpawnPoint again here, with int.MaxValue as
            // the second argument. The hero spawns at the min corner of the returned rect.
            TileRect spawnTile = gameContext.boardModel.TryFindFreeSpawnPoint(new TileRect(spawnTileX, spawnTileY), int.MaxValue);

            var settings = new PieceSpawnSettings(hero, team)
                                .SetSpawnTile(spawnTile.min)
                                .SetFixedRotation(rotation)
                                .SetNetworkId(photonId)
                                .SetPlayerId(playerId);

            Piece pieceSpawned = gameContext.pieceSpawner.SpawnNewPiece(settings);
            // NPCs are told about the change only after the new piece exists.
            gameContext.npcController.OnPlayerCountChanged();
            if (GameHub.GetGameMode == GameHub.GameMode.PVP) {
                // The PVP session ties the piece to the player's account id, not to the PlayerId.
                gameContext.gameStateMachine.RoomSession.PvpSession.AddPieceToPlayer(PlayerHub.GetAccountIDForPlayer(playerId), pieceSpawned);
            }

            MotherTracker.TrackPickHero(hero, playerId, pieceSpawned);
            CheckReopenCharacterSelect();
        }

        private void CheckReopenCharacterSelect() {
            // Only the client that owns this pick, and only on VR platforms, may reopen selection
            // for further heroes.
            if (PlayerHub.MyPlayerID == playerId) {
                if (GameHub.GetGameMode == GameHub.GameMode.Multiplayer && !MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                    HandleMultiplayer();
                } else if(GameHub.GetGameMode == GameHub.GameMode.PVP && !MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                    HandlePvP();
                }
            }
        }
        
        private void HandleMultiplayer() {
            // For example, with TwoHeroes and NumHeroesForControlType of 2, a player holding 1
            // hero sees the selection again with spawn index 1.
            if (gameContext.levelManager.GetLevelSequence().controlType == LevelSequence.ControlType.TwoHeroes) {
                int myHeroesCount = gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Count;
                if (myHeroesCount < GameHub.NumHeroesForControlType) {
                    
                    // Reset slot to get default spawn location, this might lead to spawn on top of other pieces
                    var levelEntries = gameContext.levelManager.currentLevelSceneReferences.levelEntry.SetCurrentPlayerSlot(0);
                    // The spawn index equals the number of heroes the player already owns.
                    int spawn = myHeroesCount;
                    gameContext.characterSelectController.ShowCharacterSelect(
                        levelEntries.Tile,
                        levelEntries.RotationY,
                        gameContext.dreadModel.DreadModeId,
                        gameContext.levelManager.currentLevelSceneReferences.LevelSpawnRoot, spawn);
                }
            }
        }
        
        private void HandlePvP() {
            PlayerId slot = PlayerHub.MyPlayerID;
            Team team = PlayerHub.GetPlayerTeam(slot);
            int expectedHeroesCount = PlayerHub.GetExpectedNumberOfPiecesPerPlayerPVP(slot);
            int heroesCount = gameContext.pieceAndTurnController.GetPlayerPieces(slot).Count;
            // A player with no team is skipped. Otherwise selection opens at the team's first
            // starting point with rotation 0.
            if (heroesCount < expectedHeroesCount && team != Team.None) {
                gameContext.characterSelectController.ShowCharacterSelect(gameContext.levelManager.GetStartingPoints(team)[0], 0, -1, gameContext.levelManager.currentLevelSceneReferences.LevelSpawnRoot, heroesCount);
            }
        }
    }
}
