namespace Intuit.FenriVex.QBOWinClient.Common.Interfaces
{
    /// <summary>
    /// Typed factory: the container implements it (AsFactory) and resolves T on each call.
    /// </summary>
    public interface IQBFactory
    {
        T Create<T>();
    }
}
