/*
 * Lists audio state contexts and the choices for playing sounds; PlayBoth is 1, so 0 names
 * nothing.
 */
namespace Boardgame.Sound
{
    public enum AudioStateType
    {
        Floor,
        Shop,
        Lobby,
    }

    public enum PieceConfigOrSoundTriggerType
    {
        PlayBoth = 1,
        PlayPieceConfigSoundOnly,
        PlayThisSoundTriggerOnly,
        PlayNone,
    }
}
