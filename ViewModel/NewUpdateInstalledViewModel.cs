/*
 * Backs the dialog shown once a new version has been downloaded. It supplies the headline and
 * release-notes text, and three commands that close the dialog. Update-now and remind-me-later
 * each send a CloseUpdatesDialogMessage through MessageProvider, with "restartnow" or
 * "restartlater". Cancel picks one of those two according to the Show flag. ShouldEnable gates
 * only the remind-me-later command, through CanEnable, and each command is created on first read
 * of its property and then reused.
 */
using System;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using static Intuit.FenriVex.QBOWinClient.Common.LocaleResources;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;
using System.Windows.Input;

namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    public class NewUpdateInstalledViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// These stay null until their property getter first runs, and that same instance is
        /// returned on every later read.
        /// </summary>
        ICommand _remindmeLater;
        ICommand _updatenow;
        ICommand _cancel;
        /// <summary>
        /// Both flags start true, so remind-me-later starts enabled and cancel starts out meaning
        /// restart later.
        /// </summary>
        private bool _shouldEnable = true;
        private bool _show = true;

        public NewUpdateInstalledViewModel(IQBFactory factory)
            : base(factory)
        {
        }
        public ICommand UpdateNowCommand
        {
            get
            {
                if (_updatenow == null)
                {
                    _updatenow = new RelayCommand(i => UpdateNow(), null);
                }
                return _updatenow;
            }
        }
        public ICommand RemindMeLaterCommand
        {
            get
            {
                if (_remindmeLater == null)
                {
                    // Only this command is given a predicate, so ShouldEnable has no bearing on
                    // update-now or cancel.
                    _remindmeLater = new RelayCommand(i => OnRemindmeLaterSelection(), new Predicate<object>(this.CanEnable));

                }
                return _remindmeLater;
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                if (_cancel == null)
                {
                    _cancel = new RelayCommand(i => OnCancel(), null);
                }
                return _cancel;
            }
        }

        /// <summary>
        /// The command parameter is ignored; the answer is the current ShouldEnable value.
        /// </summary>
        private bool CanEnable(object obj)
        {
            return ShouldEnable;
        }

        public bool ShouldEnable
        {
            get { return _shouldEnable; }
            set
            {
                _shouldEnable = value;
                base.OnPropertyChanged("ShouldEnable");
            }
        }
         
        public bool Show
        {
            get { return _show; }
            set
            {
                _show = value;
                base.OnPropertyChanged("Show");
            }
        }

        public string NewVersion
        {
            get
            {
                try
                {
                    string result = string.Empty;
                    // A missing key leaves result empty, which sends the code to one of the
                    // English fallbacks below.
                    if (Strings.ContainsKey("StrUpgradedMessage"))
                    {
                        result = Strings["StrUpgradedMessage"];
                    }

                    // The localized template receives the version as argument zero; for example, a
                    // template holding {0} with version 2.1 yields that text with 2.1 in its
                    // place.
                    if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(NewUpdateInfo.GetNewVersion()))
                    {
                        result = string.Format(result, new object[] {NewUpdateInfo.GetNewVersion()});
                    }
                    else if (!string.IsNullOrEmpty(NewUpdateInfo.GetNewVersion()))
                    {
                        result = "FenriVex " + NewUpdateInfo.GetNewVersion() +
                                 " is downloaded and ready to use. Restart now to make it yours.";
                    }
                    else
                    {
                        result = "A new FenriVex version is downloaded and ready to use. Restart now to make it yours.";
                    }

                    return result;
                }
                catch (Exception exception)
                {
                    // Any exception, such as a FormatException from a template whose placeholders
                    // need more than one argument, is reported here, and the generic sentence
                    // still gives the view a string.
                    ExceptionHandlerViewModel.HandleViewModelException(exception, "NewUpdateInstalledViewModel");
                    return "A new FenriVex version is downloaded and ready to use. Restart now to make it yours.";
                }
            }
        }

        public string ReleaseNotes
        {
            get
            {
                // Null or empty notes fall back to the fixed line below.
                if (!string.IsNullOrEmpty(NewUpdateInfo.GetNewReleaseNotes()))
                {
                    return NewUpdateInfo.GetNewReleaseNotes();
                }

                return "We made this version of FenriVex faster, better, stronger.";
            }
        }
        /// <summary>
        /// Restart the application now. Notify the updates dialog to close itself.
        /// </summary>
        private void UpdateNow()
        {
            MessageProvider.Notify(new CloseUpdatesDialogMessage("restartnow"));
        }

        /// <summary>
        /// User wants to restart the application later.
        /// Notify the updates dialog to close itself.
        /// </summary>
        private void OnRemindmeLaterSelection()
        {
            // The two close handlers differ only in this string.
            MessageProvider.Notify(new CloseUpdatesDialogMessage("restartlater"));
        }

        /// <summary>
        /// If show is true, close the dialog with message restart later. Else close it with message update now.
        /// </summary>
        private void OnCancel()
        {
            if(_show)
                OnRemindmeLaterSelection();
            else
            {
                UpdateNow();
            }
        }
    }
}
