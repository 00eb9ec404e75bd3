/*
 * Keeps GameHub in step across clients before this action reports done. The constructor starts a
 * coroutine that polls the event queue for the game-state bytes stored under randomSeed. The
 * master client serializes its own GameHub into that queue once, and every client, master
 * included, deserializes whatever bytes arrive. IsDone stays false until that deserialize has run.
 */
using System.IO;
using System.Collections;

namespace Boardgame.BoardgameActions
{
    public class BoardGameActionUpdatePlayerHub : BoardgameAction
    {
        readonly GameContext gameContext;
        int randomSeed;
        bool isFinished;

        public BoardGameActionUpdatePlayerHub(GameContext gameContext, int randomSeed)
        {
            this.gameContext = gameContext;
            this.randomSeed = randomSeed;
            isFinished = false;

            // The coroutine is started outside this action's sequence list, so IsDone is the only
            // signal that the sync has finished.
            Prototyping.RG.StartCoroutine(WaitForGameState());
        }

        IEnumerator WaitForGameState()
        {
            bool sentGameState = false;
            var gameStateData = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            while (gameStateData == null)
            {
                // sentGameState stops the master from resending its state every frame while it
                // waits for the data to come back through the queue.
                if (!sentGameState && gameContext.networkController.IsMasterClient)
                {
                    gameContext.serializableEventQueue.SynchronizeGameStateInBoardGameAction(randomSeed, SerializeData());
                    sentGameState = true;
                }
                yield return null;
                gameStateData = gameContext.serializableEventQueue.GetGameStateData(randomSeed);
            }

            // Unpack GameHubState
            GameHub.DeserializeFrom(new BinaryReader(new MemoryStream(gameStateData)));
            
            isFinished = true;
        }

        public byte[] SerializeData()
        {
            MemoryStream ms = new MemoryStream();
            GameHub.SerializeTo(new BinaryWriter(ms));
            return ms.ToArray();
        }

        public override bool IsDone() => isFinished;
    }
}
