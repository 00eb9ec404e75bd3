/*
 * Writes Unity log messages to a text file in the persistent data path from a background thread,
 * and can pass the file's contents to an upload. Callers enqueue entries into a
 * BlockingCollection, and a dedicated thread drains it into a StreamWriter. For an upload,
 * SaveLogToServer swaps in a fresh queue and lets the writer thread finish and close the file. It
 * then reads the file and starts a new writer thread on the new queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Photon.Pun;
using Prototyping;
using RGLogging;
using UnityEngine;
using static Prototyping.RG;

/// <summary>
/// Saves logs to file on file system.
/// Thread safe.
/// </summary>
public class AsyncFileLogListener : ILogToFileListener, IDisposable
{
    private struct LogEntry
    {
        public string message;
        public string stacktrace;
        public LogType type;
    }

    private Thread logThread;
    private string logFilePath;

    /// <summary>
    /// The {0} slot is filled with an empty string in the constructor, giving MotherBrainLog.txt.
    /// </summary>
    private const string logFileName = "MotherBrainLog{0}.txt";

    private const float SAVE_LOG_TIME_ALLOWED = 120;
    private float lastSaveLogTime;

    private Action saveLogForAllClients;

    private BlockingCollection<LogEntry> logQueue = new BlockingCollection<LogEntry>();

    public AsyncFileLogListener(Action delegateToSaveOnAllClients)
    {
        saveLogForAllClients = delegateToSaveOnAllClients;
        logFilePath = GetLogFilePath(string.Format(logFileName, ""));
        // Creates the file, or truncates an existing one, so each session starts empty.
        CreateLogFile(logFilePath);

        logThread = new Thread(() => PollLogQueue(logQueue, logFilePath));
        logThread.Start();
    }

    public string GetLogFilePath(string fileName)
    {
        return Application.persistentDataPath + "/" + fileName;
    }

    private void CreateLogFile(string logFilePath)
    {
        File.WriteAllText(logFilePath, "");
    }

    public void LogMessageReceived(string message, string stacktrace, LogType type)
    {
        logQueue.Add(new LogEntry { message=message, stacktrace=stacktrace, type=type });
    }

    private static void PollLogQueue(BlockingCollection<LogEntry> queue, string logFilePath)
    {
        using (var logFile = new StreamWriter(logFilePath))
        {
            try
            {
                // The loop ends once CompleteAdding has been called and the queue is drained.
                // Leaving the using block then flushes and closes the file.
                foreach (LogEntry entry in queue.GetConsumingEnumerable())
                {
                    // The timestamp is taken when the entry is written, not when it was queued.
                    string timeString = DateTime.Now.ToString("HH:mm:ss ");
                    string fullMessage = entry.message;
                    if (entry.stacktrace != null)
                    {
                        fullMessage += entry.stacktrace;
                    }
                    logFile.WriteLine($"{timeString} [{entry.type}] {fullMessage}");
                }
            }
            catch (InvalidOperationException)
            {
                Debug.Log("Logger destroyed.");
            }
        }
        Debug.Log("File LogThread finished.");
    }

    public void ProduceLogFile()
    {
        float time = Time.time;
        // lastSaveLogTime starts at 0, so the first call always passes. After a save at 50s, any
        // call before 170s returns early.
        if (lastSaveLogTime > 0 
            && (time - lastSaveLogTime) < SAVE_LOG_TIME_ALLOWED)
            return;

        lastSaveLogTime = time;

        RG.StartCoroutine(SaveLogToServer());

    }

    public void ProduceLogFileForAllClients()
    {
        saveLogForAllClients?.Invoke();
    }

    public System.Collections.IEnumerator SaveLogToServer()
    {
        BlockingCollection<LogEntry> newQueue = new BlockingCollection<LogEntry>();
        // Exchange publishes the new queue before the old one is closed, so messages logged from
        // here on wait in newQueue until the new thread starts.
        BlockingCollection<LogEntry> oldQueue = Interlocked.Exchange(ref logQueue, newQueue);

        oldQueue.CompleteAdding();
        // Join must finish before the file is read, because the old thread's writer keeps the file
        // open and flushes only when it is disposed.
        logThread.Join();
        oldQueue.Dispose();

        Debug.Log("Reading logfile...");

        string logText = File.ReadAllText(logFilePath);

        // A StreamWriter opened on a path overwrites it, so after each upload the file starts
        // again from empty.
        logThread = new Thread(() => PollLogQueue(newQueue, logFilePath));
        logThread.Start();

        Debug.Log("Saving/uploading logfile...");
        var save = new SaveLogFile();
        yield return save.UploadLogToServerCoroutine("MotherbrainLog_{date}_{userName}{masterClient}.txt", logText);
    }

    public void Dispose()
    {
        logQueue.CompleteAdding();
        logThread.Join();
        logQueue.Dispose();
    }
}
