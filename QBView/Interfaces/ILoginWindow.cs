/*
 * Marks the login window as an IWindow; declares nothing more.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface ILoginWindow : IWindow
    {
    }
}
