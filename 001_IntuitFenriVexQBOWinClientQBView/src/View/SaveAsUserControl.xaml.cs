using System.Windows.Controls;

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
    }
}
