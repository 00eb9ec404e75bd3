/*
 * Acts in PVP only. Before a turn starts, a downed current piece that can consume a healing potion
 * sends a response event using it on its own tile, and after the turn start resolves a fog update
 * is sent as a response event.
 */
using Boardgame.BoardEntities;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class StartTurnEventHandler : CustomEventHandler
    {
        private readonly PieceAndTurnController pieceAndTurnController;

        public StartTurnEventHandler(GameContext gameContext)
        {
            pieceAndTurnController = gameContext.pieceAndTurnController;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                Piece piece = pieceAndTurnController.CurrentPiece;
                // Because && stops early, TryConsumeAbility runs only for a downed piece, so a
                // standing piece keeps its potion; CurrentPiece must not be null here.
                if (piece.IsDowned() && piece.TryConsumeAbility(DataKeys.AbilityKey.HealingPotion))
                {
                    eventQueue.SendResponseEvent(new SerializableEventUseAbility(piece.networkID, piece.gridPos.min, DataKeys.AbilityKey.HealingPotion, piece.gridPos.min));
                }
            }
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                eventQueue.SendResponseEvent(new SerializableEventUpdateFog());
            }
        }
    }
}
