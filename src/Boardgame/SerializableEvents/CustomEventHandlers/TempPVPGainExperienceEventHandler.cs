/*
 * Before a PVP game-over is answered, grants 100 experience through the progression service when
 * the winning team is the local player's team; otherwise nothing happens.
 */
using Boardgame.PVP.Progression;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class TempPVPGainExperienceEventHandler : CustomEventHandler
    {
        private IProgressionService progressionService;

        public TempPVPGainExperienceEventHandler(IProgressionService progressionService)
        {
            this.progressionService = progressionService;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            var evt = (SerializableEventPVPGameOver)serializableEvent;
            if(evt.WinningTeam == PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID))
            {
                // The result of TryAddExperience is ignored.
                progressionService.TryAddExperience(new Experience(100), null, null);
            }
        }
    }
}
