/*
 * Asks the AI director to predict the spawns caused by a visibility change, seeded by randomSeed.
 * With no spawns, every client updates fog at once. Otherwise only the master client assigns
 * network ids and sends a response event carrying the spawn settings, and this action does no fog
 * update itself.
 */
using Boardgame.AIDirector;
using Boardgame.Board;
using Boardgame.SerializableEvents;


namespace Boardgame.BoardgameActions
{
    public class BoardgameActionUpdateFog : BoardgameAction
    {
        readonly GameContext gameContext;

        public BoardgameActionUpdateFog(GameContext gameContext, int randomSeed)
        {
            this.gameContext = gameContext;
            
            var predictedPieceSettings = gameContext.aiDirector2.PredictVisibilityUpdated(global::Utils.Rnd.Factory(randomSeed), gameContext.pieceAndTurnController);

            Prototyping.RG.Log("FOW", $"UpdateFog got number of new spawns: <color=orange>{predictedPieceSettings.Count}</color>, with randomSeed: {randomSeed}");

            if (predictedPieceSettings.Count == 0)
            {
                UpdateFogOfWarImmediately(gameContext, gameContext.boardModel);
            }
            else
            {
                if (gameContext.networkController.IsMasterClient)
                {
                    for (int i = 0; i < predictedPieceSettings.Count; i++)
                    {
                        // Ids are allocated only on the master, so every client gets the same ids
                        // inside the event.
                        int spawnNetworkId = gameContext.networkController.AllocateNetworkID();
                        predictedPieceSettings[i].SetNetworkId(spawnNetworkId);
                    }

                    var serializableEvent = new SerializableEventUpdateFogAndSpawn(predictedPieceSettings);
                    gameContext.serializableEventQueue.SendResponseEvent(serializableEvent);
                }
            }
        }

        /// <summary>
        /// Treats the board's whole tileSet as the visible set, then refreshes tile-effect
        /// visibility after the fog has been recomputed.
        /// </summary>
        public static void UpdateFogOfWarImmediately(GameContext gameContext, BoardModel boardModel)
        {
            TileSet visibleTiles = boardModel.tileSet;

            gameContext.gameStateMachine.RoomSession.FogOfWar.UpdateVisibility(visibleTiles, gameContext.pieceAndTurnController, boardModel);
            gameContext.boardModel.UpdateTileEffectsVisibility();
        }
    }
}
