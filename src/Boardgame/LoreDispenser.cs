/*
 * Adds the lore dispenser NPC. Its saved state extends the shared NPC state with the piece type.
 * InitCustom copies that type from the board piece, and every audio call here passes it along.
 */
using Boardgame;
using Boardgame.BoardEntities;
using DataKeys;

namespace Boardgame
{
    public class LoreDispenserState : NPCState
    {
        /// <summary>
        /// Holds BoardPieceId.None until InitCustom copies the type from the board piece.
        /// </summary>
        public BoardPieceId type;

        public LoreDispenserState() : base()
        {
            type = BoardPieceId.None;
        }

        /// <summary>
        /// This is written as one int after the base NPC fields, so DeserializeFromCustom must read
        /// exactly one Int32.
        /// </summary>
        protected override void SerializeToCustom(GameStateBinaryWriter writer)
        {
            writer.Write((int)type);
        }

        protected override void DeserializeFromCustom(System.IO.BinaryReader reader)
        {
            type = (BoardPieceId)reader.ReadInt32();
        }
    }

    public class LoreDispenser : NPC
    {
        private readonly LoreDispenserState loreDispenserState = new LoreDispenserState();

        public override NPCState GetNPCState()
        {
            return loreDispenserState;
        }

        public override void InitCustom(Piece piece, GameContext gameContext)
        {
            loreDispenserState.type = piece.boardPieceId;
        }

        public override void OnInteractionCancelled()
        {
            if (MyPiece.GameObject != null)
            {
                MotherbrainAudio.OnLoreDispenserCancelInteraction(MyPiece.GameObject.transform, loreDispenserState.type);
            }
        }
        public override void OnInteractionFinalized()
        {
            // Sets the piece's interacted visual flag. GetInteractionTiles then returns null and
            // SetInteractionButtonActive keeps the button hidden.
            CanInteract = false;

            if (MyPiece.GameObject != null)
            {
                MotherbrainAudio.OnLoreDispenserCancelInteraction(MyPiece.GameObject.transform, loreDispenserState.type);
            }
        }

        protected override void OnFogOfWarHiddenCustom() { }

        protected override void OnFogOfWarRevealCustom()
        {
            // The base OnFogOfWarReveal calls this before it sets hasBeenFound, so the reveal
            // sound plays only on the first reveal.
            if(!loreDispenserState.hasBeenFound && MyPiece.GameObject != null)
            {
                MotherbrainAudio.OnLoreDispenserRevealed(MyPiece.GameObject.transform, loreDispenserState.type);
            }
        }
    }
}
