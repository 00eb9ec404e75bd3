/*
 * Pairs a list of serializable events with a float score in public fields, with no behaviour of
 * its own.
 */
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.SerializableEvents;
using Boardgame.Data;
using Boardgame.Board;
using Boardgame.Effects;
using Boardgame.Networking;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities.AI;

namespace Boardgame.BoardEntities.AI {
    public class Plan {
        public SerializableEvent[] serializableEvents;
        public float score;
    }
}
