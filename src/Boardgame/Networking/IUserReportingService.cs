/*
 * Reporting contract taking user report data, plus the report reasons and the restriction kinds
 * voice chat, text and video.
 */
namespace Boardgame.Networking
{
	public interface IUserReportingService
	{
		void Report(UserReportData reportData);
	}

    public enum UserReportType
    {
        Cancel,
        NegativeAttitude,
        VerbalAbuse,
        AFK,
        HateSpeech,
        OffensiveOrInappropriateName
    }

    public enum UserRestrictionType
    {
        VoiceChat,
        Text,
        Video

    }
}
