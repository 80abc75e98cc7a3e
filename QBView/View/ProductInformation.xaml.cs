using System.Linq;
using System.Windows;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Interaction logic for ProductInformation.xaml
    /// </summary>
    public partial class ProductInformation : Window, IProductInfo
    {
        /// <summary>
        /// Shows the company of the open shell and closes through its MainWindowViewModel, so the
        /// data context is the shell window's own view model rather than a second one.
        /// </summary>
        public ProductInformation()
        {
            DataContext = Application.Current.Windows.OfType<MainWindow>().Select(window => window.DataContext).FirstOrDefault();
            InitializeComponent();
        }
    }
}
