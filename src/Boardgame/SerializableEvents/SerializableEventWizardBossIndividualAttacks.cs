/*
 * Event that starts the wizard boss's individual attacks. It is allowed in turn only, from any
 * client, not while waiting on a dice throw, and it blocks user actions until complete. It has no
 * payload beyond the base, and the action it creates receives only the context and the event's
 * RandomSeed.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventWizardBossIndividualAttacks : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn
        {
            get { return false; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient
        {
            get { return false; }
        }

        public override bool ValidWhileWaitingForDiceThrow
        {
            get { return false; }
        }

        public override bool BlockUserActionsUntilComplete
        {
            get { return true; }
        }

        public override bool IsStartingAction
        {
            get { return true; }
        }

        public SerializableEventWizardBossIndividualAttacks() : base(Type.WizardBossIndividualAttacks)
        {
        }

        public SerializableEventWizardBossIndividualAttacks(int pieceId) : base(Type.WizardBossIndividualAttacks, pieceId)
        {
        }

        public override BoardgameAction CreateBoardgameAction()
        {
            return new BoardgameActionWizardBossIndividualAttacks(gameContext, RandomSeed);
        }
    }
}
