/*
 * Marks a player ready to leave the shop. In PVP mode the PVP shop records the readiness; in any
 * other mode the card shop's ready-to-exit count for the player is incremented.
 */
using Boardgame.BoardgameActions;

public class BoardgameActionReadyToExitShop : BoardgameAction
{
    public BoardgameActionReadyToExitShop(CardShopController cardShopController, PVPShopController pvpShopController, PlayerId playerId, int randomSeed = -1)
    {
        if(GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            pvpShopController.SetPlayerAsReady(playerId);
        }
        else
        {
            cardShopController.IncrementReadyToExit(playerId);
        }
    }
}
