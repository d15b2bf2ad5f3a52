/*
 * Appends timestamped lines to a log file, creating the file's folder when needed. Any failure is
 * passed, together with the text, to IHostingSystem.WriteToEventViewer instead of being thrown.
 */
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;

namespace AlsaNex.Shared.Services.Log
{
    public class Log : ILog
    {
        private readonly IHostingSystem _hostingSystem;
        private readonly IFileOperation _fileOperation;
        public Log(IHostingSystem hostingSystem, IFileOperation fileOperation, string logFilePath)
        {
            _hostingSystem = hostingSystem;
            _fileOperation = fileOperation;
            LogFileName = logFilePath;
        }
        public string LogFileName { get; }

        public void Write(string txt)
        {
            try
            {
                // A blank path turns logging off: nothing is written and no error is raised.
                if (!string.IsNullOrWhiteSpace(LogFileName))
                {
                    var fileDir = _hostingSystem.GetDirectoryName(LogFileName);

                    if (!_hostingSystem.DirectoryExists(fileDir))
                    {
                        _hostingSystem.CreateDirectory(fileDir);
                    }

                    // Each line is the stamp in yyyy-MM-dd HH:mm:ss form, then a space, the text
                    // and a newline.
                    var dte = _hostingSystem.GetDateTimeNow().ToString("yyyy-MM-dd HH:mm:ss");
                    _fileOperation.AppendToFile(LogFileName, $"{dte} {txt}{Environment.NewLine}");
                }
            }
            catch (Exception ex)
            {

                _hostingSystem.WriteToEventViewer("Application", "AlsaNexService/Installer", ex, txt);
            }
        }

        public void Write(string txt, Exception ex)
        {
            // A null exception leaves both parts empty, and the inner exception is rendered
            // through its ToString, not only its message.
            Write($"{txt} {ex?.Message}, Inner exception: {ex?.InnerException}");
        }

    }
}
