/*
 * Writes log text, prefixed with a session header, either to a desktop file or by HTTP PUT to a
 * log server. The constructor captures the timestamp, player name, master-client status, version
 * and Photon room once, so every name and header from one instance shares those values. File names
 * come from templates whose {date}, {userName} and {masterClient} placeholders are filled from
 * these fields.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Photon.Pun;
using System;
using Fidelity.VersionInfo;


namespace RGLogging
{

public class SaveLogFile
{
    #region logFileBehavior

    public const string gameName = "Motherbrain";     // hardcoded for our games, used as subfolder key
    public const string logCategory = "app-log";      // for diffy QA.
    public const string BASE_URL = "https://log-storage.example/logs/" + gameName + "/" + logCategory;
    public const string LOG_FILE_NAME = "MotherbrainLog_{date}_{userName}{masterClient}.txt";

    // StateMachine debug information
    public const string STATE_FILE_NAME = "MotherbrainState_{date}_{userName}{masterClient}.txt";

    // log fields for file naming
    public string dateTime;
    /// <summary>
    /// Empty for non-master clients, so only the master's file names carry the "-masterclient"
    /// suffix; amIMasterClient holds the yes/no form for the header.
    /// </summary>
    public string masterClientStr;
    public string amIMasterClient;
    public string userName;
    public string gameVersion;
    public string photonRoomName;

    #endregion

    /// <summary>
    /// Fills every naming and header field. The timestamp pattern gives a two-digit year, month and
    /// day, then hour_minute_second joined by underscores instead of colons, so it can sit inside a
    /// file name.
    /// </summary>
    private void InitGameInfoStrings()
    {
        // our log file string:
        dateTime = System.DateTime.Now.ToString("yyMMdd-HH_mm_ss");

        bool isMasterClient = PhotonNetwork.IsMasterClient;
        masterClientStr = isMasterClient ? "-masterclient" : "";
        amIMasterClient = isMasterClient ? "yes" : "no";
        userName = PlayerHub.GetUnfilteredPlayerNickName(new PlayerId(PhotonNetwork.LocalPlayer.ActorNumber));

        // game version, with "Unity Editor" indicator if applicable.
        if (Application.isEditor)
        {
            gameVersion = "[unity editor]";
        }
        else
        {
            gameVersion = VersionInformation.Version;
        }

        // Outside a room, the header shows a placeholder instead of a room name.
        if (PhotonNetwork.CurrentRoom != null)
        {
            photonRoomName = PhotonNetwork.CurrentRoom.Name;
        }
        else
        {
            photonRoomName = "[Not in any room]";
        }
    }

    private string FormatBaseFileName(string baseFileName)
    {
        // Any literal {0} is removed. For example, the template
        // X_{date}_{userName}{masterClient}.txt becomes X_<timestamp>_p1.txt for a non-master
        // player named p1.
        return baseFileName.Replace("{date}", dateTime).Replace("{userName}", userName).Replace("{masterClient}", masterClientStr).Replace("{0}", "");
    }

    public string GetUploadURL(string baseFileName)
    {
        baseFileName = FormatBaseFileName(baseFileName);
        return BASE_URL + "/" + baseFileName;
    }

    public string GetLocalFilePath(string baseFileName)
    {
        baseFileName = FormatBaseFileName(baseFileName);
        // Local saves go to the desktop through the shared config object, so this call creates
        // that object and reads its file if that has not happened yet.
        return AlmeTo.Config.DebugInstance.GetWriteConfigOutputPath(baseFileName);
    }

    public string GetLogPrependString()
    {
        string prependLogString =    "LOG FILE GENERATED " + dateTime + "\n\n"
                                 + string.Format("User: {0}\nIsMasterClient: {1}\ngame version: {2}\nroom code: {3}\nplatform: {4}\n\n",
                                                 userName,
                                                 amIMasterClient,
                                                 gameVersion,
                                                 photonRoomName,
                                                 MotherbrainGlobalVars.SelectedPlatform
                                                );
        return prependLogString;
    }

    public SaveLogFile()
    {
        InitGameInfoStrings();
    }

    /// <summary>
    /// uploadToServer chooses between the coroutine upload and a synchronous local write; both
    /// prepend the same header.
    /// </summary>
    public void SaveLog(string logText, string baseFileName, bool uploadToServer)
    {
        if (uploadToServer)
        {
            // NOTE! only owner can put to server right now please.
            Prototyping.RG.StartCoroutine(UploadLogToServerCoroutine(baseFileName, logText));
        }
        else
        {
            var localFilePath = GetLocalFilePath(baseFileName);
            var prependLogString = GetLogPrependString();

            File.WriteAllText(localFilePath, prependLogString + logText);
        }
    }

    public IEnumerator UploadLogToServerCoroutine(string baseFileName, string logContents)
    {
        string destUrl = GetUploadURL(baseFileName);

        string prependLogString = GetLogPrependString();

        // append the log file string.
        prependLogString += logContents;


        using (UnityWebRequest request = UnityWebRequest.Put(destUrl, prependLogString))
        {
            
            // The request is disposed when the using block ends, after the coroutine resumes. Only
            // a ConnectionError result is logged here.
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.ConnectionError)
                Debug.Log("Upload failed!");
        }

        yield break;
    }


}
}
