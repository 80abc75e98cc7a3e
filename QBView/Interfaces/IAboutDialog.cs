/*
 * Marks the about dialog as an IWindow; declares no members itself.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IAboutDialog : IWindow
    {
    }
}
