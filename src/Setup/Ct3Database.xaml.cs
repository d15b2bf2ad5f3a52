/*
 * Tests the connection to the FennotraConstructionDM database as the silent install connects to it:
 * with SQL Server authentication when the box is checked, else with the Windows account of the
 * previous page in DomainUserName and DomainPassword. Init must run before the Test button is
 * clicked. Every outcome sets IsConnected, shows any error in lblDBError and raises
 * ButtonIsVisible; changing an input clears IsConnected again once the window has subscribed.
 */
using AlsaNex.Shared.DBRepository;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using AlsaNex.Shared.Utilities;
using System;
using System.Windows;
using UserControl = System.Windows.Controls.UserControl;

namespace Setup
{
    /// <summary>
    /// Interaction logic for Ct3Database.xaml
    /// </summary>
    public partial class Ct3Database : UserControl
    {
        private const string DATABASE = "FennotraConstructionDM";

        public event EventHandler ButtonIsVisible;
        public bool IsConnected = false;
        public string DomainUserName = null;
        public string DomainPassword = null;
        private ILog Log;
        private IHostingSystem _hostingSystem;
        private IConfigurationService _configurationService;

        public Ct3Database()
        {
            InitializeComponent();
        }

        internal void Init(MainWindow mainWindow)
        {
            this.Log = mainWindow.Log;
            this._hostingSystem = new HostingSystem();
            this._configurationService = new ConfigurationService(_hostingSystem, new FileOperation(), SerializerFactory.Create(), new UserAccountService(this.Log));
        }

        private void btnTestDbCon_Click(object sender, RoutedEventArgs e)
        {
            this.btnTestDbCon.IsEnabled = false;
            string connectionString = this.cbxDbCredential.IsChecked == true ?
                _configurationService.BuildSqlAuthenticationConnectionString(this.txtDbServer.Text, DATABASE, this.txtUserName.Text, this.txtPwd.Password) :
                _configurationService.BuildWindowsAuthenticationConnectionString(this.txtDbServer.Text, DATABASE, this.DomainUserName, this.DomainPassword);
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                var dbService = new DataRepositoryService(new DataRepositoryHandler(new DBConnectionFactory(connectionString), new WSDataReaderHandlerUtility(), Log), _hostingSystem, Log);
                bool isConnected = dbService.DatabaseExists(DATABASE) && dbService.CheckAccess(DATABASE);
                SetConnected(isConnected, isConnected ? "" : "There is no access to the " + DATABASE + " database on " + this.txtDbServer.Text);
            }
            catch (Exception ex)
            {
                Log.Write("Database connection test to " + this.txtDbServer.Text + " failed: " + ex.Message);
                SetConnected(false, ex.Message);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void Input_Changed(object sender, RoutedEventArgs e)
        {
            if (ButtonIsVisible != null)
            {
                SetConnected(false, "");
            }
        }

        private void SetConnected(bool isConnected, string error)
        {
            IsConnected = isConnected;
            this.btnTestDbCon.IsEnabled = !isConnected;
            this.lblDBError.Text = error;
            this.lblDBError.Visibility = string.IsNullOrEmpty(error) ? Visibility.Hidden : Visibility.Visible;
            ButtonIsVisible?.Invoke(this, EventArgs.Empty);
        }
    }
}
