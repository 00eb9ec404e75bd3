/*
 * Base for party views that fill display slots with player info. Subclasses do the actual showing
 * and hiding, while the two setup methods decide which slot gets which player, name and hero.
 * Grouped setup walks every connected player and each of their hero pieces. Skirmish setup shows
 * one slot per given piece, all under the local player's slot.
 */
using System.Collections.Generic;
using System.Linq;

using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Ui;

using Fidelity.Localization;
using Fidelity.UnityMisc;

using Localization;

using UnityEngine;
using UnityEngine.UI;

public abstract class BasePlayerPartyView : MonoBehaviour
{
    #region Protected members
    protected int clientPlayerInfoIndex = 0;
    #endregion

    #region Protected methods
    public abstract void HideAllPlayerInfos();
    public abstract void ShowPlayerInfo(int displaySlot, int playerSlot, string playerName, bool isLocalizedName, DataKeys.BoardPieceId heroPieceId, int heroPieceNetworkId = -1, int playerPieceIndex = 0);

    /// <summary>
    /// Negative indexes, such as a slot of -1, are clamped to 0.
    /// </summary>
    public virtual void SetClientPlayerIndex(int newIndex) => clientPlayerInfoIndex = Mathf.Max(0, newIndex);

    public virtual void SetupAllPlayerInfosGrouped()
    {
        SetClientPlayerIndex(PlayerHub.MyPlayerSlot);

        // Display slots keep counting across players. With two players holding two and one pieces,
        // slots 0 and 1 go to the first player and slot 2 to the second.
        int displayIndex = 0;
        List<PlayerId> playerIds = PlayerHub.GetConnectedPlayerIds();
        for (int i = 0; i < playerIds.Count; i++)
        {
            PlayerId playerId = playerIds[i];
            string filteredPlayerNickName = PlayerHub.GetFilteredPlayerNickName(playerId);
            List<DataKeys.BoardPieceId> heroPieceIds = PlayerHub.GetPlayerBoardPieces(playerId);

            for (int j = 0; j < heroPieceIds.Count; j++)
            {
                // Every piece of the same player gets that player's nickname and slot;
                // playerPieceIndex tells the pieces apart.
                ShowPlayerInfo
                (
                    displayIndex, 
                    PlayerHub.GetSlotForPlayer(playerId), 
                    filteredPlayerNickName,
                    isLocalizedName: false, 
                    heroPieceIds[j],
                    playerPieceIndex: j
                );

                displayIndex++;
            }
        }
    }
    public virtual void SetupAllPlayerInfosSkirmish(int skirmishPlayerIndex, IReadOnlyList<Piece> skirmishPlayerPieces)
    {
        SetClientPlayerIndex(skirmishPlayerIndex);

        // Every skirmish entry uses the local player's slot, while the client index comes from the
        // skirmish index passed in.
        int playerSlotSkirmish = PlayerHub.MyPlayerSlot;

        for (int i = 0; i < skirmishPlayerPieces.Count; i++)
        {
            Piece piece = skirmishPlayerPieces[i];
            // Names here are hero titles, so they are flagged as already localized.
            string title = MotherbrainLocalization.GetHeroTitle(piece.boardPieceId);

            ShowPlayerInfo(
                displaySlot: i,
                playerSlot: playerSlotSkirmish,
                playerName: title,
                isLocalizedName: true,
                heroPieceId: piece.boardPieceId,
                heroPieceNetworkId: piece.networkID,
                playerPieceIndex: i);
        }
    }

    /// <summary>
    /// Does nothing by default; subclasses may override it.
    /// </summary>
    public virtual void SetActiveSlot(int slotIndex) { }
    #endregion
}
