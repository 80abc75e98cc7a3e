using System.Windows.Controls;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for QBAnimation.xaml
    /// </summary>
    public partial class QBAnimation : UserControl
    {
        /// <summary>
        /// Busy animation shown on the main shell while it waits.
        /// </summary>
        public QBAnimation()
        {
            InitializeComponent();
        }
    }
}
