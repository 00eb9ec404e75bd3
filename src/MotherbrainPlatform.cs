/// <summary>
/// Platform identifiers with explicit values: VR platforms use 1 to 7 with 3 skipped, and non-VR
/// platforms use 51 and above.
/// </summary>
public enum MotherbrainPlatform
{
    None = 0,
    Rift = 1,
    Quest = 2,
    SteamVR = 4,
    Pico = 5,
    Presto = 6,
    ViveXR = 7,
    
    NonVrSteamWindows = 51,
    NonVrSteamDeckWindows = 52,
    NonVrOculusWindows = 55,
    NonVrEpicGamesWindows = 58,
    
    NonVrPlayStation5 = 70,
}
