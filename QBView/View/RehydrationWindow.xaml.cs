using System.Windows;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for RehydrationWindow.xaml
    /// </summary>
    public partial class RehydrationWindow : Window, IRehydrationWindow
    {
        /// <summary>
        /// Hidden window that hosts the hydration browser.
        /// </summary>
        public RehydrationWindow()
        {
            InitializeComponent();
        }
    }
}
