/*
 * Network event for one piece using an ability on a target tile from a given tile. It is sent in
 * turn only, by any client, blocks user input until done, and is refused while a dice throw is
 * pending. The dice result can only be changed through the property on the master client, but
 * deserialization sets it directly, so clients keep whatever value was sent. The event decides
 * whether it costs an action point and builds the matching ability action.
 */
using System;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.PrefabRegistries;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventUseAbility : SerializableEvent
    {
        public IntPoint2D targetTile;
        public DataKeys.AbilityKey abilityKey;
        public IntPoint2D coordToInteractFrom;
        public DiceType overrideDiceType;
        public bool playedFromCard;
        
        /// <summary>
        /// Starts as None until a roll result is written.
        /// </summary>
        private Dice.Outcome diceResult = Dice.Outcome.None;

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

        public Dice.Outcome DiceResult {
            get => diceResult;
            set
            {
                // On other clients a warning is logged and the value is left unchanged.
                if (!gameContext.networkController.IsMasterClient)
                {
                    UnityEngine.Debug.LogWarning("Cannot set diceResult of ability " + abilityKey + ", NOT MASTER CLIENT!");
                    return;
                }
                diceResult = value;
            }
        }

        public SerializableEventUseAbility() : base(Type.Ability)
        {
        }

        public SerializableEventUseAbility(int pieceId, IntPoint2D targetTile, DataKeys.AbilityKey abilityKey, IntPoint2D coordToInteractFrom) : base(Type.Ability, pieceId)
        {
            this.targetTile = targetTile;
            this.abilityKey = abilityKey;
            this.coordToInteractFrom = coordToInteractFrom;
        }

        public override bool CostActionPoint()
        {
            var piece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            var pieceConfig = piece.GetPieceConfig();
            // A critical result is free for pieces whose config sets DontConsumeAPOnCrit.
            // Otherwise the ability's own flag decides, and an ability key that AbilityFactory
            // does not find costs nothing. Example: a crit with that flag returns false even if
            // the ability normally costs a point.
            if (pieceConfig.DontConsumeAPOnCrit && diceResult == Dice.Outcome.Crit) {
                return false;
            }

            if (AbilityFactory.TryGetAbility(abilityKey, out Ability ability))
            {
                return ability.costActionPoint;
            }

            return false;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            // Field order after the base: target x and y, ability key, from x and y, dice result,
            // dice override, then the card flag. That is seven ints and a bool, and ReadFrom
            // mirrors it exactly.
            base.WriteTo(binaryWriter);
            binaryWriter.Write(targetTile.x);
            binaryWriter.Write(targetTile.y);
            binaryWriter.Write((int)abilityKey);
            binaryWriter.Write(coordToInteractFrom.x);
            binaryWriter.Write(coordToInteractFrom.y);
            binaryWriter.Write((int)diceResult);
            binaryWriter.Write((int)overrideDiceType);
            binaryWriter.Write(playedFromCard);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            targetTile.x = binaryReader.ReadInt32();
            targetTile.y = binaryReader.ReadInt32();
            abilityKey = (DataKeys.AbilityKey)binaryReader.ReadInt32();
            coordToInteractFrom.x = binaryReader.ReadInt32();
            coordToInteractFrom.y = binaryReader.ReadInt32();
            // Writes the field directly, skipping the setter's master-client check.
            diceResult = (Dice.Outcome)binaryReader.ReadInt32();
            overrideDiceType = (DiceType) binaryReader.ReadInt32();
            playedFromCard = binaryReader.ReadBoolean();
        }

        public override BoardgameAction CreateBoardgameAction()
        {
            // overrideDiceType and playedFromCard travel on the wire but are not passed to the
            // action here.
            return new BoardgameActionUseAbility(gameContext, pieceId, abilityKey, targetTile, coordToInteractFrom, diceResult, RandomSeed);
        }

        public override string ToString()
        {
            // Reuses the shared builder, cleared first so earlier text is dropped.
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventUseAbility(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", targetTile: ").Append(targetTile);
            stringBuilder.Append(", interactoFrom: ").Append(coordToInteractFrom);
            stringBuilder.Append(", abilityKey: ").Append(abilityKey);
            stringBuilder.Append(", diceResult: ").Append(diceResult);
            return stringBuilder.ToString();
        }
    }
}
