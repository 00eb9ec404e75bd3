using System;
using System.Text;
using Prototyping;
using RGLogging;
using UnityEngine;

/// <summary>
/// This implementation stores logs in a StringBuilder until ProduceLogFile is called.
/// Thread safe.
/// </summary>
public class LogFileLogListener : ILogToFileListener, IDisposable
{
    private const string linebreak = "\n";

    readonly Action delegateToSaveOnAllClients;

    // Vs. working with a list and join with at serialization, this is faster and uses less memory.
    readonly StringBuilder sb = new StringBuilder();

    public LogFileLogListener(Action delegateToSaveOnAllClients)
    {
        this.delegateToSaveOnAllClients = delegateToSaveOnAllClients;

    }

    public void LogMessageReceived(string message, string stacktrace, LogType type)
    {
        // The whole entry is appended under one lock, so entries from different threads never
        // interleave.
        lock (sb)
        {
            sb.Append("[");
            sb.Append(type);
            sb.Append("] ");
            sb.Append(message);
            sb.Append(linebreak);
            // Null, empty or whitespace-only stack traces are left out.
            if (!string.IsNullOrWhiteSpace(stacktrace))
            {
                sb.Append(stacktrace);
                sb.Append(linebreak);
            }
        }
    }

    public void ProduceLogFileForAllClients()
    {
        delegateToSaveOnAllClients?.Invoke();
    }

    public void ProduceLogFile()
    {
        // Builds always upload; in the editor they upload only when saveLogToServer is set.
        bool uploadToServer = !Application.isEditor || AlmeTo.Config.Instance.GetBool("saveLogToServer");

        var save = new SaveLogFile();
        string serializedLogQueue;
        // The buffer is never cleared, so each file holds everything logged since construction.
        lock (sb)
        {
            serializedLogQueue = sb.ToString();
        }
        save.SaveLog(serializedLogQueue, "MotherbrainLog_{date}_{userName}{masterClient}.txt", uploadToServer);
    }

    public void Dispose()
    {
    }
}
