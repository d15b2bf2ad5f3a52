/*
 * Setup details: account code, administrator e-mail, the TCP and HTTPS ports and the two
 * certificate names, which MainWindow fills from the saved settings and Ct9Progress reads.
 */
using UserControl = System.Windows.Controls.UserControl;

namespace Setup
{
    /// <summary>
    /// Interaction logic for Ct5Http.xaml
    /// </summary>
    public partial class Ct5Http : UserControl
    {
        public Ct5Http()
        {
            InitializeComponent();
        }
    }
}
