/*
 * Spawns each valid piece from the received settings, then recomputes fog of war over the board's
 * tile set and refreshes tile-effect visibility. After that it notifies the AI director and
 * updates enemies-near-exit effects. Spawning comes first, so the new pieces already exist when
 * visibility and those effects are computed. Invalid settings are logged and skipped.
 */
using Boardgame.AIDirector;
using Boardgame.Board;
using Boardgame.SerializableEvents;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionUpdateFogAndSpawn : BoardgameAction
    {
        public BoardgameActionUpdateFogAndSpawn(PieceSpawner pieceSpawner,
            List<PieceSpawnSettings> spawnSettings,
            GameContext gameContext,
            int randomSeed)
        {
            Prototyping.RG.Log("AIDirector2", $"BGA: Trigger FOW with numPieces to spawn ----> {spawnSettings.Count}");

            for (int i = 0; i < spawnSettings.Count; i++)
            {
                if (!spawnSettings[i].IsValid())
                {
                    Prototyping.RG.Log("AIDirector2", $"BGA: SPAWN NOT VALID!! ----> {spawnSettings[i]}");
                    continue;
                }

                pieceSpawner.SpawnNewPiece(spawnSettings[i], null);
            }

            TileSet visibleTiles = gameContext.boardModel.tileSet;

            gameContext.gameStateMachine.RoomSession.FogOfWar.UpdateVisibility(visibleTiles, gameContext.pieceAndTurnController, gameContext.boardModel);
            gameContext.boardModel.UpdateTileEffectsVisibility();

            // The director is notified only after both the spawns and the fog update have been
            // applied.
            gameContext.aiDirector2.OnFogAndSpawnUpdated(gameContext);
            gameContext.pieceAndTurnController.UpdateEnemiesNearExitEffects();
        }
    }
}
