/*
 * Marks the web view window as an IWindow; declares no members.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IWebViewWindow : IWindow
    {
    }
}
