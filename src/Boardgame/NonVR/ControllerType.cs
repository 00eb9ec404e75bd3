/*
 * Input device kinds, grouped in numeric bands by family, e.g. PS4 20 and PS5 21.
 */
namespace Boardgame.NonVR
{
    public enum ControllerType
    {
        KeyboardAndMouse = 0,
        Xbox = 10,
        PS4 = 20,
        PS5 = 21,
        SwitchPro = 30,
        SteamDeck = 50,
        SteamController = 51,
        GenericGamepad = 100
    }
}
