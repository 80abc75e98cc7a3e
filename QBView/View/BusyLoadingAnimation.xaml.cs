/*
 * Code-behind for a user control with no logic of its own; its constructor only loads the markup
 * from XAML.
 */
using System.Windows.Controls;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for BusyLoadingAnimation.xaml
    /// </summary>
    public partial class BusyLoadingAnimation : UserControl
    {
        public BusyLoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
