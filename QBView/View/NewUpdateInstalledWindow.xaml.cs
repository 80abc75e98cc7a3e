using System.Windows;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.ViewModel;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for NewUpdateInstalledWindow.xaml
    /// </summary>
    public partial class NewUpdateInstalledWindow : Window, INewUpdateInstalled
    {
        /// <summary>
        /// The view model comes through the constructor so that WindowActivator makes it the
        /// DataContext.
        /// </summary>
        public NewUpdateInstalledWindow(NewUpdateInstalledViewModel viewModel)
        {
            InitializeComponent();
        }
    }
}
