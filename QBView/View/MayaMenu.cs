using System.Windows.Controls;

namespace Intuit.FenriVex.QBOWinClient.QBView.View
{
    /// <summary>
    /// Main menu of the shell window. MainWindow.xaml binds its items and enabled state to
    /// MainWindowViewModel.
    /// </summary>
    public class MayaMenu : Menu
    {
    }
}
