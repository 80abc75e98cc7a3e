/*
 * Marks child windows as IWindow; adds no members of its own.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IChildWindow : IWindow
    {
    }
}
