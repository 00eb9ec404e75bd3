/*
 * LogMessageReceived has the same parameters as Unity's Application.LogCallback; the listener also
 * produces log files, locally or for all clients, and is disposable.
 */
using UnityEngine;
using System;

namespace Prototyping
{
    public interface ILogToFileListener : IDisposable
    {
        void LogMessageReceived( string message, string stacktrace, LogType type );
        void ProduceLogFile();
        void ProduceLogFileForAllClients();
    }
}
