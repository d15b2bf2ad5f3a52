// Example: the update flow that the library's web API calls exist for. For one app it lists the
// repository, downloads and decodes its files into the temp folder, unpacks them with 7zDec (beside
// this program) and moves the packages into the installation folder.
//   FennotraWebApi=http://127.0.0.1:<port>/api mono UpdateFlow.exe <app> <installation folder>
using System;
using System.IO;
using AlsaNex.Setup.Shared;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Services.Log;
using AlsaNex.Shared.Utilities;

namespace UpdateFlow
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var app = args[0];
            var installationFolder = Path.GetFullPath(args[1]);
            var hostingSystem = new HostingSystem();
            var log = LogFactory.Create(hostingSystem.PathCombine(installationFolder, "Logs", VariableName.UPDATE_LOGFILE_KEY));
            var hostCmdExecuter = new HostCmdExecuter(log);
            var repoService = new HostRepoService(VariableName.ENV_VARIABLE, log, hostingSystem);
            var zipService = new HostZipService(hostingSystem, log, hostCmdExecuter);
            var applicationService = new HostApplicationService(log, hostingSystem, new DirectoryFileAccessService(hostingSystem, log),
                new FileOperation(), SerializerFactory.Create(), hostCmdExecuter);

            var tmpDir = hostingSystem.PathCombine(hostingSystem.GetTempPath(), VariableName.TMP_FOLDER);
            if (hostingSystem.DirectoryExists(tmpDir))
            {
                hostingSystem.DeleteDirectory(tmpDir, true);
            }

            var repoFiles = repoService.GetAppRepoList(app);
            if (repoFiles == null || !repoService.DownloadRepoFiles(tmpDir, app, repoFiles))
            {
                Console.WriteLine($"Nothing to update for {app}, see {log.LogFileName}");
                return 1;
            }
            zipService.ExtractFiles(tmpDir, AppDomain.CurrentDomain.BaseDirectory, null, null);
            applicationService.MovePackagesFromTempToApplicationFolder(tmpDir, installationFolder, () => Console.Write("."), out _);
            hostingSystem.DeleteDirectory(tmpDir, true);
            Console.WriteLine($"{Environment.NewLine}{app} updated in {installationFolder}, see {log.LogFileName}");
            return 0;
        }
    }
}
