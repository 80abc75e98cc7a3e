/*
 * Holds the state shared by the view models: a dirty flag that raises a change notice only when
 * its value really changes, window and closing flags, and a message provider taken from the
 * factory.
 */
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    public class ViewModelBase : NotifyPropertyChanged
    {
        private bool _isDirty;
        protected readonly IQBFactory _factory;

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty == value) return;
                _isDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        public bool IsWaitOnSwitchCompany { get; set; }

        public bool IsWindowFullyLoaded { get; set; }

        public string Title { get; set; }

        public string CurrentUrl { get; set; }

        public bool IsClosing { get; set; }

        public IMessageProvider MessageProvider { get; set; }

        public ViewModelBase(IQBFactory factory)
        {
            _factory = factory;
            // With a null factory no provider is created, and MessageProvider stays null until it
            // is set from outside.
            if (_factory != null)
                MessageProvider = _factory.Create<IMessageProvider>();

            IsWaitOnSwitchCompany = true;
        }
    }
}
