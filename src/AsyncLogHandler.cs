using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Async logger for unity logging. 
/// This collects log messages in a queue and posts them to the underlying logger on a separate thread.
/// This can improve performance in debug builds, but may delay the console from showing logged messages.
/// </summary>
public class AsyncLogHandler : ILogHandler, IDisposable
{
    /// <summary>
    /// Will be used by UnityLogger to delegate logging.<br />
    /// Copy the Underlying Logger from the active UnityLogger to use it.
    /// </summary>
    public ILogHandler UnderlyingLogger => underlyingLogger;
    /// <summary>
    /// Called only from the log thread, so it must accept calls from a thread other than the main
    /// one.
    /// </summary>
    readonly ILogHandler underlyingLogger;
    /// <summary>
    /// Entries keep the args array, so formatting happens later on the log thread with the values
    /// at that time.
    /// </summary>
    readonly BlockingCollection<LogEntry> logQueue = new BlockingCollection<LogEntry>();
    readonly Thread logThread;

    public AsyncLogHandler(ILogHandler underlyingLogger)
    {
        this.underlyingLogger = underlyingLogger;
        // This is a foreground thread, and it ends only after Dispose completes the queue.
        logThread = new Thread(PollLogQueue);
        logThread.Start();
    }

    void PollLogQueue()
    {
        try
        {
            foreach (var logEntry in logQueue.GetConsumingEnumerable())
            {
                // A non-null exception selects LogException; logType is not used for those
                // entries.
                if (logEntry.exception != null)
                {
                    underlyingLogger.LogException(logEntry.exception, logEntry.context);
                }
                else
                {
                    underlyingLogger.LogFormat(logEntry.logType, logEntry.context, logEntry.format, logEntry.args);
                }
            }
        }
        catch (InvalidOperationException)
        {
            // this happens when we access the logQueue after CompleteAdding and Join has been called.
            // the logger is being shutdown, and we were probably waiting for a log entry
            // in the GetConsumingEnumerable - the enumeration throws this exception when the queue is complete
            // we just return.
            Debug.Log("Logger destroyed.");
        }
        Debug.Log("Debug LogThread finished.");
    }



    /// <summary>
    /// Adds a log message to the internal queue.
    /// </summary>
    /// <param name="logType">The log level of the message</param>
    /// <param name="context">Will be passed to the underlying loggers LogFormat</param>
    /// <param name="format">Will be used for formatting a string with args</param>
    /// <param name="args">Arguments for formatting</param>
    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        logQueue.Add(new LogEntry { logType = logType, context = context, format = format, args = args });
    }

    /// <summary>
    /// Adds an exception log message to the internal queue.
    /// </summary>
    /// <param name="exception">The exception been thrown.</param>
    /// <param name="context">Normally the gameobject or node from which the exception arose</param>
    public void LogException(Exception exception, UnityEngine.Object context)
    {
        logQueue.Add(new LogEntry { exception = exception, context = context });
    }

    public void Dispose()
    {
        // After this, further Add calls throw. Join waits until every queued entry has reached the
        // underlying logger.
        logQueue.CompleteAdding();
        logThread.Join();
    }

    struct LogEntry
    {
        public LogType logType;
        public Exception exception;
        public UnityEngine.Object context;
        public string format;
        public object[] args;
    }
}
