/*
 * Drives the sign-in and company (realm) selection screen. A SignInMessage either shows a
 * localized error or starts OnLogin, which fetches the user's realm list and fills
 * RealmCollection. With exactly one realm it opens that realm directly; otherwise it shows the
 * realm grid. Opening a realm goes through ProcessRealmSelection, which awaits OAuth2 hydration
 * for the realm at SelectedId, requests version and preference updates through UpdateDBMessage and
 * GetDataDBMessage, and on success broadcasts the cookies in a LoginMessage. Results are reported
 * through MessageProvider notifications rather than return values, and the isLoadingRealmSelection
 * flag keeps a grid-started selection from running twice at once. Changing EnvSelectedId rewrites
 * the base URL and environment entries in the exe's appSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Input;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.Services.KeyValue;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;
using Model = Intuit.FenriVex.QBOWinClient.Model;

namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    /// <summary>
    /// View model bound to the login and realm selection views; it holds screen state in fields and
    /// raises change notifications by name, often for derived properties rather than the field that
    /// changed.
    /// </summary>
    public class LoginViewModel : ViewModelBase, IViewModel
    {
        #region Members

        /// <summary>
        /// Logger for this type, used for failed realm fetches, a null realm list, failed cache
        /// clears, stay-signed-in requests and failed database reads.
        /// </summary>
        private ILogService logService = new FileLogService(typeof(LoginViewModel));

        /// <summary>
        /// Holds already-localized text, because the ErrorMessage setter stores the lookup result
        /// from LocaleResources.Strings and not the resource key it is given.
        /// </summary>
        private string errorMessage = string.Empty;      

        /// <summary>
        /// Maps environment names to base URLs; it is filled in the constructor, its keys feed
        /// EnvKeys and its values are read by ProcessEnvSelection.
        /// </summary>
        private Dictionary<string, string> envDict = new Dictionary<string, string>();

        /// <summary>
        /// Supplies only the empty starting contents of RealmCollection; later fills come straight
        /// from UserInfo.realmSelection.
        /// </summary>
        private List<UserInfo.RealmDetail> realmList = new List<UserInfo.RealmDetail>();

        /// <summary>
        /// Command fields are created on the first get of their property and then reused, so each
        /// binding receives the same instance.
        /// </summary>
        private ICommand _cancel;

        private ICommand _back;

        private ICommand _realmSelection;

        private bool _isAuthenticationInProgress;

        private bool _shouldFocusPassword;

        /// <summary>
        /// Starts true; its private setter raises UserInfoVisibility instead of its own name.
        /// </summary>
        private bool oauthProgress = true;

        /// <summary>
        /// Set true only after a successful hydration; it decides which of ProgressVisibility and
        /// LoginWindowVisibility is visible.
        /// </summary>
        private bool currentProgress;

        private bool currentConfigDebug;

        /// <summary>
        /// Backs IsRealmDetailsVisible and both realm visibility properties; OnLogin writes the
        /// field directly and raises RealmInfoVisibility and NegateRealmInfoVisibility itself.
        /// </summary>
        private bool isRealmDetailsVisible;

        /// <summary>
        /// Guard for grid-started selections: set by the RealmGridEnabled setter, cleared on the
        /// success path of ProcessRealmSelection or after a failure at its end.
        /// </summary>
        private bool isLoadingRealmSelection;

        /// <summary>
        /// Index into UserInfo.realmSelection used by ProcessRealmSelection; it starts at 0, so the
        /// single-realm case opens the first entry.
        /// </summary>
        private int _selectedId;

        private UserInfo.RealmDetail _selectedItem;

        /// <summary>
        /// Must match a key of envDict, because ProcessEnvSelection looks the URL up by this value.
        /// </summary>
        private string _envSelectedId = "Prod";

        private bool _realmGridEnabled;

        /// <summary>
        /// Used only by GetInitialValueFromDB to read stored name/value entries.
        /// </summary>
        private INameValueService NameValueService { get; set; }

        #endregion

        #region ViewModel Lifecycle

        public LoginViewModel(IQBFactory factory, INameValueService nameValueService)
            : base(factory)
        {
            // The environment default is written to the field, not the property, so constructing
            // the view model does not rewrite the configuration file.
            _selectedId = 0;
            _envSelectedId = "Prod";
            envDict.Add("QA", "https://qa.accounts-app.example");
            envDict.Add("Prod", "https://accounts-app.example");
            envDict.Add("E2E", "https://e2e.accounts-app.example");
            // EnvKeys is a copy taken after all three entries are added; later changes to envDict
            // would not reach it.
            EnvKeys = new ObservableCollection<string>(envDict.Keys);
            _isAuthenticationInProgress = false;
            _realmGridEnabled = false;
            BackButtonEnabled = true;
            OpenCompanyButtonEnabled = false;
            RealmCollection = new ObservableCollection<UserInfo.RealmDetail>(realmList);
             // Register for the events
            MessageProvider.Register<CloseSignupWindowMessage>(SignUpWindowCloseMessageHandler);
            // Handlers are registered after the collections they use exist; from here on, every
            // SignInMessage can start a login or set an error.
            MessageProvider.Register<SignInMessage>(SignInMessageHandler);
            NameValueService = nameValueService;
        }

        #endregion

        #region IMVVMCommand

        public ICommand CancelCommand
        {
            get
            {
                if (_cancel == null)
                {
                    _cancel = new RelayCommand(i => OnCancel());
                }

                return _cancel;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (_back == null)
                {
                    _back = new RelayCommand(i => OnBackButtonClick());
                }

                return _back;
            }
        }

        public ICommand RealmSelectionCommand
        {
            get
            {
                if (_realmSelection == null)
                {
                    _realmSelection = new RelayCommand(i => OnRealmSelection());
                }

                return _realmSelection;
            }
        }

        #endregion

        #region Command Handlers

        /// <summary>
        /// Loads the realm list of the signed-in user and either opens the only realm
        /// or shows the realm selection.
        /// </summary>
        async private void OnLogin()
        {
            // OnLogin is async void, so any exception must be caught here; the outer catch turns
            // it into an error text plus a notification for the login browser.
            try
            {
                // Item1 is the HTTP response and Item2 the body that AccumulateRealmListXml parses
                // into UserInfo.realmSelection.
                Tuple<QBORestClientHttpResponseMessage, string> userInfo = await OAuthHandler.GetRealmDetailsJsonString();
                QBORestClientHttpResponseMessage httpResponse = userInfo.Item1;
                string userInfoXml = userInfo.Item2;

                // A null or failed response skips parsing but still reaches the HideLoginBrowser
                // notification below.
                if (httpResponse == null || httpResponse.IsStatusCodeSuccess == false)
                {
                    ErrorMessage = "StrErrorUnknownErrorMessage";
                    logService.Error("LoginViewModel :: GetRealmDetailsJsonString Failed.");
                }
                else
                {
                    // A parse failure is reported and not rethrown; the code goes on with whatever
                    // UserInfo.realmSelection already holds.
                    try
                    {
                        UserInfo.AccumulateRealmListXml(userInfoXml);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandlerViewModel.HandleViewModelException(ex, "LoginViewModel");
                    }

                    ShouldFocusPassword = false;
                    BackButtonEnabled = true;
                    OnPropertyChanged("BackButtonEnabled");
                    // Cleared before refilling so that a repeated SignInMessage does not add the
                    // same realms twice.
                    RealmCollection.Clear();
                    if (UserInfo.realmSelection != null)
                    {
                        foreach (UserInfo.RealmDetail each in UserInfo.realmSelection)
                        {
                            RealmCollection.Add(each);
                        }
                        // With exactly one realm, say a list of one, the realm at SelectedId 0 is
                        // opened at once; the early return also skips the HideLoginBrowser
                        // notification.
                        if (RealmCollection != null && RealmCollection.Count == 1)
                        {
                            ProcessRealmSelection();
                            return;
                        }
                        else
                        {
                            // With zero or several realms the details panel is shown, but the Open
                            // Company button and grid are enabled only when there are at least
                            // two.
                            isRealmDetailsVisible = true;
                            if (RealmCollection != null && RealmCollection.Count > 1)
                            {
                                OpenCompanyButtonEnabled = true;
                                OnPropertyChanged("OpenCompanyButtonEnabled");
                                _realmGridEnabled = true;
                                OnPropertyChanged("RealmGridEnabled");
                            }
                            OnPropertyChanged("RealmInfoVisibility");
                            OnPropertyChanged("NegateRealmInfoVisibility");
                        }
                    }
                    else
                    {
                        ErrorMessage = "StrErrorUnknownErrorMessage";
                        logService.Error("LoginViewModel :: Null realmSelection in UserInfo module.");
                    }
                }
                // Sent after a failed fetch, a null realm list or a shown grid, but not after the
                // single-realm return or an exception.
                LoginMessage hideLoginBrowserMsg = new LoginMessage(null);
                hideLoginBrowserMsg.MessageData = "HideLoginBrowser";
                MessageProvider.Notify<LoginMessage>(hideLoginBrowserMsg);
            }
            catch (Exception loginException)
            {
                // The catch both sets the local error and asks the login browser to show its own
                // error view.
                ErrorMessage = "StrErrorUnknownErrorMessage";
                LoginMessage showErrorMsg = new LoginMessage(null);
                showErrorMsg.MessageData = "ShowErrorMessageInLoginBrowser";
                MessageProvider.Notify<LoginMessage>(showErrorMsg);
                ExceptionHandlerViewModel.HandleViewModelException(loginException, "LoginViewModel");
            }
        }

        private void UpdateDatabaseLoginUserInfo()
        {
            UpdateDBMessage updateDBMsg = new UpdateDBMessage("UserName");
            MessageProvider.Notify<UpdateDBMessage>(updateDBMsg);
        }

        /// <summary>
        /// Called only on the success path of ProcessRealmSelection; stay-signed-in data is saved
        /// only when requested, while the last opened realm is always saved.
        /// </summary>
        private void UpdateDatabaseStaySignedInInfo()
        {
            // See if the user is being remembered.
            if (UserInfo.IsStaySignedInRequested)
            {
                logService.Info("LoginViewModel::OnLogin(), Stay Sign In is requested for the user.");
                // Save the stay logged in information.
                UpdateDBMessage updateDBMsg = new UpdateDBMessage("StaySignedInfo");
                MessageProvider.Notify<UpdateDBMessage>(updateDBMsg);
            }

            // Save the last opened realm ID information.
            UpdateDBMessage updateDBLastOpenedRealmMsg = new UpdateDBMessage("LastOpenedRealmID");
            MessageProvider.Notify<UpdateDBMessage>(updateDBLastOpenedRealmMsg);
        }

        /// <summary>
        /// When the sign-up window closes, the login window is shown again through a
        /// BrowserProcessMessage.
        /// </summary>
        private void SignUpWindowCloseMessageHandler(CloseSignupWindowMessage msg)
        {
            BrowserProcessMessage showLoginBrowserProcessMsg = new BrowserProcessMessage(null);
            showLoginBrowserProcessMsg.MessageName = "ShowLoginWindow";
            MessageProvider.Notify<BrowserProcessMessage>(showLoginBrowserProcessMsg);
        }

        /// <summary>
        /// The three known error keys are passed to ErrorMessage, which localizes them; any other
        /// MessageData, null included, starts OnLogin.
        /// </summary>
        private void SignInMessageHandler(SignInMessage msg)
        {
            string eventMessage = (string)msg.Message;
            String eventMsg = msg.MessageData;
            if (eventMsg == "StrErrorUnknownErrorMessage" ||
                eventMsg == "StrErrorNetworkNotConnectedMessage" ||
                eventMsg == "StrErrorServiceNotAvailable")
            {
                ErrorMessage = eventMsg;
            }
            else
            {
                OnLogin();
            }
        }

        /// <summary>
        /// Runs from RealmSelectionCommand without setting isLoadingRealmSelection, so the button
        /// reset at the end of ProcessRealmSelection does not run for it.
        /// </summary>
        private void OnRealmSelection()
        {
            ProcessRealmSelection();
        }

        /// <summary>
        /// Does nothing when UserInfo.realmSelection is null or empty; it is async void, so its own
        /// catch is the only error handling.
        /// </summary>
        async private void ProcessRealmSelection()
        {
            if (UserInfo.realmSelection != null && UserInfo.realmSelection.Count > 0)
            {
                // Reset on the success path below, and after a failure at the end.
                IsAuthenticationInProgress = true;
                try
                {
                    LoginMessage verifyExistingUrlsMsg = new LoginMessage(null);
                    MessageProvider.Notify<LoginMessage>(verifyExistingUrlsMsg);
                    // Close the window -- Login is done either from the browser that is open or 
                    // the one below with the userid and password. Load the login browser window for 
                    // hydration
                    MessageProvider.Notify<CloseLoginWindowMessage>(new CloseLoginWindowMessage());
                    var qbAuthListener = new QBAuthListener();
                    // The realm is picked by SelectedId; the tuple returns cookies, the response,
                    // a version string and any exception raised during hydration.
                    Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, System.Exception> hydrationInfo = await OAuthHandler.PerformOAuth2Hydration(UserInfo.realmSelection[SelectedId].realm, qbAuthListener);

                    CookieCollection cookieCollection = hydrationInfo.Item1;
                    QBORestClientHttpResponseMessage httpResponse = hydrationInfo.Item2;
                    string qboVersion = hydrationInfo.Item3;
                    System.Exception hydrateAsyncException = hydrationInfo.Item4;

                    // A hydration exception is reported but not rethrown; the response check below
                    // still decides success or failure.
                    if (null != hydrateAsyncException)
                    {
                        ExceptionHandlerViewModel.HandleViewModelException(hydrateAsyncException, "LoginViewModel");
                    }

                    // Check for the QBO version and set the same if required
                    if (!string.IsNullOrEmpty(qboVersion) && !UserInfo.QBOVersion.Equals(qboVersion))
                    {
                        UserInfo.QBOVersion = qboVersion;
                        // Clear the cache existing per user basis here
                        if (!QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESINCLUDINGDB))
                        {
                            logService.Error("LoginViewModel::ProcessRealmSelection(), QBO version change, Cache clear request failed");
                        }

                        UpdateDBMessage updateDBMsg;
                        updateDBMsg = new UpdateDBMessage("QBOVersion");
                        MessageProvider.Notify<UpdateDBMessage>(updateDBMsg);
                    }

                    // Read DB for any existing preferences    
                    this.GetOpenInNewWindowPreference(UserInfo.GetUserName(), "SYSREALMID", "OpenInNewWindowPreference");

                    // Success needs a non-null response with a success status; the cookies then go
                    // out in a LoginMessage for the next window.
                    if (null != httpResponse && httpResponse.IsStatusCodeSuccess == true)
                    {
                        // Update the database - persistant states
                        // Show the next window
                        UpdateDatabaseStaySignedInInfo();
                        LoginMessage msg = new LoginMessage();
                        msg.Message = cookieCollection;
                        MessageProvider.Notify<LoginMessage>(msg);
                        IsRealmDetailsVisible = false;
                        // Cleared before the end-of-method check, so the button reset there runs
                        // only after a failed grid-started selection.
                        isLoadingRealmSelection = false;
                        // The analytics segment always gets all three keys; if a lookup throws,
                        // its default of an empty version or false is sent instead.
                        Dictionary<string, object> segment = new Dictionary<string, object> { { QBDAnalyticsEvent.SEGMENT_AUTO_LOGIN_KEY, "AutoLoginNo" } };

                        string productVersion = string.Empty;

                        bool isAdministrator = false;

                        try
                        {
                            productVersion = UtilityMethods.GetProductVersion();
                        }
                        catch (Exception exc)
                        {
                            ExceptionHandlerViewModel.HandleViewModelException(exc, "LoginViewModel"); 
                        }

                        try
                        {
                            isAdministrator = UtilityMethods.IsAdministrator();
                        }
                        catch (Exception exc)
                        {
                            ExceptionHandlerViewModel.HandleViewModelException(exc, "LoginViewModel"); 
                        }

                        segment.Add(QBDAnalyticsEvent.SEGMENT_PRODUCT_VERSION_KEY, productVersion);

                        segment.Add(QBDAnalyticsEvent.SEGMENT_IS_ADMIN_USER, isAdministrator);

                        // Track Login Success
                        QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_LOGIN, QBDAnalyticsEvent.ACTION_LOGINSUCCESSFUL, segment);
                        IsAuthenticationInProgress = false;
                        // Setting this switches ProgressVisibility to Visible and
                        // LoginWindowVisibility to Collapsed.
                        CurrentProgress = true;
                    }
                    else
                    {
                        // The message text comes from the response status; the response may be
                        // null here, and an empty detail falls back to the unknown-error key.
                        SendShowMessageRequest(OAuthHandler.GetMessagedetailForResponseStatus(httpResponse));
                    }
                }
                catch (Exception ex)
                {
                    SendShowMessageRequest("StrErrorUnknownErrorMessage");
                    ExceptionHandlerViewModel.HandleViewModelException(ex, "LoginViewModel");
                    QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_LOGIN, QBDAnalyticsEvent.ACTION_APP_MAY_HAVE_CRASHED, UtilityMethods.GetAppCrashSegment(ex.Message, ex.StackTrace));
                }

                // A failed selection is no longer in progress; one started from the grid lets the
                // user go back or open a company again.
                IsAuthenticationInProgress = false;
                if (isLoadingRealmSelection)
                {
                    isLoadingRealmSelection = false;
                    BackButtonEnabled = true;
                    OpenCompanyButtonEnabled = true;
                    OnPropertyChanged("OpenCompanyButtonEnabled");
                    OnPropertyChanged("BackButtonEnabled");
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows a message on the main shell; a null or empty text is replaced by the unknown-error
        /// key so that something is always shown.
        /// </summary>
        private void SendShowMessageRequest(string messageContent)
        {
            if (string.IsNullOrEmpty(messageContent))
            {
                messageContent = "StrErrorUnknownErrorMessage";
            }

            ShowGeneralMessageOnMainShell showMessageOnMainMsg = new ShowGeneralMessageOnMainShell();
            showMessageOnMainMsg.isMsgVisible = true;
            showMessageOnMainMsg.GeneralMessage = messageContent;
            MessageProvider.Notify<ShowGeneralMessageOnMainShell>(showMessageOnMainMsg);
        }

        /// <summary>
        /// Only posts a read request; any value comes back through whoever handles
        /// GetDataDBMessage, not through this method.
        /// </summary>
        private void GetOpenInNewWindowPreference(string username, string realmId, string name)
        {
            GetDataDBMessage getOpenWindowPrefMsg = new GetDataDBMessage(username, realmId, name);
            MessageProvider.Notify<GetDataDBMessage>(getOpenWindowPrefMsg);
        }

        /// <summary>
        /// Returns an empty string when no entry exists or the read throws; the failure is logged
        /// at debug level and then reported.
        /// </summary>
        private string GetInitialValueFromDB(string username, string realmId, string name)
        {
            string value = string.Empty;

            try
            {
                Model.NameValue entity = this.NameValueService.GetValue(username, realmId, name);
                if(entity != null)
                {
                    value = entity.Value;
                }
            }
            catch (Exception exception)
            {
                this.logService.Debug("LoginViewModel::GetInitialValueFromDB(), DB Read operation failed for UserName:" + username + ", for name:" + name); ;
                ExceptionHandlerViewModel.HandleViewModelException(exception, "LoginViewModel");
            }

            return value;
        }


        private void OnCancel()
        {
            // Cancel closes the login window with the Cancel code, and Back closes the main window
            // marked as coming from realm selection.
            MessageProvider.Notify<CloseLoginWindowMessage>(new CloseLoginWindowMessage(QBDMessages.MSGS.Cancel));
        }

        /// <summary>
        /// The FromRealmSelectionScreen marker tells the receiver where the close came from.
        /// </summary>
        private void OnBackButtonClick()
        {
            CloseMainWindowMessage mainWindowClosurMsg = new CloseMainWindowMessage();
            mainWindowClosurMsg.MessageData = CloseMainWindowMessage.EventMessage.FromRealmSelectionScreen;
            MessageProvider.Notify<CloseMainWindowMessage>(mainWindowClosurMsg);
        }

        /// <summary>
        /// This method tracks back button click on realm selection screen
        /// </summary>
        private void TrackBackButtonOnRealmSelection()
        {
            Dictionary<string, object> segment = new Dictionary<string, object>();
            segment.Add(QBDAnalyticsEvent.SEGMENT_USER_ID_KEY, UserInfo.GetUserName());
            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_REALM_SELECTION_SCREEN, QBDAnalyticsEvent.ACTION_BACK_BTN_CLICK, segment);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raises a change only when the value actually changes, so repeated false writes at the
        /// end of a selection stay silent.
        /// </summary>
        public bool IsAuthenticationInProgress
        {
            get { return _isAuthenticationInProgress; }

            set
            {
                if (_isAuthenticationInProgress != value)
                {
                    _isAuthenticationInProgress = value;
                    OnPropertyChanged("IsAuthenticationInProgress");
                }
            }
        }

        /// <summary>
        /// The setter takes a resource key and the getter returns localized text, so writing the
        /// getter's value back would look that text up as a key.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }

            set
            {
                // Assigning "StrErrorUnknownErrorMessage" stores
                // Strings["StrErrorUnknownErrorMessage"], not the key itself.
                string val = LocaleResources.Strings[value];

                if (errorMessage != val)
                {
                    errorMessage = val;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public bool ShouldFocusPassword
        {
            get
            {
                return _shouldFocusPassword;
            }

            set
            {
                if (_shouldFocusPassword != value)
                {
                    _shouldFocusPassword = value;
                    OnPropertyChanged("ShouldFocusPassword");
                }
            }
        }

        /// <summary>
        /// These auto-properties raise no change of their own, so each writer calls
        /// OnPropertyChanged with the name after setting them.
        /// </summary>
        public bool BackButtonEnabled
        {
            get;
            set;
        }
    
        public bool OpenCompanyButtonEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned once in the constructor; later updates use Clear and Add, which the
        /// ObservableCollection reports to the view.
        /// </summary>
        public ObservableCollection<UserInfo.RealmDetail> RealmCollection
        {
            get;
            set;
        }

        public ObservableCollection<string> EnvKeys
        {
            get;
            set;
        }

        /// <summary>
        /// Raises the two derived visibility names instead of its own, because the views bind to
        /// those.
        /// </summary>
        public bool CurrentProgress
        {
            get
            {
                return currentProgress;
            }

            private set
            {
                if (currentProgress != value)
                {
                    currentProgress = value;
                    OnPropertyChanged("ProgressVisibility");
                    OnPropertyChanged("LoginWindowVisibility");
                }
            }
        }

        public bool OauthProgress
        {
            get
            {
                return oauthProgress;
            }

            private set
            {
                if (oauthProgress != value)
                {
                    oauthProgress = value;
                    OnPropertyChanged("UserInfoVisibility");
                }
            }
        }

        public bool IsRealmDetailsVisible
        {
            get { return isRealmDetailsVisible; }
            set
            {
                if (value != isRealmDetailsVisible)
                {
                    isRealmDetailsVisible = value;
                    OnPropertyChanged("IsRealmDetailsVisible");
                }
            }
        }

        /// <summary>
        /// Must stay within the range of UserInfo.realmSelection, because ProcessRealmSelection
        /// indexes that list with it.
        /// </summary>
        public int SelectedId
        {
            get { return _selectedId; }
            set
            {
                if (value != _selectedId)
                {
                    _selectedId = value;
                    OnPropertyChanged("SelectedId");
                }
            }
        }

        /// <summary>
        /// Raises a change on every set, even for the same item; the selection itself reads
        /// SelectedId, not this item.
        /// </summary>
        public UserInfo.RealmDetail SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Each real change rewrites and saves the exe configuration through ProcessEnvSelection,
        /// so only keys of envDict may be set.
        /// </summary>
        public string EnvSelectedId
        {
            get { return _envSelectedId; }
            set
            {
                if (value != _envSelectedId)
                {
                    _envSelectedId = value;
                    OnPropertyChanged("EnvSelectedId");
                    this.ProcessEnvSelection();
                }
            }
        }

        /// <summary>
        /// Gets or sets the RealmGridEnabled.
        /// Setting it to false while no realm selection is loading starts the realm selection.
        /// </summary>        
        public bool RealmGridEnabled
        {
            get { return _realmGridEnabled; }
            set
            {
                _realmGridEnabled = true;

                // A false from the view starts the realm selection only once at a time;
                // isLoadingRealmSelection is cleared when the selection succeeds or fails.
                if (value == false && this.isLoadingRealmSelection == false)
                {
                    isLoadingRealmSelection = true;
                    // The buttons stay disabled while the selection runs; ProcessRealmSelection
                    // re-enables them after a failure.
                    BackButtonEnabled = false;
                    OpenCompanyButtonEnabled = false;
                    OnPropertyChanged("OpenCompanyButtonEnabled");
                    OnPropertyChanged("BackButtonEnabled");
                    ProcessRealmSelection();
                }
                
                OnPropertyChanged("RealmGridEnabled");
            }
        }

        /// <summary>
        /// Visible only when currentConfigDebug is true; otherwise Collapsed.
        /// </summary>
        public Visibility DebugMenu
        {
            get
            {
                if (!currentConfigDebug)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        #endregion

        #region Property Handlers

        private void ProcessEnvSelection()
        {
             // _envSelectedId must be a key of envDict, or the lookup throws; EnvKeys is filled
             // from the same keys so that the view offers only valid choices. The app settings are
             // read-only at run time, so they are saved to the exe's configuration and reloaded.
             Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
             // Each entry is removed before it is added so that Add stores the single new value
             // instead of joining it to the old one.
             config.AppSettings.Settings.Remove("QboBaseUrl");
             config.AppSettings.Settings.Add("QboBaseUrl", envDict[_envSelectedId]);
             config.AppSettings.Settings.Remove("QboEnvironment");
             // Choosing "QA", for example, stores QboEnvironment as QA and QboBaseUrl as the URL
             // mapped to QA.
             config.AppSettings.Settings.Add("QboEnvironment", _envSelectedId);
             // Modified mode writes only the changed settings back to the file.
             config.Save(ConfigurationSaveMode.Modified);
             // Refreshing makes the next ConfigurationManager.AppSettings read return the new
             // values instead of cached ones.
             ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// ProgressVisibility and LoginWindowVisibility are opposites, both derived from
        /// CurrentProgress and notified by its setter.
        /// </summary>
        public Visibility ProgressVisibility
        {
            get
            {
                if (!this.CurrentProgress)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility LoginWindowVisibility
        {
            get
            {
                if (this.CurrentProgress)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// RealmInfoVisibility and NegateRealmInfoVisibility are opposites over
        /// isRealmDetailsVisible, so the realm panel and the other view never show together.
        /// </summary>
        public Visibility RealmInfoVisibility
        {
            get
            {
                if (!isRealmDetailsVisible)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility NegateRealmInfoVisibility
        {
            get
            {
                if (!isRealmDetailsVisible)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        #endregion
    }
}
