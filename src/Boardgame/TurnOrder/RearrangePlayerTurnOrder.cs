namespace Boardgame.TurnOrder
{
    using System.Collections.Generic;
    using Boardgame.SerializableEvents;
    using Boardgame.BoardEntities;

    /// <summary>
    /// Handles updating player turn order when a player becomes downed.
    /// </summary>
    public class RearrangePlayerTurnOrder
    {
        /// <summary>
        /// Indicates whether the turn order was rearranged or not.
        /// </summary>
        public bool updateNeeded { get; private set; } = false;

        /// <summary>
        /// Set only when updateNeeded is true; otherwise it stays null.
        /// </summary>
        public int[] newTurnOrder;

        public RearrangePlayerTurnOrder(ITurnQueue turnQueue)
        {
            // Get current player pieces in the order they were during connection.
            var originalParty = turnQueue.GetPlayerPieces();
            // The unsorted copy keeps the current queue order, which is compared against the new
            // order below.
            var originalPartyCopy = new List<Piece>(originalParty);
            // This comparer never returns 0 and so is inconsistent for equal spawn indices. Their
            // relative order after sorting is not defined.
            originalParty.Sort((piece1, piece2) => piece1.PlayerSpawnedIndex > piece2.PlayerSpawnedIndex ? 1 : -1);

            // Living players keep spawn order and downed players are appended after them, also in
            // spawn order. For example, spawn order A, B, C with B downed gives A, C, B.
            var reorderedPartyWithDowned = new List<int>();
            var listOfDownedPlayers = new List<int>();

            for (int i = 0; i < originalParty.Count; i++)
            {
                if (originalParty[i].HasEffectState(DataKeys.EffectStateType.Downed))
                {
                    listOfDownedPlayers.Add(originalParty[i].networkID);
                }
                else
                {
                    reorderedPartyWithDowned.Add(originalParty[i].networkID);
                }
            }

            for (int i = 0; i < listOfDownedPlayers.Count; i++)
            {
                reorderedPartyWithDowned.Add(listOfDownedPlayers[i]);
            }

            for (int i = 0; i < reorderedPartyWithDowned.Count; i++)
            {
                // The loop compares index by index against the current order. Any mismatch means a
                // reorder event is needed.
                if (originalPartyCopy[i].networkID != reorderedPartyWithDowned[i])
                {
                    updateNeeded = true;
                    break;
                }
            }

            if (updateNeeded)
            {
                newTurnOrder = reorderedPartyWithDowned.ToArray();
            }
        }

        /// <summary>
        /// Create the correct serializable event to rearrange the turn order.
        /// </summary>
        public SerializableEventReorderTurnQueue GetSerializableEvent()
        {
            // Returns null when the order is unchanged, so callers must check for null before
            // sending.
            if (!updateNeeded)
            {
                return null;
            }

            return new SerializableEventReorderTurnQueue(-1, newTurnOrder);
        }
    }
}
