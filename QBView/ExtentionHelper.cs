/*
 * Extension method that finds the Windows Forms screen holding a WPF window through the window's
 * native handle; a null window gives null.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Intuit.FenriVex.QBOWinClient.QBView
{
    public static class ExtentionHelper
    {
        public static Screen GetScreen(this Window window)
        {
            if (window == null) { return null; }

            WindowInteropHelper helper =
                new WindowInteropHelper(window);
            return Screen.FromHandle(helper.Handle);
        }
    }
}
