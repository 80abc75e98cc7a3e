using System.Windows.Controls;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for RealmSelectionUserControl.xaml
    /// </summary>
    public partial class RealmSelectionUserControl : UserControl
    {
        /// <summary>
        /// Company list of the login screen with Back and Open Company; it binds to the login
        /// screen's LoginViewModel.
        /// </summary>
        public RealmSelectionUserControl()
        {
            InitializeComponent();
        }
    }
}
