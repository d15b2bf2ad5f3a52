/*
 * Lets the installer choose a data folder, by typing or through a Windows Forms folder browser,
 * and tests whether the account in UserId and Password can write to it. Init must run before the
 * Test button is clicked, because it creates the logger, account service and validator that the
 * test uses. Every outcome goes through ResetTestUserDomain, which sets IsAuthenticatedDomainUser
 * and the status label, re-enables Test unless the check passed, and raises ButtonIsVisible so the
 * host window can react. Changing the path clears the flag again, so a passed test never survives
 * a different folder.
 */
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Controls;
using System.Windows;

namespace Setup
{
    /// <summary>
    /// Interaction logic for Ct8ProvidexDataFolder.xaml
    /// </summary>
    public partial class Ct8ProvidexDataFolder : UserControl
    {
        /// <summary>
        /// Raised at the end of every ResetTestUserDomain call, after IsAuthenticatedDomainUser has
        /// been updated, so handlers can read the new state.
        /// </summary>
        public event EventHandler ButtonIsVisible;
        /// <summary>
        /// True only after a successful access test; any later reset with a false result clears it.
        /// </summary>
        public bool IsAuthenticatedDomainUser = false;
        /// <summary>
        /// Set from outside this control; an empty value stops the access test before it starts.
        /// </summary>
        public string UserId = null;
        public string Password = null;
        /// <summary>
        /// Turns the colour strings given to ResetTestUserDomain into label brushes; it is created
        /// before the constructor's first reset needs it.
        /// </summary>
        private readonly BrushConverter brushConverter;
        private UIValidation _uiValidation;
        private ILog Log;
        private IUserAccountService _userAccountService;

        /// <summary>
        /// Must be called before the Test button is used, since these three fields stay null until
        /// then.
        /// </summary>
        internal void Init(MainWindow mainWindow)
        {
            this.Log = mainWindow.Log;
            this._userAccountService = new UserAccountService(this.Log);
            this._uiValidation = new UIValidation(new HostingSystem(), this.Log);
        }

        public Ct8ProvidexDataFolder()
        {
            brushConverter = new BrushConverter();
            IsAuthenticatedDomainUser = false;
            InitializeComponent();
            // The browse button follows whatever enabled state the path box has after the XAML has
            // loaded.
            if (this.txtPVXDataDir.IsEnabled)
            {
                this.btnApplicationData.IsEnabled = true;
            }
            else
            {
                              this.btnApplicationData.IsEnabled = false;
            }
            // No handler can be attached yet, so this first prompt never raises ButtonIsVisible
            // and only sets the label, the flag and the Test button.
            ResetTestUserDomain(false, Visibility.Visible, "Please enter your Fennotra_application_path\\gjcwin", "#FF336325");
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // Test is disabled at once; every failing path below re-enables it through
            // ResetTestUserDomain, and only a passed check leaves it disabled.
            this.btnAccessTest.IsEnabled = false;
            var dir = this.txtPVXDataDir.Text;
            // An empty path or a missing user ends the test early, with the default failure
            // colour.
            if (string.IsNullOrEmpty(dir))
            {
                   ResetTestUserDomain(false, Visibility.Visible, "Please choose folder");
                   return;
            }

            if (string.IsNullOrEmpty(UserId))
            {
                ResetTestUserDomain(false, Visibility.Visible, "user missing");
                return;
            }

            // Only a path accepted by IsFennotraDirectory is tested for access; any other path gets
            // the incorrect-path message instead.
            if (this._uiValidation.IsFennotraDirectory(dir))
            {
                // check if user has access to create/write in this directory
                try
                {
                    // The finally block restores the arrow cursor on every exit, including the
                    // early returns and the exception paths.
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    // The returned flag decides the colour, the authenticated state and whether
                    // Test is enabled again.
                    bool isAuthenticateUser = this._userAccountService.AccessDirectory(dir, this.UserId, this.Password);
                    this.ResetTestUserDomain(isAuthenticateUser, Visibility.Visible, isAuthenticateUser ? "user " + this.UserId + " has write access" : "user: " + this.UserId + " doesn't have write access to the folder");
                    return;
                }
                catch (UnauthorizedAccessException accessEx)
                {
                    // Both catch blocks show the same message to the user; only the log tells an
                    // access denial apart from other errors.
                    Log.Write("Unauthorized Access Exception Directory: " + dir + " Error: " + accessEx.Message);
                    this.ResetTestUserDomain(false, Visibility.Visible, "user: " + this.UserId + " doesn't have write access to the folder");
                    return;
                }
                catch (Exception accessEx)
                {
                    Log.Write("Exception to validate access to " + dir + ": " + accessEx.Message);
                    this.ResetTestUserDomain(false, Visibility.Visible, "user: " + this.UserId + " doesn't have write access to the folder");
                    return;
                }
                finally
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            else
            {
                this.ResetTestUserDomain(false, Visibility.Visible, "Your Fennotra path is incorrect. Please enter your Fennotra_application_path\\gjcwin", "#FFEA3146");
            }
        }

        /// <summary>
        /// The status is hidden before the dialog opens, and the chosen path is written back into
        /// the text box, which triggers the TextChanged reset.
        /// </summary>
        private void btnApplicationData_Click(object sender, RoutedEventArgs e)
        {
            this.ResetTestUserDomain(false, Visibility.Hidden, "");
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = this.txtPVXDataDir.Text;
                folderBrowserDialog.ShowDialog();
                this.txtPVXDataDir.Text = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Any edit to the path makes an earlier test result stale, so the flag is cleared once a
        /// host has subscribed.
        /// </summary>
        private void txtPVXDataDir_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ButtonIsVisible != null)
            {
                ResetTestUserDomain(false, Visibility.Hidden, "");
            }
        }

        /// <summary>
        /// When no colour is passed, a passed check uses the first default colour and disables
        /// Test, and a failure uses the second and enables it. For example, (false, Visible, "user
        /// missing") shows that text in the failure colour with Test enabled. A colour that is
        /// passed overrides both defaults, and an empty one leaves the current brush as it is.
        /// </summary>
        private void ResetTestUserDomain(bool isAuthenticateUser, Visibility lblUserValidVisibility, string consoleMessage = "", string lblUserValidForeground = null)
        {
            if(isAuthenticateUser)
            {
                lblUserValidForeground = lblUserValidForeground ?? "#FF336325";
                btnAccessTest.IsEnabled = false;
            }
            else
            {
                lblUserValidForeground = lblUserValidForeground ?? "#FFEA3146";
                btnAccessTest.IsEnabled = true;
            }
            IsAuthenticatedDomainUser = isAuthenticateUser;
            this.lblUserValid.Visibility = lblUserValidVisibility;
            this.lblUserValid.Text = consoleMessage;
            if(!string.IsNullOrEmpty(lblUserValidForeground))
            {
                this.lblUserValid.Foreground = (Brush)brushConverter.ConvertFromString(lblUserValidForeground);
            }

            if (ButtonIsVisible != null)
            {
                ButtonIsVisible(this, EventArgs.Empty);
            }
        }

    }
}
