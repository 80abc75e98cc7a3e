/*
 * Marks the update-installed window as an IWindow; no members added.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface INewUpdateInstalled : IWindow
    {
    }
}
