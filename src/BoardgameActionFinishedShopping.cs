/*
 * In PVP mode only, marks the player as having finished shopping; other modes do nothing.
 */
using Boardgame.BoardgameActions;

public class BoardgameActionFinishedShopping : BoardgameAction
{
    public BoardgameActionFinishedShopping(PVPShopController pvpShopController, PlayerId playerId, int randomSeed = -1)
    {
        if(GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            pvpShopController.SetPlayerFinishedShopping(playerId);
        }
    }
}
