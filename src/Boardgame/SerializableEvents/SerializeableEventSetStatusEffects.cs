/*
 * Adds and removes status effects on one piece; the event is sent only by the master client and
 * allowed out of turn. Each added effect has a duration at the same index in overrideDurations, so
 * the two arrays must stay the same length. The change is applied to the piece directly when the
 * action is created, and ExtraEnergy also toggles the card powder gain multiplier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

using System.Linq;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.SerializableEvents
{
    public class SerializeableEventSetStatusEffects : SerializableEvent
    {
        public DataKeys.EffectStateType[] add { get; private set; }

        public DataKeys.EffectStateType[] remove { get; private set; } 

        //how long the effect lasts 
        private int[] overrideDurations;

        public override bool IsAllowedOutOfTurn
        {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient
        {
            get { return true; }
        }
        
        public override bool IsStartingAction
        {
            get { return true; }
        }
        

        public SerializeableEventSetStatusEffects() : base(Type.SetStatusEffects)
        {
        }

        public SerializeableEventSetStatusEffects(int pieceId, DataKeys.EffectStateType[] effectStatesToAdd, DataKeys.EffectStateType[] effectStatesToRemove) : base(Type.SetStatusEffects, pieceId)
        {
            this.add = effectStatesToAdd;
            this.remove = effectStatesToRemove;
            // Without explicit durations, every added effect gets -1, which is passed unchanged to
            // EnableEffectState.
            overrideDurations = new int[add.Length];
            for (int i = 0; i < overrideDurations.Length; i++)
            {
                overrideDurations[i] = -1;
            }
        }

        public SerializeableEventSetStatusEffects(int pieceId, DataKeys.EffectStateType[] effectStatesToAdd, DataKeys.EffectStateType[] effectStatesToRemove, int[] effectStatesToOverrideDurations) : base(Type.SetStatusEffects, pieceId)
        {
            this.add = effectStatesToAdd;
            this.remove = effectStatesToRemove;
            // The durations array is used as given, and its length must match add.
            this.overrideDurations = effectStatesToOverrideDurations;
        }

        public override void WriteTo(BinaryWriter writer)
        {
            base.WriteTo(writer);

            // Wire format: the add count, then an effect and its duration per entry, then the
            // remove count and those effects. Example: two adds and one remove write 2, A, dA, B,
            // dB, 1, C, which is seven ints or 28 bytes after the base.
            writer.Write(add.Length);
            for (int i = 0; i < add.Length; i++)
            {
                writer.Write((int)add[i]);
                writer.Write(overrideDurations[i]);
            }
            writer.Write(remove.Length);
            foreach (var effectStateToRemove in remove)
            {
                writer.Write((int)effectStateToRemove);
            }
        }

        public override void ReadFrom(BinaryReader reader)
        {
            base.ReadFrom(reader);

            var addCount = reader.ReadInt32();
            // Negative counts fail with InvalidDataException; zero gives an empty array.
            if (addCount < 0)
            {
                throw new InvalidDataException("Invalid add count: " + addCount);
            }
            var addList = new List<DataKeys.EffectStateType>();
            var durationList = new List<int>();
            for (int i = 0; i < addCount; i++)
            {
                addList.Add((DataKeys.EffectStateType)reader.ReadInt32());
                // Effect and duration are read as a pair, matching the writer's interleaving.
                durationList.Add(reader.ReadInt32());
            }
            add = addList.ToArray();
            // Both arrays come from parallel lists, so their lengths match after reading.
            overrideDurations = durationList.ToArray();

            var removeCount = reader.ReadInt32();
            if (removeCount < 0)
            {
                throw new InvalidDataException("Invalid remove count: " + removeCount);
            }
            var removeList = new List<DataKeys.EffectStateType>();
            for (int i = 0; i < removeCount; i++)
            {
                removeList.Add((DataKeys.EffectStateType)reader.ReadInt32());
            }
            remove = removeList.ToArray();
        }

        public override BoardgameAction CreateBoardgameAction()
        {

            // Adds run before removes, so an effect listed in both ends up disabled.
            if (gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.All))
            {
                for (int i = 0; i < add.Length; i++)
                {
                    var effectStateType = add[i];
                    // Adding ExtraEnergy turns the gain multiplier on, and removing it turns the
                    // multiplier off.
                    if (effectStateType == DataKeys.EffectStateType.ExtraEnergy)
                    {
                        gameContext.pieceAndTurnController.CardPowder.SetGainMultiplier(true);
                    }
                    // overrideDurations[i] is the duration for add[i].
                    piece.EnableEffectState(effectStateType, overrideDurations[i]);
                }
                    
                foreach (var effectStateType in remove)
                {
                    if (effectStateType == DataKeys.EffectStateType.ExtraEnergy)
                    {
                        gameContext.pieceAndTurnController.CardPowder.SetGainMultiplier(false);
                    }
                    piece.DisableEffectState(effectStateType);
                }
            }
            else
            {
                // A missing piece is an error here, unlike the warning-only lookups in the
                // handlers, and the message lists both effect arrays.
                throw new Exception(
                    $"No piece with pieceId '{pieceId}' exists to Add effects [{string.Join(", ", add)}] or Remove effects [{string.Join(", ",remove)}]"
                    );
            }
        
            return null; //This event doesn't need an action since it changes internal state on the server and clients
        }

        public override string ToString()
        {
            // Lists the effects only, not the durations or the pieceId.
            return $"SerializeableEventSetStatusEffects(add: [{string.Join(", ", add)}], remove: [{string.Join(", ", remove)}])";
        }
    }
}
