using System.Windows.Controls;
using Intuit.FenriVex.QBOWinClient.ViewModel;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for QBToolbarUserControl.xaml
    /// </summary>
    public partial class QBToolbarUserControl : UserControl
    {
        /// <summary>
        /// The view model comes through the constructor so that WindowActivator makes it the
        /// DataContext.
        /// </summary>
        public QBToolbarUserControl(ToolbarViewModel viewModel)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected index is already written to SelectedId; the view model decides between
        /// switching the company, signing out (the last entry) and a silent refresh.
        /// </summary>
        private void CompanySwitcherComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ToolbarViewModel)this.DataContext).SwitchCompaniesCommand.Execute(null);
        }
    }
}
