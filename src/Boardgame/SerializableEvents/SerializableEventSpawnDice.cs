/*
 * Carries a request to spawn a dice for one player as part of an ability use, writes it to a
 * binary stream and reads it back, and turns it into a BoardgameActionSpawnDice. After the base
 * header the layout is the owner's int id, the auto-roll flag, then the whole nested ability
 * event, and ReadFrom must read the same fields in the same order. Both constructors pass -1 to
 * the base where piece-bound events pass a piece id.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventSpawnDice : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return false; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return false; }
        }
        public override bool ValidWhileWaitingForDiceThrow {
            get { return false; }
        }

        private PlayerId ownedByPlayerId;
        private bool autoRoll;

        private SerializableEventUseAbility ability;

        /// <summary>
        /// Leaves every field at its default, so ability is null until ReadFrom runs; WriteTo and
        /// ToString both dereference ability and need ReadFrom first.
        /// </summary>
        public SerializableEventSpawnDice() : base(Type.SpawnDice, -1) {}

        public SerializableEventSpawnDice(PlayerId ownedByPlayer, SerializableEventUseAbility ability, bool autoRoll = false) : base(Type.SpawnDice, -1)
        {
            this.autoRoll = autoRoll;
            this.ownedByPlayerId = ownedByPlayer;
            this.ability = ability;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(ownedByPlayerId.Value);
            binaryWriter.Write(autoRoll);
            // The nested event writes its own base header too, which is what lets ReadFrom rebuild
            // it through the generic Deserialize.
            ability.WriteTo(binaryWriter);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            ownedByPlayerId = new PlayerId(binaryReader.ReadInt32());
            autoRoll = binaryReader.ReadBoolean();
            // If the stream holds some other event type at this point, the cast throws
            // InvalidCastException.
            ability = (SerializableEventUseAbility) Deserialize(binaryReader);
        }

        public override BoardgameAction CreateBoardgameAction() => 
            new BoardgameActionSpawnDice(gameContext, ownedByPlayerId, ability, autoRoll, RandomSeed);

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEvent(type: ").Append(type);
            stringBuilder.Append(", ownedByPlayer: ").Append(ownedByPlayerId);
            stringBuilder.Append(", ability: ").Append(ability.abilityKey);
            stringBuilder.Append(" ==> on tile ").Append(ability.targetTile);
            stringBuilder.Append(", randomSeed: ").Append(RandomSeed);
            return stringBuilder.ToString();
        }
    }
}
