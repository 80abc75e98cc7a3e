/*
 * Marks the main shell window as an IWindow; declares no members.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IMainWindow : IWindow
    {
    }
}
