/*
 * Builds no menu content: each GetMainMenu call returns a new empty Menu, GetMenuItems returns
 * null, and SetGenericCommand discards its argument.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.QBView
{
    public class JsonMenuBuilder : IMenuBuilder
    {
        public Menu GetMainMenu()
        {
            return new Menu();
        }

        public List<MenuItem> GetMenuItems()
        {
            return null;
        }

        public void SetGenericCommand(ICommand cmd)
        {

        }
    }
}
