/*
 * In PVP mode only, marks the player as placing units; other modes do nothing.
 */
using Boardgame.BoardgameActions;

public class BoardgameActionPlacingUnits : BoardgameAction
{
    public BoardgameActionPlacingUnits(CardShopController cardShopController, PVPShopController pvpShopController, PlayerId playerId, int randomSeed = -1)
    {
        if(GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            pvpShopController.SetPlayerIsPlacingUnits(playerId);
        }
    }
}
