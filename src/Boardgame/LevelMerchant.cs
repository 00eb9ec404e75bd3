/*
 * Defines the level merchant NPC and its saved state: the requested card and a four-slot offer,
 * each starting as AbilityKey.Invalid. The state writes the request followed by four offer ints
 * and reads them back in the same order. SetTradeOffer fills that state, and the merchant plays
 * reveal, cancel and completion audio and clears CanInteract when a trade is finalized.
 */
using System.IO;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Utils;

namespace Boardgame {
    public class LevelMerchantState : NPCState {
        public DataKeys.AbilityKey currentRequest;
        public DataKeys.AbilityKey[] currentOffer;

        public LevelMerchantState() {
            currentRequest = DataKeys.AbilityKey.Invalid;
            currentOffer = new DataKeys.AbilityKey[] { DataKeys.AbilityKey.Invalid, DataKeys.AbilityKey.Invalid, DataKeys.AbilityKey.Invalid, DataKeys.AbilityKey.Invalid };
        }

        protected override void SerializeToCustom(GameStateBinaryWriter writer) {
            writer.Write((int) currentRequest);
            // Writes exactly four slots, so currentOffer needs at least four entries.
            for (int i = 0; i < 4; i++) {
                writer.Write((int) currentOffer[i]);
            }
        }

        protected override void DeserializeFromCustom(BinaryReader reader) {
            currentRequest = (DataKeys.AbilityKey) reader.ReadInt32();
            for (int i = 0; i < 4; i++) {
                currentOffer[i] = (DataKeys.AbilityKey) reader.ReadInt32();
            }
        }
    }

    public class LevelMerchant : NPC {
        private readonly LevelMerchantState levelMerchantState = new LevelMerchantState();
        public override NPCState GetNPCState() { return levelMerchantState; }

        public override void InitCustom(Piece piece, GameContext gameContext) {
            // Clears the LevelMerchant flag on the tile at the piece's minimum grid corner.
            gameContext.boardModel.UnsetTileFlag(piece.gridPos.min, TileFlags.LevelMerchant);
        }

        protected override void OnFogOfWarRevealCustom() {
            // The reveal sound plays only for a merchant not yet found that has a scene object.
            if (!levelMerchantState.hasBeenFound && MyPiece.GameObject != null) {
                MotherbrainAudio.OnLevelMerchantRevealed(MyPiece.GameObject.transform);
            }
        }

        protected override void OnFogOfWarHiddenCustom() {}

        public override void OnInteractionCancelled() {
            if (MyPiece.GameObject != null) {
                MotherbrainAudio.OnLevelMerchantCancelTrade(MyPiece.GameObject.transform);
            }
        }

        public override void OnInteractionFinalized() {
            CanInteract = false;

            if (MyPiece.GameObject != null) {
                MotherbrainAudio.OnLevelMerchantCompleteTrade(MyPiece.GameObject.transform);
            }
        }

        public void SetTradeOffer(DataKeys.AbilityKey request, DataKeys.AbilityKey[] offer) {
            levelMerchantState.currentRequest = request;
            // Stores the caller's array itself, not a copy.
            levelMerchantState.currentOffer = offer;
        }
    }
}
