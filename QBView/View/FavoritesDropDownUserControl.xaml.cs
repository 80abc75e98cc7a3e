using System.Windows.Controls;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
	/// <summary>
	/// Interaction logic for FavoritesDropDownUserControl.xaml
	/// </summary>
	public partial class FavoritesDropDownUserControl : UserControl
	{
		/// <summary>
		/// Favorites drop-down; its parts are defined in the XAML.
		/// </summary>
		public FavoritesDropDownUserControl()
		{
			InitializeComponent();
		}
	}
}
