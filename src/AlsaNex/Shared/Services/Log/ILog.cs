/*
 * Contract for writing log text, with or without an exception, and for exposing the log file name.
 */
using System;

namespace AlsaNex.Shared.Services.Log
{
    public interface ILog
    {
        string LogFileName { get; }
        void Write(string txt);
        void Write(string txt, Exception ex);
    }
}
