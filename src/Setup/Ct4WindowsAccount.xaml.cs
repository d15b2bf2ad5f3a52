/*
 * Tests the Windows account that will run Fennotra Communication Services: it must log on and be
 * an administrator of this machine. Init must run before the Test button is clicked. Every outcome
 * sets IsAuthenticatedDomainUser, shows one of VariableName.WinAccountMessage's texts and raises
 * ButtonIsVisible; changing the user name or password clears the flag again once the window has
 * subscribed.
 */
using AlsaNex.Setup.Shared;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Windows;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;

namespace Setup
{
    /// <summary>
    /// Interaction logic for Ct4WindowsAccount.xaml
    /// </summary>
    public partial class Ct4WindowsAccount : UserControl
    {
        public event EventHandler ButtonIsVisible;
        public bool IsAuthenticatedDomainUser = false;
        /// <summary>
        /// The installation folder chosen on the page before, set by the window.
        /// </summary>
        public string InstallPath { get; set; }
        private ILog Log;
        private IUserAccountService _userAccountService;

        public Ct4WindowsAccount()
        {
            InitializeComponent();
        }

        internal void Init(MainWindow mainWindow)
        {
            this.Log = mainWindow.Log;
            this._userAccountService = new UserAccountService(this.Log);
        }

        private void btnTestDomainUser_Click(object sender, RoutedEventArgs e)
        {
            this.btnTestDomainUser.IsEnabled = false;
            string userName = this.txtDomainUserName.Text;
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                bool isAuthenticated = _userAccountService.IsUserAuthenticatedByDomain(ref userName, this.txtDomainUserPwd.Password);
                SetAuthenticated(isAuthenticated, isAuthenticated ? VariableName.WinAccountMessage.UserValid : VariableName.WinAccountMessage.NotValidateAccount);
            }
            catch (Exception ex)
            {
                Log.Write("Windows account test of " + userName + " failed: " + ex.Message);
                SetAuthenticated(false, VariableName.WinAccountMessage.FailedToValidate);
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
                SetAuthenticated(false, "");
            }
        }

        private void SetAuthenticated(bool isAuthenticated, string message)
        {
            IsAuthenticatedDomainUser = isAuthenticated;
            this.btnTestDomainUser.IsEnabled = !isAuthenticated;
            this.lblUserValid.Text = message;
            this.lblUserValid.Foreground = (Brush)new BrushConverter().ConvertFromString(isAuthenticated ? "#FF336325" : "#FFEA3146");
            ButtonIsVisible?.Invoke(this, EventArgs.Empty);
        }
    }
}
