/*
 * Sends a report about another player. UserReportingController holds one reporting service, which
 * its constructor creates as the PlayFab-backed one, and passes each UserReportData to it. The
 * report serializes itself to JSON with Unity's JsonUtility, and that text is what the services
 * send. Besides PlayFab, a service that only logs and one that uploads the JSON as a file by HTTP
 * PUT are defined. The network services do their work in coroutines started through
 * RG.StartCoroutine, so Report returns before anything is sent.
 */
using System.Collections;
using Boardgame.Networking;
using Boardgame.Networking.UserBlocking;
using Prototyping;
using UnityEngine.Networking;

namespace Boardgame.Networking
{
    public class UserReportingController
    {
        private readonly IUserReportingService service;

        public UserReportingController()
        {
            service = new UserReportingPlayFabService();
        }

        public void Report(UserReportData reportData)
        {
            service?.Report(reportData);
        }
    }
    
    public class UserReportData
    {
        public string reportType;
        public string sourceUserAccountId;
        public string sourceUserAccountName;
        public string sourceUserPlatform;
        public string reportedUserAccountId;
        public string reportedUserAccountName;
        public string reportedUserBackendId;
        public string reportedUserPlatform;

        /// <summary>
        /// Produces the JSON text of the report that the upload and PlayFab services send.
        /// </summary>
        public string GetString()
        {
            return UnityEngine.JsonUtility.ToJson(this);
        }
    }
    
    public class UserReportingDummyService : IUserReportingService
    {
        public void Report(UserReportData reportData)
        {
            RG.Log(GetType().Name, $"Reporting {reportData.reportedUserAccountName} about: {reportData.reportType}"); 
        }
    }

    public class UserReportingGoogleCloudService : IUserReportingService
    {
        private const string LOG_FILE_NAME = "UserReportDemeo_{date}_{userName}.txt";
        
        public void Report(UserReportData reportData)
        {
            RG.StartCoroutine(UploadLogToServerCoroutine(reportData));
        }

        private IEnumerator UploadLogToServerCoroutine(UserReportData reportData)
        {
            var userName = reportData.sourceUserAccountName;
            var baseFileName = LOG_FILE_NAME;
            var logContent = reportData.GetString();
            var url = GetUploadURL(userName, baseFileName);
            // The request is disposed when the coroutine ends, after its result has been logged.
            using var www = UnityWebRequest.Put(url, logContent);
            yield return www.SendWebRequest();

            Log($"Upload Finished - result: {www.result}  responseCode: {www.responseCode}  uploadProgress: {www.uploadProgress}");
            // Only connection errors get this extra failure line; other failures show only in the
            // result logged above.
            if(www.result == UnityWebRequest.Result.ConnectionError)
                Log("Upload failed! - " + www.result);
        }

        private string GetUploadURL(string userName, string baseFileName)
        {
            // Fills {date} with the current local time and {userName} with the reporter's name,
            // and removes any literal {0} from the file name.
            string FormatBaseFileName(string f) => f.Replace("{date}", System.DateTime.Now.ToString("yyMMdd-HH_mm_ss"))
                                                     .Replace("{userName}", userName)
                                                     .Replace("{0}", "");

            baseFileName = FormatBaseFileName(baseFileName);
            var url = "https://log-upload.example/logs/Motherbrain/app-log/" + baseFileName;
            return url;
        }

        private void Log(string msg)
        {
            UnityEngine.Debug.Log($"[{GetType().Name} - {msg}]");
        }
    }
    
    public class UserReportingPlayFabService : IUserReportingService
    {
        public void Report(UserReportData reportData)
        {
            RG.StartCoroutine(SendReport(reportData));
        }

        private IEnumerator SendReport(UserReportData reportData)
        {
            System.Diagnostics.Stopwatch loginWatch = new System.Diagnostics.Stopwatch();
            loginWatch.Start();
            // Waits frame by frame for a PlayFab login. After 5 seconds the report is dropped with
            // only a log line, and it is not retried.
            while (!PlayFab.PlayFabClientAPI.IsClientLoggedIn())
            {
                yield return null;
                if (loginWatch.Elapsed.TotalMilliseconds > 5 * 1000) // Temporary 5s, we don't have a good timeout yet..
                {
                    Log("Report - FAILED due to timeout");
                    yield break;
                }
            }

            loginWatch.Stop();
            Log("Report - sending");
            // The backend id names the reported player to PlayFab, and the whole report JSON goes
            // in the comment; both the success and error callbacks only log.
            PlayFab.PlayFabClientAPI.ReportPlayer(
            new PlayFab.ClientModels.ReportPlayerClientRequest
            {
                ReporteeId = reportData.reportedUserBackendId,
                Comment = reportData.GetString()
            }, result => { Log("Report - send successfully - " + result); }, error => { Log("Report - Error - " + error.GenerateErrorReport()); }, null, null);
        }

        private void Log(string msg)
        {
        }
    }
}
