/*
 * Identifies the non-VR UI canvases, the overall UI states, and health bar states. Both canvas
 * enums use explicit numbers with gaps: canvas ids skip 8 and 10 and use 99 for None, and canvas
 * states skip 11 and use -1 for None.
 */
namespace Boardgame.NonVR.Ui
{
    public enum NonVrCanvasId
    {
        HudBack = 0,
        HudFront = 1,
        Lobby = 2,
        Reconnect = 3,
        Pause = 4,
        Shop = 5,
        CharacterSelection = 6,
        Cards = 7,
        Console = 9,
        Background = 11,
        Loading = 12,
        Winscreen = 13,
        Tutorial = 14,
        Intro = 15,
        KickPlayerDialog = 16,
        FPS = 17,
        GDPR = 18,
        TeamSelect = 19,
        PVPShop = 20,
        PVPPostGame = 21,
        PVPScoreBoard = 22,
        PVPTimer = 23,
        PVPTurnTimer = 24,
        PVPMapVote = 25,
        PVPTutorialSelection = 26,
        /// <summary>
        /// None is 99, not 0, so default(NonVrCanvasId) is HudBack.
        /// </summary>
        None = 99,
    }

    /// <summary>
    /// None is -1, so default(NonVrCanvasState) is Loading, not None.
    /// </summary>
    public enum NonVrCanvasState
    {
        None = -1,
        Loading = 0,
        Intro = 1,
        Lobby = 2,
        CharacterSelection = 3,
        Playing = 4,
        Pause = 5,
        Shop = 6,
        Winscreen = 7,
        KickPlayerDialog = 8,
        GDPR = 9,
        TeamSelect = 10,
        PVPPostGame = 12,
        PVPShop = 13,
        Reconnect = 14,
        PVPMapVote = 15,
        PVPTutorialSelection = 16,
    }

    public enum NonVrHealthBarState
    {
        Alive,
        Downed,
        Dead,
        Defeated,
    }
}
