namespace Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces
{
    /// <summary>
    /// Marks the view models: the container registers every type of this assembly based on it,
    /// and a window takes the constructor argument that is one as its DataContext.
    /// </summary>
    public interface IViewModel
    {
    }
}
