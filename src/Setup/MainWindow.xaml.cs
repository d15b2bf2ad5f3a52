/*
 * Drives the installer window as a step wizard whose position lives in one counter, _ucCounter,
 * which both the Next and Back handlers read and change. The startup work runs once, from a timer
 * tick after construction. It may hand off to an existing updater and close, then loads saved
 * settings into SrvData, and then either runs unattended from command-line arguments or prefills
 * the wizard panels. Next moves forward through the folder, Windows account, database, HTTP
 * settings and data folder panels, holding at each test panel until its check passes. At the end
 * Next runs the install on the progress panel, and Back retraces the same steps using the same
 * counter values.
 */
namespace Setup
{  
    using AlsaNex.Setup.Shared;
    using AlsaNex.Setup.Shared.Models;
    using AlsaNex.Shared.DBRepository;
    using AlsaNex.Shared.Enums;
    using AlsaNex.Shared.Services;
    using AlsaNex.Shared.Services.Interfaces;
    using AlsaNex.Shared.Services.Log;
    using AlsaNex.Shared.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Window = System.Windows.Window;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Step counter: 0 is welcome, 1 folder, 2 Windows account, 3 database, 4 HTTP settings and
        /// 5 data folder, and the install leaves it at 7; a panel's value must agree in
        /// btnNext_Click and btnPrev_Click.
        /// </summary>
        private int _ucCounter;        

        /// <summary>
        /// Installation folder: it comes from the Applications.cfg entry at startup, from the
        /// folder panel as the wizard moves, or from a fixed Program Files (x86) path in unattended
        /// mode.
        /// </summary>
        public string AppDir { get; set; }
        /// <summary>
        /// Set true only by AutoRun, marking a run driven by command-line arguments.
        /// </summary>
        public bool IsAuto = false;
        /// <summary>
        /// JSON file of saved service settings under the common application data folder.
        /// </summary>
        public string DataCfgPath { get; set; }
        /// <summary>
        /// Install settings: they start empty, are replaced from the JSON file if it exists, and
        /// are then overwritten by command-line values in unattended mode.
        /// </summary>
        public ServiceDataConfig SrvData { get; set; }
        public AlsaNex.Shared.Services.Log.ILog Log{ get; set; }
        private readonly IHostingSystem _hostingSystem;
        private readonly IFileOperation _fileOperation;
        private readonly IConfigurationService _configurationService;

        public MainWindow()
        {
            InitializeComponent();
            _hostingSystem = new HostingSystem();
            _fileOperation = new FileOperation();
            // The log folder is a fixed path under Program Files (x86) and does not depend on the
            // folder chosen later in the wizard.
            string programDir = _hostingSystem.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Fennotra Software\Fennotra Communication Services");
            string logDir = _hostingSystem.PathCombine(programDir, "Logs");
            // Log file named by the current day in yyyyMMdd form followed by .install.log.
            Log = LogFactory.Create(_hostingSystem.PathCombine(logDir, _hostingSystem.GetDateTimeNow().ToString("yyyyMMdd") + @".install.log"));
            _configurationService = new ConfigurationService(_hostingSystem, _fileOperation, SerializerFactory.Create(), new UserAccountService(this.Log));
            // A 1 ms timer defers the startup work until the constructor has returned and the
            // dispatcher runs the tick.
            DispatcherTimer appTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1) };

            appTimer.Tick += (object ob, EventArgs ev) =>
            {
                // Stopped first so the startup block runs a single time.
                appTimer.Stop();
                // A synchronous Invoke of an empty action at Background priority waits until
                // queued higher-priority work, such as layout and rendering, has run before the
                // slower steps below.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));

                // Fresh object so the panels can be prefilled with defaults when no saved JSON
                // file exists.
                SrvData = new ServiceDataConfig();

                btnPrevious.Visibility = Visibility.Hidden;
                ct3Database.lblDBError.Visibility = Visibility.Hidden;
                _ucCounter = 0;

                string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string appCfgPath = _hostingSystem.PathCombine(programData, @"Fennotra Software\Applications.cfg");

                if (_fileOperation.FileExists(appCfgPath))
                {
                    // Each line is key=value, split with a limit of 2 so a value containing '='
                    // stays whole; a matching line with value C:\Apps\A=B sets AppDir to
                    // C:\Apps\A=B, and only the first match is used.
                    foreach (var line in _fileOperation.ReadAllLines(appCfgPath))
                    {
                        var data = line.Split(new[] { '=' }, 2);
                        if (data.Count() > 1 && data[0].Trim() == "ALSANEX")
                        {
                            AppDir = data[1].Trim();
                            break;
                        }
                    }
                }
                // A folder recorded in Applications.cfg that holds Update.exe hands this run over:
                // the updater starts hidden in that folder and the window closes without showing
                // the wizard.
                if (!string.IsNullOrEmpty(AppDir))
                {
                    var exe = _hostingSystem.PathCombine(AppDir, "Update.exe");
                    if (_fileOperation.FileExists(exe))
                    {
                        _hostingSystem.StartProcessHidden(exe, "", AppDir);
                        // Close is posted rather than called so it runs after this tick handler
                        // returns.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { Close(); }));
                        return;
                    }
                }

                DataCfgPath = _hostingSystem.PathCombine(programData, @"Fennotra Software\ALSANEX\ALSANEXServiceData.json");
                // Saved settings from an earlier install prefill the wizard; otherwise only the
                // settings folder is created.
                if (_fileOperation.FileExists(DataCfgPath))
                {
                    SrvData = _configurationService.GetServiceDataConfig(DataCfgPath);
                }
                else
                {
                    string defaultCfgPath = _hostingSystem.PathCombine(programData, @"Fennotra Software", "ALSANEX");
                    _hostingSystem.CreateDirectory(defaultCfgPath);
                }

                var args = Environment.GetCommandLineArgs();
                // The arguments come back as a StringDictionary, whose keys are case-insensitive
                // and whose indexer gives null for a missing key; AutoRun relies on that null.
                var cmdArgs = _hostingSystem.GetCommandArguments(args);

                // With one entry or none, the wizard runs interactively.
                if (cmdArgs.Count > 1)   //if console commands has run this app and arguments added.
                {
                    if (AutoRun(cmdArgs))
                    {
                        // AutoRun has already posted the Next click for the install step, and this
                        // close is queued after it at the same priority, so it runs only once the
                        // install finishes; when AutoRun returns false, the window stays open
                        // showing its message.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { btnClose_Click(btnClose, null); }));
                        return;
                    }
                }
                else  //Load screen
                {
                    ct2Directory.Init(this);
              
                    ct3Database.txtDbServer.Text = SrvData.DBServer;
                    ct3Database.txtUserName.Text = SrvData.DBUserName;
                    ct3Database.txtPwd.Password = SrvData.DBPassword;
                    ct3Database.cbxDbCredential.IsChecked = SrvData.UseSQLAuthorization;
                    Ct4WindowsAccount.txtDomainUserName.Text = SrvData.DomainUserName;
                    Ct4WindowsAccount.Init(this);

                    ct5Http.txtAccountCode.Text = SrvData.AccountCode;
                    ct5Http.txtAdminEmail.Text = SrvData.WebServerAdminEmail;
                    // A stored port of 0 means unset, so the default is shown instead; a saved
                    // TcpPortNumber of 0 displays DEFAULT_TPC_PORT.
                    ct5Http.txtTCPPort.Text = (SrvData.TcpPortNumber == 0 ? VariableName.DEFAULT_TPC_PORT : SrvData.TcpPortNumber).ToString();
                    ct5Http.txtHttpsPort.Text = (SrvData.HttpsPortNumber == 0 ? VariableName.DEFAULT_HTTPS_PORT : SrvData.HttpsPortNumber).ToString();
                    ct5Http.txtSSLCertificate.Text = SrvData.SslCertificate;
                    ct5Http.txtCnCertificate.Text = SrvData.CnCertificate;
                    if (ct8ProvidexDataFolder.txtPVXDataDir is not null)
                    {
                        ct8ProvidexDataFolder.txtPVXDataDir.Text = SrvData.PvxInitPath;
                    }
                    // The database panel is initialised only after its server and credential
                    // fields are filled, so its Init runs with those values in place.
                    ct3Database.Init(this);
                    ct9Progress.Init(this);
                }
            };
            appTimer.Start();
        }

        /// <summary>
        /// Fills SrvData from the arguments and queues the install. It returns false after showing
        /// a message for help or for the first missing required value, checked in the order user,
        /// pwd, dbserver, pvxpath. It returns true once the Next click is posted.
        /// </summary>
        private bool AutoRun(StringDictionary args)
        {
            // Help wins over everything else: the usage text goes to AlsaNexSetupHelp.txt in the
            // current directory, and nothing installs even if other arguments are given.
            if (args["help"] is not null)
            {
                string filename = _hostingSystem.PathCombine(Environment.CurrentDirectory, @"AlsaNexSetupHelp.txt");
                ShowUsagePattern(filename);
                CloseAutoRun("Please read help in \n " + filename);
                return false;
            }

            SrvData.DomainUserName = args["user"];
            if (string.IsNullOrEmpty(SrvData.DomainUserName))
            {
                CloseAutoRun("[user] parameter is missing");
                return false;
            }

            SrvData.DomainUserPwd = args["pwd"];
            if (string.IsNullOrEmpty(SrvData.DomainUserPwd))
            {
                CloseAutoRun("[pwd] parameter is missing)");
                return false;
            }

            SrvData.DBServer = args["dbserver"];
            if (string.IsNullOrEmpty(SrvData.DBServer))
            {
                CloseAutoRun("[dbserver] parameter is missing)");
                return false;
            }

            SrvData.PvxInitPath = args["pvxpath"];
            if (string.IsNullOrEmpty(SrvData.PvxInitPath))
            {
                CloseAutoRun("[pvxpath] parameter is missing)");
                return false;
            }

            // TryParse leaves 0 for a missing or non-numeric value, and 0 falls back to the
            // default, so "abc", "0" or no tcpport at all all give DEFAULT_TPC_PORT.
            int.TryParse(args["tcpport"], out var tcpPort);
            SrvData.TcpPortNumber = tcpPort == 0 ? VariableName.DEFAULT_TPC_PORT : tcpPort;

            int.TryParse(args["httpsport"], out var httpsPort);
            SrvData.HttpsPortNumber = httpsPort == 0 ? VariableName.DEFAULT_HTTPS_PORT : httpsPort;

            // ?? replaces only a missing key; a key present with an empty value keeps the empty
            // string.
            SrvData.SslCertificate = args["sslcert"] ?? @"fennotra.jonasportal.example";
            SrvData.DBUserName = args["sqluser"];
            string defaultPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            // Unattended installs go to this fixed folder, overwriting any Applications.cfg value
            // read at startup.
            AppDir = _hostingSystem.PathCombine(defaultPath, @"Fennotra Software", "Fennotra Communication Services");

            SrvData.DBPassword = args["sqlpwd"];

            // SQL authentication is used only when both SQL user and password are given; one
            // without the other falls back to Windows authentication with the domain user's
            // credentials.
            SrvData.UseSQLAuthorization = !string.IsNullOrEmpty(SrvData.DBUserName) && !string.IsNullOrEmpty(SrvData.DBPassword);

            // This service exists only to look up the account code, connecting to a fixed database
            // on the given server with the credentials chosen above.
            DataRepositoryService dbService = new(new DataRepositoryHandler(new DBConnectionFactory((SrvData.UseSQLAuthorization ?
                _configurationService.BuildSqlAuthenticationConnectionString(SrvData.DBServer, "FennotraConstructionDM", SrvData.DBUserName, SrvData.DBPassword) :
                _configurationService.BuildWindowsAuthenticationConnectionString(SrvData.DBServer, "FennotraConstructionDM", SrvData.DomainUserName, SrvData.DomainUserPwd))), new WSDataReaderHandlerUtility(), Log), _hostingSystem, Log);


            // The database is queried only when accountcode is absent, because ?? evaluates its
            // right side only for null.
            SrvData.AccountCode = args["accountcode"] ?? dbService.GetAccountCode();
            SrvData.WebServerAdminEmail = args["email"];
            // The default CN certificate wraps the account code, so an account code of ABC gives
            // JS_ABC_19; this needs AccountCode set on the line above.
            SrvData.CnCertificate = args["cncert"] ?? "JS_" + SrvData.AccountCode + "_19";

            IsAuto = true;
            // Jumps straight to step 5, so the posted Next click runs the install branch.
            _ucCounter = 5;
            // Initialised here because the interactive path in the tick handler, which would call
            // Init, is skipped.
            ct9Progress.Init(this);

            // Posted so it runs after the tick handler finishes and ahead of the close the caller
            // queues next.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { btnNext_Click(btnNext, null); }));
            return true;
        }

        /// <summary>
        /// Replaces any existing help file with fresh usage text; deleting it first leaves the
        /// written file holding only this text.
        /// </summary>
        private void ShowUsagePattern(string filePath)
        {
            if (_hostingSystem.FileExist(filePath))
            {
                _fileOperation.FileDelete(filePath);
            }
            string strInstruction = @"
               =======================================================================================================================================================================================
                Example: ALSANEXSetup.<version#>.EXE --dbserver:localhost --user:domain\user --pwd:[password] --pvxpath:Fennotra_application_path\GJCWIN --tcpport:8351 --email:email@domain.com
               =======================================================================================================================================================================================
                            --user or /user         - Domain user name that will run Fennotra Communication service
                            --pwd or /pwd           - Password for the user
                            --pvxpath or /pvxpath       - Providex Application Folder. please enter Fennotra_application_path\GJCWIN
                        ========================================================================================================================================
                          Data base Info:
                            --dbserver or /dbserver      database sever name
                                    if you use SQL Server authentication please set:
                                            --sqluser or /sqluser    -SQL user name
                                            --sqlpwd or /sqlpwd     -SQL password
                       ========================================================================================================================================     
                        --tcpport or /tcpport           - TCP port default 8351
                        --httpsport or /httpsport         - HTTPS port default 8484
                        --sslcert or/sslcert           - SSL Certificate default fennotra.jonasportal.example
                        --email or /email             - Administrator email
                        --accountcode or /accountcode       - Site Id
                        --cncert or /cncert            - CN Certificate
                   ";
            // WriteToFile takes a list of lines, so the whole multi-line text goes in as one
            // entry.
            var message = new List<string>();
            message.Add(strInstruction);
            _fileOperation.WriteToFile(filePath, message);
        }

        /// <summary>
        /// Turns the welcome screen into an error screen: it shows the message with a pointer to
        /// the help option, relabels the close button and hides Next so the wizard cannot go on.
        /// </summary>
        private void CloseAutoRun(string message)
        {
            ct1Welcome.lblText.Content = new TextBlock { Text = message + ".\n Please run the executable with help parameter for details", TextWrapping = TextWrapping.Wrap };

            btnClose.Content = "Close";

            btnNext.Visibility = Visibility.Hidden;
            _ucCounter++;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Callers hide every panel here before making the single panel for the new step visible.
        /// </summary>
        private void HideAllControls()
        {
            ct1Welcome.Visibility = Visibility.Hidden;
            ct2Directory.Visibility = Visibility.Hidden;
            ct3Database.Visibility = Visibility.Hidden;
            Ct4WindowsAccount.Visibility = Visibility.Hidden;
            ct5Http.Visibility = Visibility.Hidden;
            ct8ProvidexDataFolder.Visibility = Visibility.Hidden;
            ct9Progress.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Advances one step according to _ucCounter and then increments it. The sender is kept as
        /// clickedBtn so the change handlers registered at a step can later enable or disable that
        /// same button, which is btnNext in unattended mode too.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            Button clickedBtn = (Button)sender;
            // Step 0 to 1: leave the welcome screen for the installation folder panel.
            if (_ucCounter == 0)
            {
                btnPrevious.Visibility = Visibility.Hidden;
                imgBackground.Visibility = Visibility.Hidden;
                HideAllControls();
                ct2Directory.Visibility = Visibility.Visible;
                lblHeader.Content = "Installation Folder";

                // The folder is read as the panel appears and read again when leaving the Windows
                // account step.
                AppDir = ct2Directory.GetInstallationFolder();
                _ucCounter++;
                return;
            }
            else if (_ucCounter == 2)
            {
                // Step 2 to 3: the domain credentials typed on the account panel are copied into
                // the database panel before it is shown.
                ct3Database.DomainUserName = this.Ct4WindowsAccount.txtDomainUserName.Text;
                ct3Database.DomainPassword = this.Ct4WindowsAccount.txtDomainUserPwd.Password;

                clickedBtn.IsEnabled = false;
                AppDir = ct2Directory.GetInstallationFolder();

                btnPrevious.Visibility = Visibility.Visible;
                HideAllControls();
                ct3Database.Visibility = Visibility.Visible;
                lblHeader.Content = "Database Info";

                // Returning to this step after a successful test keeps Next enabled and the test
                // button disabled.
                if (ct3Database.IsConnected)
                {
                    clickedBtn.IsEnabled = true;
                    ct3Database.btnTestDbCon.IsEnabled = false;
                }
                else
                {
                    clickedBtn.IsEnabled = false;
                }
                
                // Each time the panel raises ButtonIsVisible, IsConnected is read again: on
                // success Next is enabled and the test button disabled, and on failure the
                // reverse.
                ct3Database.ButtonIsVisible += (object ctDb, EventArgs args) =>
                {
                    if ((ctDb as Ct3Database).IsConnected)
                    {
                        clickedBtn.IsEnabled = true;
                        ct3Database.btnTestDbCon.IsEnabled = false;

                    }
                    else
                    {
                        clickedBtn.IsEnabled = false;
                        ct3Database.btnTestDbCon.IsEnabled = true;
                    }
                };
                _ucCounter++;
                return;
            }
            else if (_ucCounter == 1)
            {
                // Step 1 to 2: Next stays disabled and the domain user test stays enabled until
                // the account panel confirms the user.
                clickedBtn.IsEnabled = false;
                Ct4WindowsAccount.btnTestDomainUser.IsEnabled = true;
                btnPrevious.Visibility = Visibility.Visible;
                HideAllControls();
                Ct4WindowsAccount.Visibility = Visibility.Visible;
                // The account panel receives the current AppDir.
                Ct4WindowsAccount.InstallPath = AppDir;
                lblHeader.Content = "Windows Account Credentials";

                // A user already confirmed on an earlier visit keeps Next enabled.
                if (Ct4WindowsAccount.IsAuthenticatedDomainUser == true)
                {
                    clickedBtn.IsEnabled = true;
                    Ct4WindowsAccount.btnTestDomainUser.IsEnabled = false;
                }
                else
                {
                    clickedBtn.IsEnabled = false;
                }

                Ct4WindowsAccount.ButtonIsVisible += (object ctWindowsAccount, EventArgs args) =>
                {
                    if ((ctWindowsAccount as Ct4WindowsAccount).IsAuthenticatedDomainUser == true )
                    {
                        clickedBtn.IsEnabled = true;
                        Ct4WindowsAccount.btnTestDomainUser.IsEnabled = false;
                    }
                    else
                    {
                        clickedBtn.IsEnabled = false;
                        Ct4WindowsAccount.btnTestDomainUser.IsEnabled = true;
                    }
                };
                _ucCounter++;
                return;
            }
            else if (_ucCounter == 3)
            {
                // Step 3 to 4: the HTTP settings panel has no test, so Next is not gated here.
                btnPrevious.Visibility = Visibility.Visible;
                HideAllControls();
                ct5Http.Visibility = Visibility.Visible;
                lblHeader.Content = "Setup Details";
                _ucCounter++;
            }
            else if (_ucCounter == 4)
            {
                // Step 4 to 5: the data folder panel is initialised on every entry and receives
                // the domain credentials typed on the account panel.
                btnPrevious.Visibility = Visibility.Visible;
                HideAllControls();
                ct8ProvidexDataFolder.Visibility = Visibility.Visible;
                if (lblHeader != null)
                {
                    lblHeader.Content = "Providex Data Folder SetUp";
                }
                ct8ProvidexDataFolder.Init(this);
                ct8ProvidexDataFolder.UserId = this.Ct4WindowsAccount.txtDomainUserName.Text;
                ct8ProvidexDataFolder.Password = this.Ct4WindowsAccount.txtDomainUserPwd.Password;

                if (ct8ProvidexDataFolder.IsAuthenticatedDomainUser == true)
                {
                    clickedBtn.IsEnabled = true;
                    ct8ProvidexDataFolder.btnAccessTest.IsEnabled = false;
                }
                else
                {
                    clickedBtn.IsEnabled = false;
                }

                ct8ProvidexDataFolder.ButtonIsVisible += (object ctAppDataFolder, EventArgs args) =>
                {                    
                    // ?. yields null when the sender is not that panel type, and null == true is
                    // false, so Next stays disabled.
                    if ((ctAppDataFolder as Ct8ProvidexDataFolder)?.IsAuthenticatedDomainUser == true)
                    {
                        clickedBtn.IsEnabled = true;
                        ct8ProvidexDataFolder.btnAccessTest.IsEnabled = false;

                    }
                    else
                    {
                        clickedBtn.IsEnabled = false;
                        ct8ProvidexDataFolder.btnAccessTest.IsEnabled = true;
                    }
                };

                _ucCounter++;
            }
            else if (_ucCounter == 5)
            {
                // Step 5: run the install, with Back hidden so there is no return from here.
                btnPrevious.Visibility = Visibility.Hidden;
                HideAllControls();
                ct9Progress.Visibility = Visibility.Visible;
                imgBackground.Visibility = Visibility.Visible;
                lblHeader.Content = "Installing Fennotra Communication Services";

                clickedBtn.IsEnabled = false;

                // PerformInstall is called synchronously on the UI thread, so the lines below run
                // only after it returns.
                bool installStatus = ct9Progress.PerformInstall();
                _ucCounter++;

                ct9Progress.Visibility = Visibility.Hidden;
                ct1Welcome.Visibility = Visibility.Visible;
                lblHeader.Content = "Completing the ALSANEX Wizard";

                // The result picks the final message; either way the close button becomes Finish
                // and Next is hidden.
                if (installStatus)
                {
                    ct1Welcome.lblText.Content = "Click Finish to exit the ALSANEX Wizard.";
                }
                else
                {
                    ct1Welcome.lblText.Content = new TextBlock { Text = "Installation was completed with errors.\nPlease see log and/or reinstall Fennotra Communication Services.", TextWrapping = TextWrapping.Wrap };
                }

                btnClose.Content = "Finish";
                clickedBtn.Visibility = Visibility.Hidden;
                // Second increment, leaving the counter at 7, which neither Next nor Back handles,
                // so both do nothing afterwards.
                _ucCounter++;
            }
        }

        /// <summary>
        /// Only a true argument has an effect, making Next visible; false leaves its visibility
        /// unchanged.
        /// </summary>
        public void DisableNextBtn(bool isVisible)
        {
            if (isVisible)
            {
                btnNext.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Steps back one panel using the same counter values as btnNext_Click; for example,
        /// counter 4 (HTTP panel showing) shows the database panel and sets counter 3. Counters 6
        /// and 7 match no branch.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // At 0 the welcome screen is already showing, so the button only hides itself.
            if (_ucCounter == 0)
            {
                ((System.Windows.Controls.Button)sender).Visibility = Visibility.Hidden;
            }
            else if (_ucCounter == 1)
            {
                // From the folder panel back to welcome.
                var btnPrev = (System.Windows.Controls.Button)sender;

                btnPrev.Visibility = Visibility.Hidden;
                imgBackground.Visibility = Visibility.Hidden;
                HideAllControls();
                ct1Welcome.Visibility = Visibility.Visible;
                _ucCounter--;

            }
            else if (_ucCounter == 2)
            {
                // From the account panel back to the folder panel: Next is re-enabled because the
                // folder panel has no test, and the folder is read again.
                btnNext.IsEnabled = true;
                btnPrevious.Visibility = Visibility.Hidden;
                imgBackground.Visibility = Visibility.Hidden;
                HideAllControls();
                ct2Directory.Visibility = Visibility.Visible;
                lblHeader.Content = "Installation Folder";
                AppDir = ct2Directory.GetInstallationFolder();
                _ucCounter--;
            }
            else if (_ucCounter == 4)
            {
                // From HTTP settings back to the database panel, with Next and the test button
                // restored from the last IsConnected result.
                if (ct3Database.IsConnected)
                {
                    btnNext.IsEnabled = true;
                    ct3Database.btnTestDbCon.IsEnabled = false;
                }
                else
                {
                    btnNext.IsEnabled = false;
                    ct3Database.btnTestDbCon.IsEnabled = true;
                }
                HideAllControls();
                ct3Database.Visibility = Visibility.Visible;
                lblHeader.Content = "Database Info";

                _ucCounter--;
            }
            else if (_ucCounter == 3)
            {
                // From the database panel back to the account panel, restoring Next from the
                // domain user result and passing AppDir again.
                if (Ct4WindowsAccount.IsAuthenticatedDomainUser == true)
                {
                    btnNext.IsEnabled = true;
                    Ct4WindowsAccount.btnTestDomainUser.IsEnabled = false;
                }
                else
                {
                    btnNext.IsEnabled = false;
                    Ct4WindowsAccount.btnTestDomainUser.IsEnabled = true;
                }
                Ct4WindowsAccount.InstallPath = AppDir;
                btnPrevious.Visibility = Visibility.Visible;
                HideAllControls();
                Ct4WindowsAccount.Visibility = Visibility.Visible;
                lblHeader.Content = "Windows Account Credentials";

                _ucCounter--;
            }
            else if (_ucCounter == 5)
            {
                // From the data folder panel back to HTTP settings; that panel has no test, so
                // Next is enabled.
                btnPrevious.Visibility = Visibility.Visible;
                btnNext.IsEnabled = true;
                HideAllControls();
                ct5Http.Visibility = Visibility.Visible;
                lblHeader.Content = "Setup Details";
                _ucCounter--;
            }
        }
    }
}
