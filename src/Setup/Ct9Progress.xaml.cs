/*
 * Runs the whole installation on the UI thread and keeps the window responsive by pumping the
 * dispatcher after every progress step through MovePrBar and DoEvents. PerformInstall first saves
 * the settings file, then writes the decompressor, unpacks the bundled archive into a temp folder,
 * and extracts and moves its packages into the application folder. It then configures the web
 * server, records the folder in a shared key=value file, grants folder rights, schedules updates
 * and runs the updater's init. Init must run first because every service is created there, and all
 * the services share one command executer. Any exception in the main sequence is logged and
 * returns false, and the temp folder is removed in either case.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Threading;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using AlsaNex.Shared.Utilities;
using UserControl = System.Windows.Controls.UserControl;
using System.Collections.Generic;
using Application = System.Windows.Application;

namespace Setup
{
    /// <summary>
    /// Interaction logic for ct9Progress.xaml
    /// </summary>
    public partial class Ct9Progress
    {
        /// <summary>
        /// Supplies AppDir, SrvData, DataCfgPath, IsAuto and the controls of the earlier pages
        /// whose values UpdateSrvData reads.
        /// </summary>
        MainWindow _mw;
        ILog _log;
        IWebServerConfigurator _webServerConfigurator;
        IHostCmdExecuter _hostCmdExecuter;
        IDirectoryFileAccessService _directoryFileAccessService;
        IHostingSystem _hostingSystem;
        IFileOperation _fileOperation;
        IHostZipService _hostZipService;
        IHostApplicationService _hostApplicationService;
        IUserAccountService _userAccountService;
        IConfigurationService _configurationService;

        public Ct9Progress()
        {
            InitializeComponent();

            // in case Show "please wait" message
            DoEvents();
            
        }

        /// <summary>
        /// Builds the service graph. The same command executer is handed to the web server
        /// configurator, the zip service, the application service and RunCmd, and one serializer is
        /// shared by the configuration and application services.
        /// </summary>
        public void Init(MainWindow mw)
        {
            _mw = mw;
            _log = _mw.Log;
            _userAccountService = new UserAccountService(_log);
            _hostCmdExecuter = new HostCmdExecuter(_log);
            _webServerConfigurator = new WebServerConfigurator(_hostCmdExecuter, _log);
            _hostingSystem = new HostingSystem();
            _directoryFileAccessService = new DirectoryFileAccessService(_hostingSystem, _log);
            _fileOperation = new FileOperation();
            ISerializer serializer = SerializerFactory.Create();
            _configurationService = new ConfigurationService(_hostingSystem, _fileOperation, serializer, _userAccountService);
            _hostZipService = new HostZipService(_hostingSystem, _log, _hostCmdExecuter);
            _hostApplicationService = new HostApplicationService(_log, _hostingSystem, _directoryFileAccessService, _fileOperation, serializer, _hostCmdExecuter);
        }

        /// <summary>
        /// A false result from moving the packages is kept, but it does not stop the later steps;
        /// only an exception skips the rest of the sequence.
        /// </summary>
        public bool PerformInstall()
        {
            bool isOK = true;
            // increeasing every step
            uc3PrBar.Value = 0;
            // the number of steps, need to adjust if add or delete steps
            uc3PrBar.Maximum = 72;
            // The temp folder sits at a fixed path, so a leftover from an earlier run is deleted
            // first, and any failure to delete it is ignored.
            string tempDir = _hostingSystem.PathCombine(_hostingSystem.GetTempPath(), "~ALSANEX~Tmp");
            
            try
            {
                // save data.cfg file every time when try to install
                UpdateSrvData();
                MovePrBar();
                string homeDir = _mw.AppDir;
                // The application folder must exist before the decompressor is written into it.
                if (!_hostingSystem.DirectoryExists(homeDir))
                {
                    _hostingSystem.CreateDirectory(homeDir);
                }
                if (_hostingSystem.DirectoryExists(tempDir))
                {
                    try
                    {
                        _hostingSystem.DeleteDirectory(tempDir, true);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                
                MovePrBar();
                _log.Write("Extracting 7zDec.exe");
                string bFile7ZDec = _hostingSystem.PathCombine(homeDir, "7zDec.exe");
                // Any existing copy is removed before the embedded resource bytes are written in
                // its place.
                _fileOperation.FileDelete(bFile7ZDec);
                _fileOperation.WriteAllBytes(bFile7ZDec, Properties.Resources._7zDec);
                _log.Write("Extracting 7zDec.exe - done.");
                MovePrBar();

                _hostingSystem.CreateDirectory(tempDir);

                _log.Write("Extracting Packages from resources");
                string bFilePackages = _hostingSystem.PathCombine(tempDir, "Packages.7zip");
                _fileOperation.WriteAllBytes(bFilePackages, Properties.Resources.Packages);
                _log.Write("Extracting Packages from resources - done.");
                MovePrBar();

                _log.Write("Extracting Packages from 'Packages.7zip'");
                // Unpacks the archive with the "e" command into the temp folder, which is the
                // working directory, and quotes the path in case it contains spaces.
                RunCmd(bFile7ZDec, string.Format("e \"{0}\"", bFilePackages),
                      tempDir, () =>
                      {
                          MovePrBar();
                      });
                _log.Write("Extracting Packages from  'Packages.7zip' - done.");
                // Takes the unpacked files from the temp folder into the application folder,
                // moving the bar once per file and once per folder.
                _hostZipService.ExtractFiles(tempDir,
                    homeDir,
                    () =>
                    {
                        // progress each extract 1 file
                        MovePrBar();
                    },
                    () =>
                    {
                        // progress per folder
                        MovePrBar();
                    }
                );

                isOK = _hostApplicationService.MovePackagesFromTempToApplicationFolder(
                    tempDir, 
                    homeDir,
                    () => {
                    MovePrBar();
                }, out _, true);

                // Uses the SrvData that UpdateSrvData has just saved.
                _webServerConfigurator.Configure(_mw.SrvData, () => {
                    MovePrBar();
                });
                // register ALSANEX and all of its executables
                string commonApplicationDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);  
                // A key=value file under the machine-wide application data folder, shared with
                // other applications.
                string registryFileName = _hostingSystem.PathCombine(commonApplicationDataDir, @"Fennotra Software\Applications.cfg");
                Dictionary<string, string> userConfigDictionary = new Dictionary<string, string>();
                if (_fileOperation.FileExists(registryFileName))
                {
                    foreach (var item in _fileOperation.ReadAllLines(registryFileName))
                    {
                        // Splits at the first '=' only, so "A = C:\x=y" becomes key "A" and value
                        // "C:\x=y". Lines without '=' are dropped, and a repeated key keeps its
                        // last value.
                        var arrItem = item.Split(new[] { '=' }, 2);
                        if (arrItem.Count() > 1)
                        {
                            userConfigDictionary[arrItem[0].Trim()] = arrItem[1].Trim();
                        }
                    }
                }
                else
                {
                    string directoryName = _hostingSystem.PathCombine(commonApplicationDataDir, @"Fennotra Software");
                    // The file is not present, so its folder is created here to give WriteToFile a
                    // place to write.
                    _hostingSystem.CreateDirectory(directoryName);
                }

                // register the ALSANEX so that other Fennotra Application could retrive homeDir.
                userConfigDictionary["ALSANEX"] = homeDir;

                // This application's own entry is overwritten on each install, and the whole file
                // is rewritten in sorted order, e.g. "B=2" and "A=1" are written as "A=1", "B=2".
                var normalizedConfigList = userConfigDictionary
                    .Select(p => p.Key + "=" + p.Value)
                    .OrderBy(p => p)
                    .ToList();
                _fileOperation.WriteToFile(registryFileName, normalizedConfigList);          
                // Grants read and execute on the application folder and full control on the folder
                // that holds the log file.
                _directoryFileAccessService.GrantDirAccess(homeDir,
                    FileSystemRights.ReadAndExecute);
                _directoryFileAccessService.GrantDirAccess(System.IO.Path.GetDirectoryName(_log.LogFileName),
                   FileSystemRights.FullControl);
                MovePrBar();

                // set a schedule task for update service
                string processUpdateFile = _hostingSystem.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                       "Fennotra Software Applications", "Common", "bin", "process_update.exe");
                // When the updater is not installed, both scheduling commands are skipped and the
                // bar moves two fewer steps.
                if (_fileOperation.FileExists(processUpdateFile))
                {
                    RunCmd(processUpdateFile, "/set", homeDir,
                         () =>
                         {
                             MovePrBar();
                         });
                    RunCmd(processUpdateFile, "/set_schedule", homeDir,
                         () =>
                         {
                             MovePrBar();
                         });
                }
                MovePrBar();

                // clear all repository
                string updateFile = _hostingSystem.PathCombine(homeDir, "update.exe");
                // copy the __repository.list file to home directory
                string repositoryListFile = _hostingSystem.PathCombine(tempDir, "_repository.list");
                // The list is moved into the application folder before update.exe /init runs
                // there, and before the temp folder is deleted.
                if (_hostingSystem.FileExist(repositoryListFile))
                    _fileOperation.FileMove(repositoryListFile, _hostingSystem.PathCombine(_mw.AppDir, "_repository.list"));
                
                RunCmd(updateFile, "/init", homeDir,
                    () =>
                    {
                        MovePrBar();
                    });
                MovePrBar();

            }
            catch (Exception exception)
            {
                // Only the top-level and inner messages are logged; deeper inner exceptions and
                // stack traces are not.
                if (exception.Message != null) 
                    _log.Write(exception.Message);

                if (exception.InnerException != null && exception.InnerException.Message != null)
                    _log.Write(exception.InnerException.Message);

                isOK = false;
            }

            // Runs after both success and failure, and any error while deleting is ignored.
            if (_hostingSystem.DirectoryExists(tempDir))
            {
                try
                {
                    DeleteDirectory(tempDir);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            MovePrBar();
            // The logged count can be compared with the maximum of 72 when steps are added or
            // removed.
            _log.Write($"Steps: {uc3PrBar.Value}");
            return isOK;
        }

        private void DeleteTmpDLLs(string cacheFolder)
        {
            if(_hostingSystem.DirectoryExists(cacheFolder))
            {
                var files = _hostingSystem.GetFiles(cacheFolder, "*.tmp");
                foreach (var item in files)
                {
                    try
                    {
                        _fileOperation.FileDelete(item);
                    }
                    catch (Exception)
                    {
                        // Ignore temporay files in cache folder 
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the first cleanup, this waits for the deletion to finish. It always sleeps at
        /// least once, and it returns without error even if the folder still exists after the last
        /// check.
        /// </summary>
        private void DeleteDirectory(string dir)
        {
            if (_hostingSystem.DirectoryExists(dir))
            {
                _hostingSystem.DeleteDirectory(dir, true);
            }
            // In some cases this call is asynchronous so we'll chek
            // 128 times with 256ms delay until direrctory will be deleted
            // Max delay is 128*256 = 32.8 seconds
            for (var i = 0; i < 128; i++)
            {
                Thread.Sleep(256);
                if (!_hostingSystem.DirectoryExists(dir))
                    break;
            }
        }

        /// <summary>
        /// Moves the bar by one step and then repaints.
        /// </summary>
        double MovePrBar()
        {
            uc3PrBar.Value++;
            DoEvents();
            return uc3PrBar.Value;
        }

        /// <summary>
        /// A synchronous Invoke of an empty delegate at Background priority lets the waiting render
        /// and input work, which has a higher priority, run first, so the bar repaints during long
        /// work on the UI thread. It does nothing when there is no current Application.
        /// </summary>
        void DoEvents()
        {
            try
            {
                if (Application.Current != null)
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            catch (Exception ex)
            {
                _log.Write("Do Event Error: " + ex.Message);
                
            }
        }

        /// <summary>
        /// Passes the same callback for both callback parameters of Execute.
        /// </summary>
        private void RunCmd(string cmd, string args, string workingDir, Action progressCallback)
        {
            _hostCmdExecuter.Execute(cmd, args, workingDir, progressCallback, progressCallback);
        }

        /// <summary>
        /// In auto mode SrvData is saved exactly as given; otherwise it is first filled from the
        /// wizard pages. In both cases the settings folder is created if needed before the file is
        /// written.
        /// </summary>
        void UpdateSrvData()
        {
            if (!_mw.IsAuto)
            {
                _mw.SrvData.DBServer = _mw.ct3Database.txtDbServer.Text;
#pragma warning disable RCS1084
                // An undetermined check box, where IsChecked is null, counts as unchecked.
                _mw.SrvData.UseSQLAuthorization = _mw.ct3Database.cbxDbCredential.IsChecked.HasValue ?
                    _mw.ct3Database.cbxDbCredential.IsChecked.Value : false;
#pragma warning restore RCS1084
                _mw.SrvData.DBUserName = _mw.ct3Database.txtUserName.Text;
                _mw.SrvData.DBPassword = _mw.ct3Database.txtPwd.Password;
                _mw.SrvData.DomainUserName = _mw.Ct4WindowsAccount.txtDomainUserName.Text;
                _mw.SrvData.DomainUserPwd = _mw.Ct4WindowsAccount.txtDomainUserPwd.Password;
                _mw.SrvData.PvxInitPath = _mw.ct8ProvidexDataFolder.txtPVXDataDir.Text;

                _mw.SrvData.AccountCode = _mw.ct5Http.txtAccountCode.Text;
                _mw.SrvData.WebServerAdminEmail = _mw.ct5Http.txtAdminEmail.Text;
                Int32 value;
                // A port is stored only when its text parses as a whole number; for text such as
                // "84a4" SrvData keeps its previous value.
                if (Int32.TryParse(_mw.ct5Http.txtHttpsPort.Text, out value))
                {
                    _mw.SrvData.HttpsPortNumber = value;
                }

                if (Int32.TryParse(_mw.ct5Http.txtTCPPort.Text, out value))
                {
                    _mw.SrvData.TcpPortNumber = value;
                }

                // A blank certificate field falls back to a fixed default name.
                _mw.SrvData.SslCertificate = !string.IsNullOrEmpty(_mw.ct5Http.txtSSLCertificate.Text) ?
                    _mw.ct5Http.txtSSLCertificate.Text : "portal.example";
                _mw.SrvData.CnCertificate = _mw.ct5Http.txtCnCertificate.Text;
            }

            // Creates Confog, if doen't exists

            string path = _hostingSystem.GetDirectoryName(_mw.DataCfgPath);
            if (!_hostingSystem.DirectoryExists(path))
            {
                _hostingSystem.CreateDirectory(path);
            }
            _configurationService.CreateServiceDataConfig(_mw.SrvData, _mw.DataCfgPath);
            
        }


        private void DeleteProcess(string exeName)
        {
            var processes = Process.GetProcesses().Where(pr => pr.ProcessName == exeName);
            
            foreach (var item in processes)
            {
                _log.Write($"DeleteProcess: {exeName}");
                item.Kill();
                _log.Write($"DeleteProcess: {exeName} - Done.");
            }
        }
    }
}
