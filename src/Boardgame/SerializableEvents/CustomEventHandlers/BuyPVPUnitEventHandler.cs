/*
 * Before a PVP unit purchase is answered, gives the spawn settings a new network id from
 * PieceSpawner and sets the event's cost to the piece's PVPBuyCost, or to 0 when ignoreCost is
 * set.
 */
namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class BuyPVPUnitEventHandler : CustomEventHandler
    {
        private readonly IPieceConfigProvider pieceConfigProvider;

        public BuyPVPUnitEventHandler(IPieceConfigProvider pieceConfigProvider)
        {
            this.pieceConfigProvider = pieceConfigProvider;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            SerializableEventBuyPVPUnit evt = (SerializableEventBuyPVPUnit)serializableEvent;
            evt.spawnSettings.SetNetworkId(PieceSpawner.AllocateNetworkIdentifier());

            // The cost is always read from the Elven config type.
            var config = pieceConfigProvider.GetPieceConfig(evt.spawnSettings.boardPieceId, GameConfigType.Elven);
            evt.cost = evt.ignoreCost ? 0 : config.PVPBuyCost;
        }
    }
}
