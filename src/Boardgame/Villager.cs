/*
 * Defines the villager NPC: a state that adds only the villager's piece type to NPCState, an NPC
 * component that plays villager audio on cancel, on finalize and when first revealed, and a
 * client-side interaction state holding one text variant.
 */
using Boardgame;
using DataKeys;
using Boardgame.BoardEntities;
using Boardgame.Data;
using System.IO;
using Utils;


namespace Boardgame
{
    using global::Utils;

    public class VillagerState : NPCState
    {
        public BoardPieceId type;

        public VillagerState() : base()
        {
            type = BoardPieceId.None;
        }

        /// <summary>
        /// Writes only the type as an int; DeserializeFromCustom reads it back.
        /// </summary>
        protected override void SerializeToCustom(GameStateBinaryWriter writer)
        {
            writer.Write((int)type);
        }

        protected override void DeserializeFromCustom(BinaryReader reader)
        {
            type = (BoardPieceId)reader.ReadInt32();
        }
    }

    public class Villager : NPC
    {
        private readonly VillagerState villagerState = new VillagerState();

        public override NPCState GetNPCState()
        {
            return villagerState;
        }

        /// <summary>
        /// call to set up any component-specific objects from piece
        /// </summary>
        public override void InitCustom(Boardgame.BoardEntities.Piece piece, GameContext gameContext)
        {
            // The type is copied from the piece so the audio calls can choose sounds by villager
            // type.
            villagerState.type = piece.boardPieceId;
        }

        public override void OnInteractionCancelled()
        {
            if (MyPiece.GameObject != null)
            {
                MotherbrainAudio.OnVillagerCancelInteraction(MyPiece.GameObject.transform, villagerState.type);
            }
        }

        public override void OnInteractionFinalized()
        {
            // With CanInteract false, desktop button selection and StartInteractionWithClosestNPC
            // skip this villager. Cancelling leaves it interactable.
            CanInteract = false;

            if (MyPiece.GameObject != null)
            {
                MotherbrainAudio.OnVillagerFinalizeInteraction(MyPiece.GameObject.transform, villagerState.type);
            }
        }

        protected override void OnFogOfWarHiddenCustom() { }

        protected override void OnFogOfWarRevealCustom()
        {
            // The reveal sound plays only while hasBeenFound is false and the piece has a
            // GameObject.
            if (!villagerState.hasBeenFound && MyPiece.GameObject != null) 
            {
                MotherbrainAudio.OnVillagerRevealed(MyPiece.GameObject.transform, villagerState.type);
            }
        }
    }

    // Client side state info for interacting with a NPC
    public class VillagerInteractionState : IGameStateSerializable
    {
        public int textVariant;

        public VillagerInteractionState()
        {
            ClearState();
        }

        public void ClearState()
        {
            // -1 means no variant has been chosen, and that value is what gets serialized until
            // one is set.
            textVariant = -1;
        }

        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write(textVariant);
        }
    }
}
