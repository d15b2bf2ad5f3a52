/*
 * Lets the installer choose the installation folder, by typing or through a Windows Forms folder
 * browser. Init starts it from the folder already registered for ALSANEX, else from the folder that
 * a silent install uses.
 */
using System;
using System.IO;
using System.Windows;
using UserControl = System.Windows.Controls.UserControl;

namespace Setup
{
    /// <summary>
    /// Interaction logic for Ct2Directory.xaml
    /// </summary>
    public partial class Ct2Directory : UserControl
    {
        public Ct2Directory()
        {
            InitializeComponent();
        }

        internal void Init(MainWindow mainWindow)
        {
            this.txtInstallDir.Text = !string.IsNullOrEmpty(mainWindow.AppDir) ? mainWindow.AppDir :
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Fennotra Software", "Fennotra Communication Services");
        }

        public string GetInstallationFolder()
        {
            return this.txtInstallDir.Text;
        }

        private void btnInstallDir_Click(object sender, RoutedEventArgs e)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = this.txtInstallDir.Text;
                folderBrowserDialog.ShowDialog();
                this.txtInstallDir.Text = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
