/*
 * After a play-again event resolves, builds a new level sequence and requests a new game with it.
 */
using UnityEngine;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class PlayAgainEventHandler : CustomEventHandler
    {
        private readonly LevelSequenceConfiguration levelSequenceConfiguration;
        private readonly PostGameControllerBase postGameController;

        public PlayAgainEventHandler(LevelSequenceConfiguration levelSequenceConfiguration, PostGameControllerBase postGameController)
        {
            this.levelSequenceConfiguration = levelSequenceConfiguration;
            this.postGameController = postGameController;
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            // The first argument is the seconds since the level loaded, truncated, so 83.7 becomes
            // 83. In PVP this line yields null and the call below replaces it, so
            // GetNewLevelSequence runs once in either mode; outside PVP the game type comes from
            // the post-game controller.
            var newLevelSequence = GameHub.GetGameMode == GameHub.GameMode.PVP ? null : levelSequenceConfiguration.GetNewLevelSequence((int)Time.timeSinceLevelLoad, postGameController.gameType, GameHub.ControlType);
            // In PVP the game type comes from the hub, not from the post-game controller (whose
            // adventure type the PVP level configuration does not hold).
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                newLevelSequence = levelSequenceConfiguration.GetNewLevelSequence((int)Time.timeSinceLevelLoad, GameHub.GameType, GameHub.ControlType);
            }
            eventQueue.SendEventRequest(new SerializableEventStartNewGame(newLevelSequence));
        }
    }
}
