/*
 * Contract for a service that sends one UserReportData report.
 */
using Boardgame.Networking;

public interface IUserReportingService
{
    void Report(UserReportData reportData);
}
