/// <summary>
/// Enumerates the top-level game states, from entering and menu through joining, playing and
/// shopping to post-game, with separate PVP and team-select states; each member has an explicit
/// number, so reordering the members keeps their values.
/// </summary>
public enum GameStates
{
    NotSpecified = 0,
    EnterState = 1,
    MenuState = 2,
    JoiningGameState = 3,
    CreatingGameState = 4,
    PlayingState = 5,
    PostGameState = 6,
    ShoppingState = 7,
    ReconnectState = 8,
    LoadBrainTestState = 9,
    TeamSelect = 10,
    PVPShoppingState = 11,
    PVPPostGameState = 12,
    PVPCreatingGameState = 13,
    PVPJoiningGameState = 14,
    TeamSelectMatchmakingState = 15,
    TeamSelectGetReadyState = 16,
    PVPMapVoteState = 17,
}
