/*
 * Minimal view model for a child window: it adds nothing to the base except starting out not dirty
 * and not fully loaded.
 */
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    public class ChildWindowViewModel : ViewModelBase, IViewModel
    {
        public ChildWindowViewModel(IQBFactory factory)
            : base(factory)
        {
            IsDirty = false;
            IsWindowFullyLoaded = false;
        }
    }
}
