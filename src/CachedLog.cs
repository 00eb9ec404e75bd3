/*
 * Buffers log lines in memory while echoing them to the Unity console, and appends the buffer to a
 * per-session file on Flush. Nothing reaches the file until Flush is called.
 */
using System;
using System.Diagnostics;
using System.IO;
using Debug = UnityEngine.Debug;

public class CachedLog
{
    string fileName;
    string linePrefix;
    bool includeFrameCount;
    bool includeCallStack;
    string cachedMessages;
    /// <summary>
    /// Random per application run and shared by every instance, so all logs from one run carry the
    /// same prefix.
    /// </summary>
    static int SessionID = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

    enum Category
    {
        Log,
        Error
    }

    public CachedLog(string fileNameBase, string linePrefixBase, bool includeFrameCount = true, bool includeCallStack = true)
    {
        this.includeFrameCount = includeFrameCount;
        this.includeCallStack = includeCallStack;

        // The name joins the session id, base name, application identifier and current time, with
        // slashes and colons removed so the time fits in a file name.
        fileName = UnityEngine.Application.persistentDataPath + Path.DirectorySeparatorChar + SessionID + "_" + fileNameBase + "_" + UnityEngine.Application.identifier + "_" + System.DateTime.Now.ToString().Replace("/","").Replace(":","") + ".txt";
        linePrefix = "[" + linePrefixBase + "] ";
        cachedMessages = "";
        Debug.Log("[CachedLog] Creating new log for " + linePrefix + " at " + fileName);
        // Creates or truncates the file, leaving it empty until the first Flush.
        File.Create(fileName).Close();
    }

    public void Log(string message)
    {
        MegaLog(message, Category.Log);
    }

    public void LogError(string message)
    {
        MegaLog(message, Category.Error);
    }

    void MegaLog(string message, Category category)
    {
        if (includeFrameCount)
        {
            // Frame numbers are padded to four digits: frame 42 becomes "0042: ".
            message = UnityEngine.Time.frameCount.ToString("0000") + ": " + message;
        }
        switch (category)
        {
            case Category.Log:
                Debug.Log(linePrefix + message);
                // The console line carries the prefix but no tag. The cached line gets the [Log]
                // or [Error] tag instead, plus the stack trace when enabled.
                message = "[Log] " + message + "\n";
                break;
            case Category.Error:
                Debug.LogError(linePrefix + message);
                message = "[Error] " + message + "\n";
                break;
        }
        if (includeCallStack)
        {
            message = message + UnityEngine.StackTraceUtility.ExtractStackTrace() + "\n";
        }
        cachedMessages += message;
    }

    public void Flush()
    {
        // Appends the buffer and then empties it, so each message is written once.
        File.AppendAllText(fileName, cachedMessages);
        cachedMessages = "";
    }
}
