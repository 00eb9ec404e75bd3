/*
 * Holds release and stage PlayFab title ids; GetDefaultEnvironment returns the release id, from
 * which the PlayFab login code builds its login data.
 */
namespace Boardgame.PlayerData
{
    public class PlayFabReferenceData
    {
        public const string releaseEnvironmentId = "YOUR_RELEASE_TITLE_ID";
        public const string stageEnvironmentId = "YOUR_STAGE_TITLE_ID";

        public static string GetDefaultEnvironment()
        {
            return releaseEnvironmentId;
        }
    }
}
