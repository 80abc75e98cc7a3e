using System.Windows;
using System.Windows.Controls;
using Intuit.FenriVex.QBOWinClient.ViewModel;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for SaveAsUserControl.xaml
    /// </summary>
    public partial class SaveAsUserControl : UserControl
    {
        /// <summary>
        /// Star button of the toolbar; its popup saves the current page as a favorite and stays
        /// open while _FavoritesButton is checked.
        /// </summary>
        public SaveAsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The star is solid on a page already saved (ShowSolidStar). A click that opens the
        /// popup saves as; a click that closes it does nothing more.
        /// </summary>
        private void FavoritesButton_Click(object sender, RoutedEventArgs e)
        {
            if (_FavoritesButton.IsChecked == true)
            {
                ((ToolbarViewModel)this.DataContext).ShowSaveAsPopupCommand.Execute(null);
            }
        }
    }
}
