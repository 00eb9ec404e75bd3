namespace Boardgame
{
    public static class MotherbrainSteamUtils
    {
        public static void OpenSteamAppAndShowDemeoPCPage()
        {
            UnityEngine.Application.OpenURL("steam://store/STEAM_PC_APP_ID");
            // Records the PC store-link open after the URL request is issued.
            MotherTracker.TrackOpenSteamLinkPC();
        }
        
        public static void OpenSteamAppAndShowDemeoVRPage()
        {
            UnityEngine.Application.OpenURL("steam://store/STEAM_VR_APP_ID");
        }
    }
}
