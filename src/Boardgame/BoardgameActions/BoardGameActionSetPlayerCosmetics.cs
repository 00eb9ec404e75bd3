/*
 * Applies a player's cosmetics. It stores them in PlayerHub, re-skins every piece the player owns,
 * and, when the player has a slot, changes the mask and gloves on that slot's avatar.
 */
using Boardgame.Data;
using static Prototyping.RG;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionSetPlayerCosmetics : BoardgameAction {
        public BoardgameActionSetPlayerCosmetics(GameContext gameContext, PlayerId playerId, DataKeys.PlayerCosmetics playerCosmetics, DataKeys.CosmeticType cosmeticType, int randomSeed) {
            PlayerHub.SetPlayerCosmeticsForPlayer(playerId, playerCosmetics);
            
            var pieces = gameContext.pieceAndTurnController.GetPlayerPieces(playerId);
            foreach (var piece in pieces) {
                CosmeticHandler.ChangeCosmeticsForPiece(playerCosmetics, piece.GameObject, piece);
            }

            // A slot of -1 skips both avatar changes. The piece re-skin above still happens.
            if (PlayerHub.GetSlotForPlayer(playerId) != -1) {
                CosmeticHandler.ChangeMaskCosmetic(
                    playerCosmetics.maskCosmetic,
                    gameContext.avatarController
                        .GetAvatarForPlayer(PlayerHub
                            .GetSlotForPlayer(playerId)));
                // The last argument tells the glove change whether the avatar belongs to the local
                // player.
                CosmeticHandler.ChangeGloveCosmetic(
                    playerCosmetics.gloveCosmetic,
                    gameContext.avatarController.GetAvatarForPlayer(PlayerHub.GetSlotForPlayer(playerId)),
                    playerId == PlayerHub.MyPlayerID);
            }
        }
    }
}
