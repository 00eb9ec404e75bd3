/*
 * Fills an array of player name tags, indexed by display slot, with each player's name,
 * player-slot color and hero portrait. It also switches each tag between a shopping sign and a
 * ready sign.
 */
using Boardgame.Ui;
using UnityEngine;

public class VrPlayerPartyShopView : BasePlayerPartyView {

    public CardShopNameTag[] playerNameTags;

    public override void HideAllPlayerInfos() {
        for (var i = 0; i < playerNameTags.Length; i++) {
            playerNameTags[i].Hide();
		}
    }

    /// <summary>
    /// displaySlot indexes playerNameTags, while playerSlot and playerPieceIndex only choose the
    /// color.
    /// </summary>
    public override void ShowPlayerInfo(int displaySlot, int playerSlot, string playerName, bool isLocalizedName, DataKeys.BoardPieceId heroPieceId, int heroPieceNetworkId = -1, int playerPieceIndex = 0) {
        playerNameTags[displaySlot].SetPlayerName(playerName, isLocalizedName);
        playerNameTags[displaySlot].SetPlayerNameColor(CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(playerSlot, playerPieceIndex, offTurn: false));
        playerNameTags[displaySlot].Show();
        var artRegistry = CommonRegistry.Instance.cosmeticsArtConfigRegistry;
		// Falls back to the tag's unknownPortraitImage when no profile picture is returned for the
		// hero.
		playerNameTags[displaySlot].portraitRenderer.sprite = artRegistry.GetProfilePicture(heroPieceId) ?? playerNameTags[displaySlot].unknownPortraitImage;
    }

    public void SetPlayerIsShopping(int slot, bool isShopping) {
        // The two signs are mutually exclusive, so exactly one of them is active per tag.
        playerNameTags[slot].shoppingSign.SetActive(isShopping);
        playerNameTags[slot].readySign.SetActive(!isShopping);
    }

    /// <summary>
    /// Marks every tag as shopping, which hides every ready sign.
    /// </summary>
    public void SetAllPlayersAsShopping() {
        for (var i = 0; i < playerNameTags.Length; i++) {
            SetPlayerIsShopping(i, true);
        }
    }
}
