/*
 * Backs the About dialog. It exposes a cancel command that asks, through the message provider, for
 * the About box to close. It also gives the version string of the running assembly and localized
 * texts looked up by key in the shared locale strings.
 */
using System.Reflection;
using System.Windows.Input;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;

namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    public class DialogViewModel : ViewModelBase, IViewModel
    {
        private ICommand _cancel;

        public DialogViewModel(IQBFactory factory) : base(factory)
        {
        }

        /// <summary>
        /// Gets the Cancel Command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // Built on first read and cached, so every binding gets the same command instance;
                // no can-execute check is passed.
                return _cancel ?? (_cancel = new RelayCommand(
                                           i => OnCancel(), null));
            }
        }

        /// <summary>
        /// Implementation of Cancel operation.
        /// </summary>
        private void OnCancel()
        {
            // Nothing is closed here; only the close request message is posted.
            MessageProvider.Notify(
                new AboutQBDialogWindowMessage(QBDMessages.MSGS.CloseAboutQBDialogBox));
        }

        public string Version
        {
            get
            {
                try
                {
                    // Reads the four-part version of the assembly that holds this code; any
                    // exception on the way is caught and the all-zero string below is returned
                    // instead.
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch
                {
                    return "0.0.0.0";
                }
            }
        }

        public string StrAboutQbDetailedText01
        {
            // Each of these getters repeats the keyed lookup on every read rather than caching the
            // text.
            get { return LocaleResources.Strings["StrAboutQbDetailedText01"]; }
        }

        public string StrAboutQbDetailedText02
        {
            get { return LocaleResources.Strings["StrAboutQbDetailedText02"]; }
        }

        public string StrAboutQbDetailedText03
        {
            get { return LocaleResources.Strings["StrAboutQbDetailedText03"]; }
        }

        public string StrAboutQbDetailedText04
        {
            get { return LocaleResources.Strings["StrAboutQbDetailedText04"]; }
        }

        public string StrAboutQbDetailsHeader
        {
            get { return LocaleResources.Strings["StrAboutQbDetailsHeader"]; }
        }

        public string StrAboutQbVersion
        {
            get { return LocaleResources.Strings["StrAboutQbVersion"]; }
        }
    }
}
