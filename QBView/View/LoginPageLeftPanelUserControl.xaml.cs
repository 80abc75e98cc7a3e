/*
 * Code-behind for a user control with no behavior of its own; the constructor only loads its XAML
 * markup.
 */
using System.Windows.Controls;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for LoginPageLeftPanelUserControl.xaml
    /// </summary>
    public partial class LoginPageLeftPanelUserControl : UserControl
    {
        public LoginPageLeftPanelUserControl()
        {
            InitializeComponent();
        }
    }
}
