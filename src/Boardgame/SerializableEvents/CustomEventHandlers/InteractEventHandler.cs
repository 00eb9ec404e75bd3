/*
 * Before an interact event's response, decides whether the interaction should end the level and
 * whether the interacting player consumes a pickup. After the response it requests the level end
 * if needed. The decision travels between the two hooks in the sendEndLevel field, so the hooks
 * must run as a before/after pair for the same event, with no other interact event in between.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Prototyping;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class InteractEventHandler : CustomEventHandler
    {
        private readonly PieceAndTurnController pieceAndTurnController;
        
        private bool sendEndLevel = false;
        
        public InteractEventHandler(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
        }
        
        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            // Reset first so a previous interaction's decision never carries over, including when
            // the piece lookup below fails.
            sendEndLevel = false;

            SerializableEventInteract serializableEventInteract = (SerializableEventInteract)serializableEvent;

            Piece piece;
            if (!pieceAndTurnController.TryGetPiece(serializableEventInteract.pieceId, out piece, PieceAndTurnController.SearchPiece.All))
            {
                RG.LogWarn("Piece " + serializableEventInteract.pieceId + " not found. Cant interact.");
                return;
            }

            Piece targetPiece = pieceAndTurnController.FindPieceWithPosition(serializableEventInteract.targetTile, PieceAndTurnController.SearchPiece.All);
            var interactable = targetPiece.GetInteractable();
            if (interactable != null)
            {
                var isLocked = targetPiece.HasEffectState(DataKeys.EffectStateType.Locked);
                if (isLocked){
                    var interactor =  piece;
                    var isPlayer = interactor.IsPlayer();
                    var defeatAll =  targetPiece.HasEffectState(DataKeys.EffectStateType.DefeatNearbyEnemiesExit);
                    var hasKey = interactor.HasEffectState(DataKeys.EffectStateType.Key);
                    
                    // A locked target opens only for a player interactor holding a Key, and only
                    // when the target lacks DefeatNearbyEnemiesExit; anything else marks the
                    // interaction invalid. Example: a player with a Key at a locked level exit
                    // without that state sets sendEndLevel.
                    if (!(isPlayer & hasKey && !defeatAll)){
                        
                        serializableEventInteract.isValidInteraction = false;
                    }else
                    {
                        if (interactable.type == Interactable.Type.LevelExit){
                            sendEndLevel = true;
                        }
                    }
                }
                
                // An unlocked level exit always ends the level.
                if (interactable.type == Interactable.Type.LevelExit && !isLocked) {  
                    sendEndLevel = true;
                }
            }

            IntPoint2D coordToInteractFrom = serializableEventInteract.coordToInteractFrom;
            // consume pickup
            if (piece.IsPlayer() && pieceAndTurnController.HasPickupAtPosition(coordToInteractFrom))
            {
                // The pickup sits on the tile the player interacts from, not on the target tile.
                eventQueue.SendResponseEvent(SerializableEvent.CreatePickup(serializableEvent.pieceId, coordToInteractFrom, true));
            }
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if(sendEndLevel)
                eventQueue.SendEventRequest(new SerializableEventEndLevel());
        }
    }
}
