/*
 * Contract for building the application's WPF menu, both as a ready Menu and as loose top-level
 * items.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IMenuBuilder
    {
        Menu GetMainMenu();

        List<MenuItem> GetMenuItems();

        void SetGenericCommand(ICommand cmd);
    }
}
