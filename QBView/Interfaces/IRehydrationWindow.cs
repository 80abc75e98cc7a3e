/*
 * Marks the rehydration window as an IWindow; adds no members.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IRehydrationWindow : IWindow
    {
    }
}
