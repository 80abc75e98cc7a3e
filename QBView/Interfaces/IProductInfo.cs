/*
 * Marks the product information window as an IWindow; declares nothing.
 */
namespace Intuit.FenriVex.QBOWinClient.QBView.Interfaces
{
    public interface IProductInfo : IWindow
    {
    }
}
