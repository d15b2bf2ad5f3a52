/*
 * The wizard's first and last page: MainWindow sets the label's content to the finish text or to
 * what stopped a silent install.
 */
using UserControl = System.Windows.Controls.UserControl;

namespace Setup
{
    /// <summary>
    /// Interaction logic for Ct1Welcome.xaml
    /// </summary>
    public partial class Ct1Welcome : UserControl
    {
        public Ct1Welcome()
        {
            InitializeComponent();
        }
    }
}
