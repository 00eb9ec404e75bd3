/*
 * Starts a PVP match. The audio for the starting team plays as soon as the action is built. The
 * queued node then restarts the turn queue for the starting team and enters the playing state. It
 * refreshes visuals, outlines, fog and tracking, and hides the shop.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Sequence;

public class BoardgameActionPVPStartPVPMatch : BoardgameAction
{
    public BoardgameActionPVPStartPVPMatch(GameContext gameContext, Team startingTeam, int randomSeed = -1)
    {
        if (startingTeam == Team.One)
        {
            MotherbrainAudio.PVPTeamOneStarts(randomSeed);
        }
        else
        {
            MotherbrainAudio.PVPTeamTwoStarts(randomSeed);
        }
        AddSequence(new LambdaSequenceNode(3f, () =>
        {
            //Update turn controller
            gameContext.pieceAndTurnController.PVPRestartTurnQueue(startingTeam);

            //Change game state => disable ability
            gameContext.gameStateMachine.GoToPlayingState();
            gameContext.pieceAndTurnController.StartPVPVisuals();
            gameContext.tileHighlightController?.OnTileSetUpdated();
            // Runs after PVPRestartTurnQueue, so CurrentPieceId is read once the queue has been
            // restarted. The lookup searches all pieces, and its result may be null.
            Piece pieceWithTurnInGraveyard = gameContext.pieceAndTurnController.GetPiece(gameContext.pieceAndTurnController.CurrentPieceId, PieceAndTurnController.SearchPiece.All);
            TileHighlightController.Instance.UpdatePlayerMoveOutline(pieceWithTurnInGraveyard);
            MotherTracker.TrackStartPVPGame();
            // The initial team lead goes to the team that does not start.
            gameContext.gameStateMachine.RoomSession.PvpSession.SetInitialTeamLead(TeamData.GetOtherTeam(startingTeam));
            
            if (pieceWithTurnInGraveyard != null)
            {
                pieceWithTurnInGraveyard.SetAnimationIsActive(true);
            }
            gameContext.boardModel.UpdateFogOfWar(true);
            gameContext.pvpShopController.HideShop();
        }));
    }
}
