/*
 * Treats a folder as a Fennotra directory when it exists and the hosting system lists a file named
 * sbbwin.exe in it, with the name compared without regard to case.
 */
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Linq;

namespace AlsaNex.Shared.Services
{
    public class UIValidation : IUIValidation
    {
        private readonly IHostingSystem _hostingSystem;
        private readonly ILog _log;

        public UIValidation(IHostingSystem hostingSystem, ILog log)
        {
            _hostingSystem = hostingSystem;
            _log = log;
        }

        public bool IsFennotraDirectory(string folderPath)
        {
            try
            {
                if (!_hostingSystem.DirectoryExists(folderPath))
                {
                    return false;
                }

                var dir = _hostingSystem.GetDirectoryInformation(folderPath);
                var res = _hostingSystem.GetFiles(dir).Any(t => string.Equals(t.Name, "sbbwin.exe", StringComparison.OrdinalIgnoreCase));

                // Only a missing executable is logged; a missing folder returns false without a
                // log entry.
                if (!res)
                {
                    _log.Write($"sbbwin.exe file is not in {folderPath} directory.");
                }
                return res;
            }
            catch (Exception ex)
            {
                // Any error from the hosting calls is logged and reported as false rather than
                // rethrown.
                _log.Write($"Error to validate Fennotra Directory: {ex.Message}");
                return false;
            }
        }
    }
}
