using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// An event, allowed out of turn from any client, that closes team selection. It builds no action.
/// Instead it hides the team select screen right away and, if the local player has a team, opens
/// character select at that team's first starting point. It sends nothing beyond the base event
/// data.
/// </summary>
public class SerializableEventFinishTeamSelection : SerializableEvent {
    public override bool IsAllowedOutOfTurn { get; } = true;
    public override bool OnlyAllowedToBeSentByMasterClient => false;

    public int customLevelIndex = -1;

    public SerializableEventFinishTeamSelection() : base(Type.FinishTeamSelection) { }

    public SerializableEventFinishTeamSelection(int customLevelIndex) : base(Type.FinishTeamSelection) {
        this.customLevelIndex = customLevelIndex;
    }
    
    public override BoardgameAction CreateBoardgameAction()
    {
        gameContext.gameStateMachine.RoomSession.TeamSelectController.Hide();

        Team playerTeam = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
        
        // A local player with no team skips character select. The screen is still hidden.
        if (playerTeam != Team.None) {
            gameContext.characterSelectController.ShowCharacterSelect(
                gameContext.levelManager.GetStartingPoints(playerTeam)[0], 0f, -1,
                gameContext.levelManager.currentLevelSceneReferences.LevelSpawnRoot,
                0
            );
        }
        
        // Returning null means no board action follows.
        return null;
    }
}
