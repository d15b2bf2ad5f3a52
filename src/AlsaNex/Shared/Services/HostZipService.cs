/*
 * Unpacks each *.7z archive in a folder by running a decompressor from the application folder once
 * per archive. It logs before and after each run and passes the caller's callbacks on to the
 * command runner.
 */
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;

namespace AlsaNex.Shared.Services
{
    public class HostZipService : IHostZipService
    {
        private readonly IHostingSystem _hostingSystem;
        private readonly ILog _log;
        private readonly IHostCmdExecuter _hostCmdExecuter;
        private const string ZIP_S = "7z";

        public HostZipService(IHostingSystem hostingSystem, ILog log, IHostCmdExecuter hostCmdexecuter)
        {
            _hostingSystem = hostingSystem;
            _log = log;
            _hostCmdExecuter = hostCmdexecuter;
        }

        public bool ExtractFiles(string directory, string appDir, System.Action beforeProgressCallback, System.Action afterProgressCallback)
        {
            // The executable name is built from ZIP_S, which gives 7zDec.exe inside appDir.
            var cmdFileName = _hostingSystem.PathCombine(appDir, $"{ZIP_S}Dec.exe");

            if (!_hostingSystem.DirectoryExists(directory))
            {
                // A missing folder is created; it then holds no archives, so the method returns
                // true without running anything.
                _hostingSystem.CreateDirectory(directory);
            }
            var filenames = _hostingSystem.GetFiles(directory, $"*.{ZIP_S}");

            foreach (var filename in filenames)
            {
                _log.Write($"Extracting files from '{filename}'");
                _hostCmdExecuter.Execute(cmdFileName, $"x \"{filename}\"", directory, beforeProgressCallback, afterProgressCallback);

                // Waits 1024 ms after each archive before going on to the next one.
                System.Threading.Thread.Sleep(1024);
                _log.Write($"Extracting files from '{filename}' - done.");

            }
            return true;
        }
    }
}
