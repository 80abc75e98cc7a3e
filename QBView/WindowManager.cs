/*
 * Runs the desktop client's window layer as one object that creates and tracks the login window,
 * the main shell, visible child browser windows, preloaded hidden advance windows and several
 * dialogs, and answers the messages registered with the message provider in Initialize. Many
 * handlers hop onto a WPF dispatcher before touching a window and hand browser work to the
 * QBCefLaunch instance given to the constructor. Login either shows the sign-in page or, for a
 * stay-signed-in user, runs OAuth2 hydration and then attaches menu, toolbar and CEF browser to
 * the shell. Closing the shell or switching company first closes every tracked child window and
 * waits on a pool thread until the tracked list is empty. Writes of settings, login data and
 * favorites go through cold tasks that run one at a time in queue order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.BizLogic.Security;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Features.QBCommands;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.QBView.QBBrowser;
using Intuit.FenriVex.QBOWinClient.QBView.View;
using Intuit.FenriVex.QBOWinClient.Services.Companies;
using Intuit.FenriVex.QBOWinClient.Services.Favorites;
using Intuit.FenriVex.QBOWinClient.Services.KeyValue;
using Intuit.FenriVex.QBOWinClient.ViewModel;
using Intuit.Spc.Authorization;
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBView
{
    /// <summary>
    /// WindowManager class to manage the windows and also the models
    /// </summary>
    public sealed class WindowManager
    {
        /// <summary>
        /// Gets defines the excluded pages such as Customers for which advance window need not be used
        /// </summary>
        private static List<string> ExcludePageList = new List<string>();
        #region constant variables

        /// <summary>
        /// Marks the page preloaded in hidden advance windows: CreateHiddenWindow title-cases it
        /// for the window title ("customers" becomes "Customers"), and HandleNewWindowRequest
        /// treats any requested URL containing it as already loaded.
        /// </summary>
        private const string advPageName = "customers";

        /// <summary>
        /// Names of toolbar view-model methods looked up by reflection with a (string, string)
        /// signature; ShowSaveAsPopupMessageHandler passes SAVEAS and SaveFavoritesCommandHandler
        /// passes SAVEFAVORITES to ProcessWindowTitleForFavorites.
        /// </summary>
        private const string SAVEAS = "SaveAs";
        private const string SAVEFAVORITES = "SaveFavorites";

        #endregion

        #region Private Variables
        /// <summary>
        /// URL every hidden advance window loads; CreateHiddenWindow builds it once from the base
        /// URI without cluster info and reuses it while it stays non-empty, so a later base URI
        /// change does not alter it.
        /// </summary>
        private string theUrl = string.Empty;
        /// <summary>
        /// Both counts are overwritten from app settings in InitializeAdvanceWindows; the starting
        /// count is how many hidden windows are built at once, and the minimum is the queue size
        /// below which CreateIncrementalHiddenWindow builds one more.
        /// </summary>
        private short startingAdvanceWindowsCount = 1;
        private short minimumAdvanceWindowsCount = 1;
        /// <summary>
        /// Hidden child windows whose browser finished loading, in load order;
        /// HandleNewWindowRequest takes from the front, and DidAllChildWindowClose empties it once
        /// every child window is gone.
        /// </summary>
        private Queue<IWindow> advanceWindowQueue;
        /// <summary>
        /// Local cache of name-value rows, filled by ReadInitialData and extended by
        /// UpdateNameValuePair, searched by GetNameValueObjectFromLocalCache so updates and deletes
        /// can skip a database lookup.
        /// </summary>
        private List<NameValue> nameValueObjectsList = new List<NameValue>();
        /// <summary>
        /// Companies last read or written for the stay-signed-in user; DeleteCompanyInfo deletes
        /// these rows and queries the database only when this list is empty.
        /// </summary>
        private List<Company> companyObjectsList = new List<Company>();
        /// <summary>
        /// _parent is the main shell, created once by ShowShell; many handlers cast it to
        /// MainWindow and reach its DataContext, so they expect it to be set and to be a MainWindow
        /// when they run.
        /// </summary>
        private IWindow _parent;
        private IWindow _loginWindow;
        private IWindow _aboutDialog;
        private IWindow _productInfo;
        /// <summary>
        /// Number of queued plus running database tasks, raised in AddToQueue and lowered in
        /// OnTaskCompletion; WaitTillTasksCompletion spins until it reads zero.
        /// </summary>
        private static volatile int updateTaskCount = 0;
        /// <summary>
        /// Set when the page-ready browser message starts the rehydration browser, so later
        /// page-ready messages do not start another; DisposeRehydrationWindow clears it. It also
        /// decides whether a switch_company browser message first waits on CanSwitchCompany.
        /// </summary>
        private static bool isRehydrationWindowOpen = false;
        private QBCefLaunch _cefLaunch;
        /// <summary>
        /// Last LoginMessage received; AttachCefBrowser reads its Message as the CookieCollection
        /// for the shell browser, so it has to be set before LaunchCefBrowserWorkflow runs.
        /// </summary>
        private LoginMessage _msg;       
        /// <summary>
        /// Every child window the manager opened, visible ones from ShowWindow and hidden advance
        /// windows from CreateHiddenWindow; OnChildWindowClosed removes entries, and the
        /// shell-close and company-switch waits poll until it is empty.
        /// </summary>
        private ObservableCollection<IWindow> _windows = new ObservableCollection<IWindow>();
        private WebViewWindow _webViewWindow;
        /// <summary>
        /// Hidden, minimized window that hosts the hydration browser; created on demand by
        /// LaunchRehydrationBrowser and closed by DisposeRehydrationWindow.
        /// </summary>
        private IRehydrationWindow rehydrationWindow;
        private Menu mainMenu;
        /// <summary>
        /// FIFO of cold database tasks; the task at the head is the one running, and it stays
        /// queued until OnTaskCompletion removes it and starts the next. The queue is also the lock
        /// object guarding itself and updateTaskCount.
        /// </summary>
        public Queue<Task> taskQueue = new Queue<Task>();
        private ILogService logService = new FileLogService(typeof(WindowManager));
        /// <summary>
        /// Task of the pool-thread wait started by OnMainShellClosing; its status decides whether a
        /// repeated close request starts a new wait or returns.
        /// </summary>
        private Task childWindowTask;
        /// <summary>
        /// switchCompanyTask and cancelTaskToken belong to CanSwitchCompany: the task is the
        /// current pool-thread wait and the token lets ResetCloseMainWindowFlagsHandler stop it. A
        /// null token after the wait means it was cancelled.
        /// </summary>
        private Task switchCompanyTask;
        private CancellationTokenSource cancelTaskToken;
        /// <summary>
        /// Menu names disabled and hidden by the last UpdateMenuStatusBasedOnCompanyOrUserType
        /// pass; the next pass re-enables and re-shows these before applying the new configuration.
        /// </summary>
        private List<string> disableMenuList = new List<string>();
        private List<string> hideMenuList = new List<string>();
        /// <summary>
        /// OAuth2 client built anew by CreateClientOAuth2 each time the login page is shown with a
        /// network; LaunchQBLoginPage does nothing and GetSignInUriOAuth2 returns null while it is
        /// null.
        /// </summary>
        private AuthorizationClient mAuthorizationClient;
        /// <summary>
        /// Static, so it survives a new shell: MainWindowLoadedHandler attaches menu and toolbar
        /// only while it is false, and sign-out resets it so the next shell gets them again.
        /// ShowWindowHandler also sends pages to separate windows while it is false.
        /// </summary>
        private static bool _mainWindowLoaded = false;
        //Is this the first hydration or next hydraiton for company switch
        public static bool isHydrationON = false;

        //This flag is set to true when cef browser is launched after login, this flag is used on singleinstance activation scenario.
        public static bool isMainShellWithBrowserLaunched = false;

        /// <summary>
        /// User key for the machine-wide name-value rows; the constructor replaces this default
        /// with the network user name when that is non-empty, so each system user keeps separate
        /// stored login data.
        /// </summary>
        private string SysUserName = "SYSUSERNAME";

        /// <summary>
        /// Redirect URI passed with the web sign-in URI to CreateWebSignInRequest in
        /// GetSignInUriOAuth2.
        /// </summary>
        private static string sOAuth2RedirectUriText = "https://oauth.example/nativeredirect/v1";

        /// <summary>
        /// Update-installed dialog while open; null means no dialog, and the Closed handler and
        /// CloseUpdatesDialogHandler both test it to tell which side closed the dialog.
        /// </summary>
        private IWindow _newUpdateInstalled;       
        #endregion

        #region DLL Imports
        [DllImport("user32.dll")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

        #endregion

        #region Properties
        /// <summary>
        /// Given by the constructor and used unconditionally from then on: Initialize registers
        /// every handler with it, and handlers send their follow-up messages through Notify.
        /// </summary>
        private IMessageProvider _messageProvider { get; set; }

        private IQBFactory _uiFactory { get; set; }

        /// <summary>
        /// Public and settable; the constructor reads the main menu from it, and the shortcut and
        /// menu-state code asks it to run commands and change item states.
        /// </summary>
        public MenuManager _menuManager { get; set; }

        /// <summary>
        /// The three data services come from the factory; with a null factory they stay null,
        /// ReadInitialData reads nothing and the favorites writers skip their work.
        /// </summary>
        private INameValueService NameValueService { get; set; }

        private ICompanyService CompanyService { get; set; }

        private IFavoritesService FavoritesService { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Only builds the advance queue and reads the exclude list; the full constructor runs this
        /// first through this().
        /// </summary>
        public WindowManager()
        {
            advanceWindowQueue = new Queue<IWindow>();
            InitializeExcludePages();
        }

        /// <summary>
        /// Wiring order matters: services are created before ReadInitialData loads stored login
        /// data into UserInfo, the encryption key is queued for storage next, and only then are the
        /// message handlers registered and the main menu read.
        /// </summary>
        public WindowManager(IMessageProvider messageProvider, IQBFactory uiFactory, QBCefLaunch browser, MenuManager menuManager)
            : this()
        {
            _messageProvider = messageProvider;
            _menuManager = menuManager;
            _uiFactory = uiFactory;
            _cefLaunch = browser;
            // The CEF launcher is given the same message provider the manager registers its
            // handlers with.
            _cefLaunch._messageProvider = _messageProvider;
            // GetSysUserNameNetwork is called once to test and once to assign; a null or empty
            // result keeps the SYSUSERNAME default.
            if (!string.IsNullOrEmpty(UtilityMethods.GetSysUserNameNetwork()))
            {
                SysUserName = UtilityMethods.GetSysUserNameNetwork();
            }

            // Creating Name Value object to save/retrieve from db
            if (uiFactory != null)
            {
                NameValueService = uiFactory.Create<INameValueService>();
                CompanyService = uiFactory.Create<ICompanyService>();
                FavoritesService = uiFactory.Create<IFavoritesService>();
            }

           
            // Runs synchronously on the constructing thread, so stored user, version, realm and
            // stay-signed-in flag are in UserInfo before any message handler is registered.
            ReadInitialData();
            // GetEncryptedKey is called before UpdateEncKey queues the write of UserInfo.EncKey
            // under the system user key.
            EncryptionHelpers.GetEncryptedKey();          
            UpdateEncKey();

            Initialize();
            this.InitMainMenu(menuManager);
        }
        /// <summary>
        /// MenuInit:  
        /// the project has a class for menu the QBMenu.cs 
        /// which abstract the menu item ViewModel.
        /// </summary>
        /// <param name="mgr"></param>
        private void InitMainMenu(MenuManager mgr)
        {
            // mainMenu only keeps the menu returned here; AttachMainMenu builds the shell's items
            // separately from _menuManager.GetMenuItems.
            mainMenu = mgr.GetMainMenu();
        }
        #endregion

        /// <summary>
        /// Initialize:
        ///  Register the message read by window manager module
        ///  as observer to observe the behaviour of the
        /// </summary>
        private void Initialize()
        {
            // Localization starts from the company locale known at construction;
            // UpdateUIOnLocaleHandler initializes it again when the locale changes.
            LocalizationManager.Initialize(UserInfo.GetCurrentCompanyLocale());

            // Handlers are reached through the provider; a few are also called directly by other
            // handlers, such as UpdateDBMessageHandler, ShowGeneralMessageOnMainShellHandler,
            // MainWindowLoadedHandler and CloseMainWindowHandler.
            _messageProvider.Register<ShowWebAnalyticsMessage>(ShowAnalyticsHandler);

            // Register the message read by window manager module
            _messageProvider.Register<ShowChildWindowMessage>(ShowWindowHandler);

            // Handle close main window event
            _messageProvider.Register<CloseMainWindowMessage>(CloseMainWindowHandler);

            // Register the message to show the login window
            _messageProvider.Register<ShowLoginWindowMessage>(ShowLoginWindowHandler);

            // Register the message read by login window
            _messageProvider.Register<LoginMessage>(LoginHandler);

            // Register the message read by login window
            _messageProvider.Register<CloseLoginWindowMessage>(CloseLoginWindowHandler);

            // Register to open about dialog box.
            _messageProvider.Register<AboutQBDialogWindowMessage>(AboutQBDialogWindowHandler);

            // Handle close webview window event

            _messageProvider.Register<CloseWebViewMessage>(CloseWebViewHandler);
            // Handle main window loaded
            _messageProvider.Register<MainWindowLoaded>(MainWindowLoadedHandler);

            //CEF Launch - Toolbar and MainMenu Option Handlers
            _messageProvider.Register<ToolbarBackButtonClickedMessage>(ToolbarBackButtonClickedHandler);
            _messageProvider.Register<ToolbarForwardButtonClickedMessage>(ToolbarForwardButtonClickedHandler);
            _messageProvider.Register<RefreshButtonClickedMessage>(ToolbarRefreshButtonClickedHandler);
            _messageProvider.Register<GlobalActionMessage>(GlobalActionHandler);

            //Register to inform to call csharp on browserProcess handler
            _messageProvider.Register<BrowserProcessMessage>(BrowserProcessMessageHandler);
            // SwitchCompanyHandler closes child windows and waits before asking the CEF launcher
            // to switch realm; the CanSwitchCompany and CanSwitchCompanyFromMenu messages run the
            // same wait but only announce that the switch may proceed.
            _messageProvider.Register<SwitchCompanyMessage>(SwitchCompanyHandler);
            // Handle Save As popup visibility
            _messageProvider.Register<ShowSaveAsPopupMessage>(ShowSaveAsPopupMessageHandler);

            // Register the message to navigate to url
            _messageProvider.Register<NavigateUrlMessage>(NavigateUrlCommandHandler);
            //Register the message to handle the Save As button click from the Page
            _messageProvider.Register<SaveFavoritesMessage>(SaveFavoritesCommandHandler);
            //Register the message to handle Cancel click from Save as popup
            _messageProvider.Register<CancelFavoritesMessage>(CancelFavoritesCommandHandler);
            //Register the message to handle the manage favorite popup opening for Save as workflow
            _messageProvider.Register<ShowToolTipFavoriteMessage>(ManagerFavoriteMessageHandler);
            //Register the message to handle the Save As button click - On Toolbar
            _messageProvider.Register<SaveAsFavoriteMessage>(SaveAsFavoriteMessageHandler);

            //Register the message to handle the lightbox display message from pages
            _messageProvider.Register<ShowLightBoxMessage>(ShowLightBoxMessageHandler);

            // Register the message to handle QBOTrowserMessage
            _messageProvider.Register<QBOTrowserActionMessage>(QBOTrowserActionMessageHandler);

            //Register the message to handle disabling / enabling main menu items depending on user role
            _messageProvider.Register<DynamicMenuMessage>(DynamicMenuMessageHandler);

            // Register the message to display general messages on main shell window
            _messageProvider.Register<ShowGeneralMessageOnMainShell>(ShowGeneralMessageOnMainShellHandler);

            // Register the message to display Advanced Window Management
            _messageProvider.Register<AdvanceWindowMessage>(AdvanceWindowMessageHandler);

            //Register to handle update message
            _messageProvider.Register<UpdateDBMessage>(UpdateDBMessageHandler);

            //Register to handle the getdata message
            _messageProvider.Register<GetDataDBMessage>(GetDataDBMessageHandler);

            // Database requests: update and favorites messages queue writes on the serial task
            // queue, while the get-data message reads synchronously.
            _messageProvider.Register<FavoritesDBMessage>(FavoritesDBMessageHandler);

            // This pair finishes or abandons a close or company switch that was held back by a
            // dirty page.
            _messageProvider.Register<CloseMainWindowIfRequiredMessage>(CloseMainWindowIfRequiredHandler);

            _messageProvider.Register<ResetCloseMainWindowFlagsMessage>(ResetCloseMainWindowFlagsHandler);

            // Register to open about dialog box.
            _messageProvider.Register<ShowAboutDialogMessage>(ShowAboutDialogHandler);

            _messageProvider.Register<CanSwitchCompanyMessage>(CanSwitchCompanyHandler);

            _messageProvider.Register<CanSwitchCompanyFromMenuMessage>(CanSwitchCompanyFromMenuHandler);

            _messageProvider.Register<ActivateSingleInstanceAppMessage>(ActivateSingleInstanceAppHandler);

            _messageProvider.Register<HydrationOngoingMessage>(HydrationOngoingMessageHandler);

            _messageProvider.Register<CloseWindowMessage>(CloseWindowHandler);

            // The last three registrations cover disposing the hydration window and opening and
            // closing the update-installed dialog.
            _messageProvider.Register<DisposeHydrationWindowMessage>(DisposeHydrationWindowMessageHandler);
            _messageProvider.Register<NewUpdateInstalledMessage>(NewUpdateInstalledHandler);
            _messageProvider.Register<CloseUpdatesDialogMessage>(CloseUpdatesDialogHandler);
        }

        /// <summary>
        /// Closes the update dialog on its own dispatcher, then turns the answer into a restart
        /// message; a Message other than restartnow or restartlater only closes the dialog.
        /// </summary>
        private void CloseUpdatesDialogHandler(CloseUpdatesDialogMessage msg)
        {
            if (_newUpdateInstalled != null)
            {
                (_newUpdateInstalled as NewUpdateInstalledWindow).Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    // Rechecked on the dispatcher, since the field may have been cleared between
                    // the outer test and this call.
                    if (_newUpdateInstalled != null)
                    {
                        // Shortcuts were blocked while an installed update was shown; they are
                        // released before the dialog goes away.
                        MenuManager.IgnoreShortcutRequests = false;
                        // Cleared before the close, so the dialog's Closed handler sees it answered.
                        IWindow updatesDialog = _newUpdateInstalled;
                        _newUpdateInstalled = null;
                        updatesDialog.Close();
                    }
                }));
            }

            // Matches exact lowercase strings after ToString: restartnow sends RestartNowMessage
            // and restartlater sends RestartLaterMessage.
            if (msg.Message.ToString().Equals("restartnow"))
            {
                if (_messageProvider != null)
                {
                    _messageProvider.Notify(new RestartNowMessage());
                    
                }
            }
            else if (msg.Message.ToString().Equals("restartlater"))
            {
                if (_messageProvider != null)
                {
                    _messageProvider.Notify(new RestartLaterMessage());
                }
            }          
        }

        /// <summary>
        /// Shows the update-installed dialog modally on the UI thread, once; a message that arrives
        /// while it is open only activates the existing dialog.
        /// </summary>
        private void NewUpdateInstalledHandler(NewUpdateInstalledMessage obj)
        {
            Application.Current.Dispatcher.Invoke(
                  new System.Action(() =>
                  {
                      // A dialog is created only when none is open; ShowDialog below blocks this
                      // dispatcher call until the dialog closes.
                      if (_newUpdateInstalled == null)
                      {
                          _newUpdateInstalled = _uiFactory.Create<INewUpdateInstalled>();
                          if (_newUpdateInstalled != null)
                          {
                              NewUpdateInstalledWindow updatesDialogForInstallation = _newUpdateInstalled as NewUpdateInstalledWindow;
                              NewUpdateInstalledViewModel updatesDialogForInstallationViewModel = updatesDialogForInstallation.DataContext as NewUpdateInstalledViewModel;
                              // Closed with the title-bar X, the dialog answers as its Cancel button does.
                              _newUpdateInstalled.Closed += (sender, e) =>
                              {
                                  // Shortcuts are released on every close path, including a close
                                  // by CloseUpdatesDialogHandler.
                                  MenuManager.IgnoreShortcutRequests = false;
                                  if (_newUpdateInstalled != null)
                                  {
                                      _newUpdateInstalled = null;
                                      updatesDialogForInstallationViewModel.CancelCommand.Execute(null);
                                  }
                              };
                              // obj.Message is unboxed as a bool: true sets the view model's Show
                              // to false and blocks menu shortcuts, false sets Show to true; with
                              // no view model neither change happens.
                              bool InstallationStatus = (bool)(obj.Message);
                              if (InstallationStatus && updatesDialogForInstallationViewModel != null)
                              {
                                  updatesDialogForInstallationViewModel.Show = false;
                                  MenuManager.IgnoreShortcutRequests = true;
                              }
                              else if (updatesDialogForInstallationViewModel != null)
                              {
                                  updatesDialogForInstallationViewModel.Show = true;
                              }
                              // ShowDialog blocks until the dialog closes; Closed clears the field,
                              // so the Activate below is then skipped.
                              _newUpdateInstalled.ShowDialog();
                          }
                      }

                      if (_newUpdateInstalled != null)
                      {
                          _newUpdateInstalled.Activate();                          
                      }
                  }));
        }

        /// <summary>
        /// Brings the app forward when another instance is launched: the main shell wins over the
        /// login window, a minimized one is restored first so Activate shows it, and with neither
        /// open nothing happens.
        /// </summary>
        private void ActivateSingleInstanceAppHandler(ActivateSingleInstanceAppMessage msg)
        {
            if (_parent != null)
            {
                if (_parent.WindowState == WindowState.Minimized)
                {
                    _parent.WindowState = WindowState.Normal;
                }

                _parent.Activate();
                _parent.Focus();
            }
            else if (_loginWindow != null)
            {
                if (_loginWindow.WindowState == WindowState.Minimized)
                {
                    _loginWindow.WindowState = WindowState.Normal;
                }

                _loginWindow.Activate();
                _loginWindow.Focus();
            }
        }

        /// <summary>
        /// Handles advance window messages
        /// </summary>
        /// <param name="msg"></param>

        private void AdvanceWindowMessageHandler(AdvanceWindowMessage msg)
        {
            //inform when switch company completes
            if (msg.Message.Equals("switch_company_complete"))
            {
                // When a company switch completes, stay-signed-in realm data is rewritten unless
                // the message asks not to, the last opened realm is stored through the same queue
                // as other writes, and advance windows are rebuilt because the switch wait cleared
                // their queue.
                if (UserInfo.IsStaySignedInRequested && !msg.DontUpdateRealmInfoSelectionInDB)
                {
                    UpdateStaySignedInInfoDuringSwitchCompany();
                }
                UpdateDBMessage updateDBmsg = new UpdateDBMessage("LastOpenedRealmID");
                this.UpdateDBMessageHandler(updateDBmsg);

                // InitializeAdvanceWindows returns false without building anything if windows are
                // still queued.
                this.InitializeAdvanceWindows();
            }
            // track whenever up is created with browser
            if (msg.isLoadBrowserComplete)
            {
                // A browser finished loading in a hidden window: msg.Message carries the window
                // handle, and the ChildWindow in _windows with the same HWND is enqueued as ready
                // for reuse.
                IntPtr windowHandle = System.IntPtr.Zero;
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    foreach (ChildWindow window in this._windows)
                    {
                        windowHandle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                        // validate window thread id with event thread id
                        if (windowHandle == (IntPtr)msg.Message)
                        {
                            // Add the advanced window to window queue
                            this.AddAdvanceWindowToQueue(window);
                            // The flag on the message is cleared once a window matches; with no
                            // match nothing is queued and the flag stays set.
                            msg.isLoadBrowserComplete = false;
                            break;
                        }
                    }
                }));
            }
        }

        private void HydrationOngoingMessageHandler(HydrationOngoingMessage msg)
        {
            // msg.Message must be a boxed bool; the static flag is also read by
            // ShowGeneralMessageOnMainShellHandler to decide whether to restart hydration.
            isHydrationON = (bool)(msg.Message);
        }

        private void DisposeHydrationWindowMessageHandler(DisposeHydrationWindowMessage msg)
        {
            // Closes the hydration window and clears isRehydrationWindowOpen, so the next
            // page-ready message can open a new one.
            DisposeRehydrationWindow();
        }

        /// <summary>
        /// Switch company
        /// </summary>
        /// <param name="msg"></param>
        private async void SwitchCompanyHandler(SwitchCompanyMessage msg)
        {
            // The switch proceeds only when CanSwitchCompany returns true; it returns false when
            // another switch wait is running or the wait was cancelled, and the message is then
            // dropped.
            bool isAllWindowsClose = await CanSwitchCompany();
            if (isAllWindowsClose)
            {
                DisposeRehydrationWindow();
                this._windows.Clear();
               
                string realmId = msg.RealmId;
                // The CEF launcher gets the base URL stored for this realm; msg.SwitchURL is
                // passed along unchanged.
                this._cefLaunch.SwitchCompany(UserInfo.GetRealmBaseUrl(realmId), realmId, msg.SwitchURL);
                _messageProvider.Notify(new ToolbarMessage("refresh_toolbar"));
                var companySelectedMsg = new MenuUpdateMessage("CompanySelectionChange", realmId);
                _messageProvider.Notify(companySelectedMsg);                
            }
        }


        /// <summary>
        /// Show the LightBox message according to health status
        /// </summary>
        /// <param name="msg"></param>
        private void ShowLightBoxMessageHandler(ShowLightBoxMessage msg)
        {
            _cefLaunch.HandleLightBoxMessage(msg);
        }

        /// <summary>
        /// This is to modify the role based availability handling to the dynamic in future.
        /// </summary>
        ///
        private void DynamicMenuMessageHandler(DynamicMenuMessage msg)
        {
            // Menu changes go through the shell's view model on the UI thread; with no shell yet
            // the message is ignored.
            if (_parent != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MainWindowViewModel mainWindowViewModel =
                        ((MainWindow)_parent).DataContext as MainWindowViewModel;
                    mainWindowViewModel.HandleDynamicMenuRequest(msg);
                });
            }
        }

        private void QBOTrowserActionMessageHandler(QBOTrowserActionMessage msg)
        {
            // Messages with a menu action change menu item states; only MenuAction.NONE is
            // forwarded to the CEF launcher.
            if (QBOTrowserActionMessage.MenuAction.NONE != msg.menuAction)
            {
                PerformMenuChangesOnTrowserAction(msg);
            }
            else
            {
                _cefLaunch.HandleQBOTrowseActionMessages(msg);
            }
        }

        private void PerformMenuChangesOnTrowserAction(QBOTrowserActionMessage msg)
        {
            // The four form menu items toggled together by ENABLE and DISABLE; UPDATE changes each
            // one separately.
            List<string> menuItemsToHandle = new List<string>() { "mnuSaveAndNew", "mnuSaveAndClose", "mnuSaveAndSend", "mnuPrint" };

            if (msg.menuAction.Equals(QBOTrowserActionMessage.MenuAction.ENABLE))
            {
                ChangeMenuItemsState(menuItemsToHandle, true);
            }
            else if (QBOTrowserActionMessage.MenuAction.DISABLE.Equals(msg.menuAction))
            {
                ChangeMenuItemsState(menuItemsToHandle, false);               
            }
            else if (QBOTrowserActionMessage.MenuAction.UPDATE.Equals(msg.menuAction))
            {
                // For UPDATE, msg.Message is a Dictionary<string, bool> from access key to
                // allowed, and the dictionary created here is replaced by that cast. Example:
                // {"trowserPrint:": true, "trowserSaveSend:": false} enables mnuPrint and disables
                // mnuSaveAndSend.
                Dictionary<string, bool> trowseAccessDict = new Dictionary<string, bool>();
                trowseAccessDict = (Dictionary<string, bool>)msg.Message;
                List<string> menuItemEnable = new List<string>();
                List<string> menuItemDisable = new List<string>();

                foreach (string key in trowseAccessDict.Keys)
                {
                    if (trowseAccessDict[key])
                    {
                        menuItemEnable.Add(GetMenuItemFromTrowserAccess(key));
                    }
                    else
                    {
                        menuItemDisable.Add(GetMenuItemFromTrowserAccess(key));
                    }
                }

                // Each list is applied only when non-empty, so an UPDATE with every flag true
                // makes a single enable pass.
                if(menuItemEnable.Count > 0)
                {
                    ChangeMenuItemsState(menuItemEnable, true);
                }

                if (menuItemDisable.Count > 0)
                {
                    ChangeMenuItemsState(menuItemDisable, false);
                }
            }
        }

        /// <summary>
        /// Maps an access key, trailing colon included, to its menu item name; an unknown key
        /// yields an empty string, which is still added to the list passed on.
        /// </summary>
        private string GetMenuItemFromTrowserAccess(string item)
        {
            switch(item)
            {
                case "trowserPrint:":
                    return "mnuPrint";
                case "trowserSaveNew:":
                    return "mnuSaveAndNew";
                case "trowserSaveClose:":
                    return "mnuSaveAndClose";
                case "trowserSaveSend:":
                    return "mnuSaveAndSend";               
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// About dialog box launch handler
        /// </summary>
        /// <param name="msg"></param>
        private void AboutQBDialogWindowHandler(AboutQBDialogWindowMessage msg)
        {
            // Only the close request is acted on; other values of the message do nothing.
            if (QBDMessages.MSGS.CloseAboutQBDialogBox.Equals(msg.Message))
            {                
                DisposeAboutDialogWindow();
            }
        }

        /// <summary>
        /// Closes the dialog named by msg.Message; only ProductInformation is known, and other
        /// names or a null message are ignored.
        /// </summary>
        private void CloseWindowHandler(CloseWindowMessage msg)
        {
            if (msg != null && msg.Message != null)
            {
                switch ((string)msg.Message)
                {
                    case "ProductInformation":
                        DisposeProductInfoWindow();
                        break;
                }
            }
        }

        /// <summary>
        /// A Cancel also closes the analytics web view; in every case the login window is then
        /// disposed, which hides it when a shell exists and closes it otherwise.
        /// </summary>
        private void CloseLoginWindowHandler(CloseLoginWindowMessage msg)
        {
            if (msg != null && QBDMessages.MSGS.Cancel.Equals(msg.Message))
            {
                DisposeWebView();
            }

            DisposeLoginWindow();
        }

        /// <summary>
        /// Close app modal web view
        /// </summary>
        /// <param name="msg"></param>
        private void CloseWebViewHandler(CloseWebViewMessage msg)
        {
            DisposeWebView();
            DisposeLoginWindow();
        }

        /// <summary>
        /// With a shell the login window is only hidden and kept in _loginWindow for reuse; without
        /// one it is closed, and a closed login window with no shell shuts the app down through
        /// OnLoginWindowClosed.
        /// </summary>
        private void DisposeLoginWindow()
        {
            if (_loginWindow != null)
            {
                if (_parent != null)
                {
                    ((LoginScreen)_loginWindow).Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                     () =>
                     {
                         if (_loginWindow != null)
                         {
                             _loginWindow.Hide();
                         }
                     }));
                }
                else
                {
                    this.ForceCloseLoginWindow();
                }
            }
        }

        /// <summary>
        /// Closes the login window for good on its own dispatcher, unsubscribes the mouse handler
        /// and forgets it; any exception is swallowed.
        /// </summary>
        private void ForceCloseLoginWindow()
        {
            try
            {
                if (_loginWindow != null)
                {
                    ((LoginScreen)_loginWindow).Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                     () =>
                     {
                         if (_loginWindow != null)
                         {
                             _loginWindow.Close();
                             _loginWindow.MouseDown -= this.OnLoginWindowMouseDown;
                             _loginWindow = null;
                         }
                     }));
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Close App Formal window
        /// </summary>
        /// 
        private void DisposeAboutDialogWindow()
        {
            // Close and null happen together on the dialog's dispatcher; the Closed handler set in
            // ShowAboutDialogHandler also nulls the field, so either path leaves it null.
            if (_aboutDialog != null)
            {
                ((AboutFenriVex)_aboutDialog).Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                    () =>
                    {
                        //Close Dialog
                        if (_aboutDialog != null)
                        {
                            _aboutDialog.Close();
                            _aboutDialog = null;
                        }
                    }));
            }
        }

        private void DisposeProductInfoWindow()
        {
            // Same close-and-forget pattern for the product information dialog, which the
            // Control+Alt shortcut in WndProc opens.
            if (_productInfo != null)
            {
                ((ProductInformation)_productInfo).Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                    () =>
                    {
                        //Close Dialog
                        if (_productInfo != null)
                        {
                            _productInfo.Close();
                            _productInfo = null;
                        }
                    }));
            }
        }

        #region Login Handlers

        /// <summary>
        /// Login handler
        /// </summary>
        /// <param name="msg"></param>
        private void ShowLoginWindowHandler(ShowLoginWindowMessage msg)
        {
            this.ShowLoginWindow(msg);
        }

        /// <summary>
        /// Chooses between the login page and silent rehydration. Holding Shift wipes caches and
        /// stored sign-in data and forces the login page; a stay-signed-in user with a stored realm
        /// gets the shell and OAuth2 hydration; anyone else gets the login page.
        /// </summary>
        private async void ShowLoginWindow(ShowLoginWindowMessage msg)
        {
            if ((System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)) || (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)))
            {
                //Clear cache on shift key press
                if (!QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESINCLUDINGDB))
                {
                    logService.Error("WindowManager::ShowLoginWindow(), Shift+, Cache clear request failed");
                }

                if (UserInfo.IsStaySignedInRequested)
                {
                    logService.Debug("WindowManager::ShowLoginWindow, Stay Signed In Scenario, SHIFT Key is down, so clearing login credentials and showing login screen");
                    DeleteStaySignedInRelatedData();
                }
                AuthorizationClientFactory.DeleteAuthClientData();
                ShowLoginWindowToUser();
            }
            else
            {
                if (!UserInfo.IsStaySignedInRequested)
                {
                    ShowLoginWindowToUser();
                }
                else if (UserInfo.IsStaySignedInRequested)
                {
                    // An empty stored realm id means the stay-signed-in data is incomplete: it is
                    // deleted, every cache including the database is cleared and the login page is
                    // shown.
                    if (string.IsNullOrEmpty(UserInfo.GetRealmId()))
                    {
                        logService.Error("WindowManager::ShowLoginWindow, Stay Signed In was Requested for user, but unable to find enough data in DB, so showing login screen to user");
                        DeleteStaySignedInRelatedData();

                        //Clear cache
                        QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESINCLUDINGDB);
                        ShowLoginWindowToUser();
                    }
                    else
                    {
                        try
                        {
                            // The shell is shown before hydration starts, because
                            // LaunchCefBrowserWorkflow attaches the browser to _parent once the
                            // result arrives.
                            this.ShowShell();
                            var authListener = new QBAuthListener();
                            // Result tuple: Item1 cookies, Item2 status response, Item3 server
                            // version, Item4 an exception, which is reported through the
                            // view-model handler without stopping the checks below.
                            var response = await OAuthHandler.PerformOAuth2Hydration(UserInfo.GetRealmId(), authListener);

                            var cookies = response.Item1;
                            var statusResponse = response.Item2;
                            var qboVersion = response.Item3;
                            var ex = response.Item4;
                            if(ex != null)
                            {
                                ExceptionHandlerViewModel.HandleViewModelException(ex, "WindowManager");
                            }
                            // A server version different from the stored one clears every cache
                            // including the database and persists the new version; example: stored
                            // "A" and returned "B" stores "B" and clears, while an empty returned
                            // version changes nothing.
                            if (!String.IsNullOrEmpty(qboVersion) && !UserInfo.QBOVersion.Equals(qboVersion))
                            {
                                UserInfo.QBOVersion = qboVersion;

                                //Clear cache
                                if (!QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESINCLUDINGDB))
                                {
                                    logService.Error("WindowManager::ShowLoginWindow(), QBO Version change, Cache clear request failed");
                                }
                                UpdateDBMessage updateDBmsg = new UpdateDBMessage("QBOVersion");
                                this.UpdateDBMessageHandler(updateDBmsg);
                            }

                            // Success: the cookies become the LoginMessage that AttachCefBrowser
                            // reads, the shell browser starts, and a login event records product
                            // version and admin flag, each left empty or false when reading it
                            // fails.
                            if (statusResponse != null && statusResponse.IsStatusCodeSuccess)
                            {
                                _msg = new LoginMessage(cookies);
                                LaunchCefBrowserWorkflow();

                                //track Auto-Login attempts
                                WindowManager.isMainShellWithBrowserLaunched = true;
                                Dictionary<string, object> props = new Dictionary<string, object>();
                                props.Add(QBDAnalyticsEvent.SEGMENT_AUTO_LOGIN_KEY, "AutoLoginYes");
                                string productVersion = String.Empty;
                                bool isAdmin = false;

                                try
                                {
                                    productVersion = UtilityMethods.GetProductVersion();
                                }
                                catch (Exception ex1)
                                {
                                    ExceptionHandlerQBView.HandleQBViewException(ex1, "WindowManager");
                                }

                                try
                                {
                                    isAdmin = UtilityMethods.IsAdministrator();
                                }
                                catch (Exception ex2)
                                {
                                    ExceptionHandlerViewModel.HandleViewModelException(ex2, "WindowManager");
                                }

                                props.Add(QBDAnalyticsEvent.SEGMENT_PRODUCT_VERSION_KEY, productVersion);
                                props.Add(QBDAnalyticsEvent.SEGMENT_IS_ADMIN_USER, isAdmin);
                                QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_LOGIN, QBDAnalyticsEvent.ACTION_LOGINSUCCESSFUL, props);
                            }
                            else if (statusResponse != null)
                            {
                                // A failed status shows its localized message on the shell,
                                // falling back to the unknown-error key, records a hydration
                                // error, drops stored sign-in data and clears caches but keeps the
                                // database.
                                string messagedetail = OAuthHandler.GetMessagedetailForResponseStatus(statusResponse);

                                if (String.IsNullOrEmpty(messagedetail))
                                {
                                    messagedetail = "StrErrorUnknownErrorMessage";
                                }

                                ShowGeneralMessageOnMainShell mag = new ShowGeneralMessageOnMainShell();
                                mag.isMsgVisible = true;
                                mag.GeneralMessage = messagedetail;
                                this.ShowGeneralMessageOnMainShellHandler(mag);

                                Dictionary<string, object> props = new Dictionary<string, object>();
                                props.Add(QBDAnalyticsEvent.PROP_ERROR_MESSAGE, messagedetail);
                                QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_ERROR, QBDAnalyticsEvent.ACTION_HYDRATION_ERROR, props);

                                this.DeleteStaySignedInRelatedData();
                                QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESEXCLUDINGDB);
                            }
                            else
                            {
                                logService.Error("WindowManager::ShowLoginWindow, Stay Signed In was Requested for user, but unable to find enough data in DB, so showing login screen to user - MFA");
                                // No status at all is treated as a sign-out: the shell closes and,
                                // through the isSignOut marker, OnMainShellClosing deletes the
                                // stay-signed-in data.
                                var closeMessage = new CloseMainWindowMessage();
                                closeMessage.MessageData = CloseMainWindowMessage.EventMessage.SignOut;
                                this.CloseMainWindowHandler(closeMessage);
                            }                      
                        }
                        catch(Exception ex)
                        {
                            // Any exception from shell creation, hydration or browser launch goes
                            // to the CEF launcher's hydration handler.
                            _cefLaunch.HandleHydrationException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the login window once and reuses it; the Closed handler ends the app when no
        /// shell exists, so it is subscribed only on creation.
        /// </summary>
        private void ShowLoginWindowToUser()
        {
            if (_loginWindow == null)
            {
                _loginWindow = _uiFactory.Create<ILoginWindow>();
                _loginWindow.Closed += this.OnLoginWindowClosed;
                _loginWindow.MouseDown += this.OnLoginWindowMouseDown;
            }

            _loginWindow.Show();
            // With a network, a new OAuth2 client is built, stay-signed-in is requested in
            // UserInfo and the sign-in URI is loaded into the login window's browser; without one
            // a SignInMessage carries the not-connected message key.
            if (UtilityMethods.IsNetworkConnected())
            {
                this.CreateClientOAuth2();
                Uri signInUri = this.GetSignInUriOAuth2();
                UserInfo.IsStaySignedInRequested = true;
                this.LaunchQBLoginPage(signInUri);
                if (_cefLaunch != null)
                {
                    _cefLaunch.ResizeLoginBrowser(_loginWindow as LoginScreen);
                }
            }
            else
            {
                SignInMessage signInMsg = new SignInMessage(null);
                signInMsg.MessageData = "StrErrorNetworkNotConnectedMessage";
                this._messageProvider.Notify(signInMsg);
            }
        }

        private void OnLoginWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Closing the login window while no shell exists ends the app: CEF is cleaned up and shut
        /// down, tracked child windows are dropped and closed, and the application shuts down. With
        /// a shell, nothing happens.
        /// </summary>
        private void OnLoginWindowClosed(object sender, EventArgs e)
        {
            if (_parent == null)
            {
                if (_cefLaunch != null)
                {
                    _cefLaunch.CleanUp();
                }
                CefRuntime.Shutdown();

                if (_windows != null)
                {
                    _windows.Clear();
                }

                ObservableCollection<IWindow> copyWindows = this.CloseAllChildWindows();
                copyWindows.Clear();

                if (Application.Current != null)
                {
                    Application.Current.Shutdown();
                }
            }
        }
       

        /// <summary>
        /// Login handler
        /// </summary>
        /// <param name="msg"></param>
        private void LoginHandler(LoginMessage msg)
        {
            // The message is stored first, so a later AttachCefBrowser uses its cookies. With
            // known MessageData and an open login window only the login browser is resized;
            // otherwise the shell is made to exist and, when it already existed, the loaded
            // handler attaches the browser.
            this._msg = msg;
            if (msg != null && !string.IsNullOrEmpty(msg.MessageData) && _loginWindow != null)
            {
                switch (msg.MessageData)
                {
                    case "HideLoginBrowser":
                    case "ShowErrorMessageInLoginBrowser":
                        this.HideLoginPageBrowser();
                        break;
                    default:
                        logService.Error("WindowManager::LoginHandler, Unknown Message: " + msg.MessageData);
                        break;
                }                
            }             
            else if (!ShowShell())
            {
                this.MainWindowLoadedHandler(null);
            }
        }

        private void ShowErrorMessageInLoginBrowser(LoginMessage msg)
        {
        }      

        /// <summary>
        /// Creates and shows the shell once and returns true only then. On several monitors the
        /// shell starts at the top-left of the screen holding the login window; its handlers guard
        /// closing, hook keyboard messages and resize the browser.
        /// </summary>
        private bool ShowShell()
        {
            if (_parent == null)
            {
                _parent = _uiFactory.Create<IMainWindow>();
                if (System.Windows.Forms.SystemInformation.MonitorCount > 1)
                {
                    if (_parent != null && _loginWindow != null)
                    {
                        System.Windows.Forms.Screen currentScreen = ExtentionHelper.GetScreen(_loginWindow as Window);
                        if (currentScreen != null)
                        {
                            _parent.WindowStartupLocation = WindowStartupLocation.Manual;
                            _parent.Top = currentScreen.WorkingArea.Top;
                            _parent.Left = currentScreen.WorkingArea.Left;
                        }
                    }
                }

                ((MainWindow)_parent).Closing += this.OnMainShellClosing;
                ((MainWindow)_parent).SourceInitialized += this.OnSourceInitialized;

                ((MainWindow)_parent).SizeChanged += this.OnMainWindowSizeChanged;
                _parent.Show();

                return true;
            }

            return false;
        }

        private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            MainWindow main = (MainWindow)sender;
            // The shell browser follows the window size; true marks the main shell, while child
            // windows pass false.
            _cefLaunch.ResizeBrowser(main, true);


        }

        /// <summary>
        /// The HwndSource exists only once SourceInitialized fires, so the WndProc keyboard hook is
        /// added here for the shell and every child window.
        /// </summary>
        private void OnSourceInitialized(object sender, EventArgs e)
        {
            Window win = sender as Window;
            var handle = (PresentationSource.FromVisual(win) as HwndSource);
            handle.AddHook(WndProc);
        }

        /// <summary>
        /// validates whether all child windows were closed or not
        /// </summary>
        /// <param name="cts"></param>
        private void DidAllChildWindowClose(CancellationTokenSource cts = null)
        {
            // Busy-waits on a pool thread until _windows empties as OnChildWindowClosed removes
            // entries. On cancellation it disposes the token, nulls the field and returns without
            // clearing the advance queue; CanSwitchCompany reads the null field as a cancelled
            // switch.
            try
            {
                while (this._windows.Count != 0)
                {
                    if (cts != null)
                    {
                        if (cts.IsCancellationRequested)
                        {
                            cts.Dispose();
                            cts = null;
                            DisposeCancellationToken();
                            return;
                        }
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                // A token disposed elsewhere ends the wait here, and the advance queue is then
                // cleared as after a normal finish.
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager");
            }
            // dispose the advance windows
            this.ClearAdvanceWindowQueue();
        }

        /// <summary>
        /// Main Shell Closing event handler
        /// </summary>
        /// <param name="sender">sender window</param>
        /// <param name="e">event arguments</param>
        private async void OnMainShellClosing(object sender, CancelEventArgs e)
        {
            // Runs for every close request on the shell. Checks run in order: open child windows,
            // then an unsaved page, then sign-out cleanup; only a close that passes all three
            // removes the hook and closes web view, login window and CEF.
            ViewModelBase main = _parent.DataContext as ViewModelBase;
            if (main != null)
            {
                if (main.IsDirty)
                {
                    // IsClosing records that a close is pending, so
                    // CloseMainWindowIfRequiredHandler can close again once the page is no longer
                    // dirty.
                    main.IsClosing = true;
                }
            }
            
            if (this._windows.Count > 0)
            {
                e.Cancel = true;
                ObservableCollection<IWindow> copyWindows = this.CloseAllChildWindows();
                copyWindows.Clear();
                // A new wait starts only when none exists or the last one finished; a close
                // request during a running wait returns with this close already cancelled.
                if((this.childWindowTask==null) ||((this.childWindowTask.IsCompleted) && (this.childWindowTask.Status != TaskStatus.Running)
                    && (this.childWindowTask.Status != TaskStatus.WaitingToRun) && (this.childWindowTask.Status != TaskStatus.WaitingForActivation)))
                {
                    this.childWindowTask = Task.Run(() => this.DidAllChildWindowClose(null));
                }
                else
                {
                    return;
                }
                await this.childWindowTask;
                this._windows.Clear();
                // The close was cancelled above; with the children gone it is made again, and
                // that pass cleans up and closes the shell.
                this._parent.Close();
                return;
            }

            // A fully loaded shell with unsaved changes stays open and the page is asked through
            // the CEF launcher; the later close comes from CloseMainWindowIfRequiredHandler.
            if (main != null && main.IsWindowFullyLoaded && main.IsDirty)
            {
                e.Cancel = true;
                this._parent.Focus();
                this._cefLaunch.IsPageDirty();
                return;
            }

            // isSignOut is set by the sign-out branch of CloseMainWindowHandler; the deletion is
            // queued and then waited for, so the close does not go on until the database queue is
            // empty.
            if (UserInfo.IsStaySignedInRequested)
            {
                object value = Application.Current.Properties["isSignOut"];
                if (Convert.ToBoolean(value))
                {
                    this.logService.Info("WindowManager::OnMainShellClosing(), Stay Sign In is removed for the user");
                    this.DeleteStaySignedInRelatedData();
                    this.WaitTillTasksCompletion();
                }
            }

            // The hook added in OnSourceInitialized is removed while the window still has its
            // source.
            HwndSource hWMain = PresentationSource.FromVisual(sender as Window) as HwndSource;
            if (hWMain != null)
            {
                hWMain.RemoveHook(this.WndProc);
            }

            this.DisposeWebView();
            
            this.ForceCloseLoginWindow();
            if (_cefLaunch != null)
            {
                _cefLaunch.CleanUp();
            }
            
        }

        /// <summary>
        /// Show Advance Window Handler
        /// </summary>
        /// <param name="msg"></param>
        private void ShowWindowHandler(ShowChildWindowMessage msg)
        {
            
            // Without an Application there is no dispatcher to marshal to, so a separate child
            // window is built directly.
            if (Application.Current == null)
            {
                this.ShowWindow(msg, true);
                return;
            }

            // Native calls, new window preference or a main window that is not loaded yet open the page in a separate window
            if (msg.isIntuitNativeCall || this.IsNewWindowCheck() || !_mainWindowLoaded)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // HandleNewWindowRequest returns false when the message is invalid, the URL
                    // lacks /app/, the page is excluded, no ready advance window exists or an
                    // error occurs; those cases fall back to a new window from ShowWindow.
                    if (!this.HandleNewWindowRequest(msg))
                    {
                        this.ShowWindow(msg, true);
                    }
                }));
                return;
            }

            // Otherwise open the page in the main shell window
            if (msg.Message != null)
            {
                this._cefLaunch.OpenPageInShellWindow(msg.Message.ToString());
            }
        }

        /// <summary>
        /// The NewWindowFlag app setting overrides the user preference whenever present: "1" means
        /// new windows and any other value means the shell; without it
        /// UserInfo.OpenInNewWindowPreference decides.
        /// </summary>
        private bool IsNewWindowCheck()
        {
            if (ConfigurationManager.AppSettings["NewWindowFlag"] != null)
            {
                return "1".Equals(ConfigurationManager.AppSettings["NewWindowFlag"]) ? true : false;
            }
            else
            {
                return UserInfo.OpenInNewWindowPreference;
            }
        }

        /// <summary>
        /// Changes the state of Menu items
        /// </summary>
        /// <param name="menuItemList"></param>
        /// <param name="enabledState"></param>
        private void ChangeMenuItemsState(List<string> menuItemList, bool enabledState)
        {
            // Menu items live on the shell's view model, so the change runs on the UI thread and
            // needs _parent to be a MainWindow with its items set.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                MainWindowViewModel mainWindowViewModel =
                    ((MainWindow)_parent).DataContext as MainWindowViewModel;
                _menuManager.ChangeMenuItemEnabledState(mainWindowViewModel.GetMenuItems(), menuItemList, enabledState);

            }));
        }

        /// <summary>
        /// Visibility counterpart of ChangeMenuItemsState, with the same UI-thread and shell
        /// requirements.
        /// </summary>
        private void ChangeMenuItemsVisibilityStatus(List<string> menuItemList, bool isVisible)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                MainWindowViewModel mainWindowViewModel =
                   ((MainWindow)_parent).DataContext as MainWindowViewModel;
                _menuManager.ChangeMenuItemVisibilityStatus(mainWindowViewModel.GetMenuItems(), menuItemList, isVisible);
            }));
        }

        #endregion
        /// <summary>
        /// To Handle the Analytics Request
        /// </summary>
        /// <param name="msg"></param>
        private void ShowAnalyticsHandler(ShowWebAnalyticsMessage msg)
        {
            this.ShowAnalyticsWindow(msg);
        }

        /// <summary>
        /// Opens the analytics page in a borderless web view window that is shown for the load and
        /// hidden right after; DisposeWebView closes it on a login cancel, a web-view close or the
        /// shell close.
        /// </summary>
        private void ShowAnalyticsWindow(ShowWebAnalyticsMessage msg)
        {
            string url = msg.Message as string;
            var qbWebView = new QBWebViewLaunch(_messageProvider);

            this._webViewWindow = _uiFactory.Create<IWebViewWindow>() as WebViewWindow;
            this._webViewWindow.WindowStyle = WindowStyle.None;

            this._webViewWindow.Show();
            qbWebView.OpenWebView(this._webViewWindow, url);
            this._webViewWindow.Hide();
        }

        /// <summary>
        /// To Manage the Favorite Message Handler
        /// </summary>
        /// <param name="msg"></param>
        private void ManagerFavoriteMessageHandler(ShowToolTipFavoriteMessage msg)
        {
            //Handle the favorite popup to visible           
            if (_parent != null)
            {
                // The first child of _ToolbarFromXaml is the toolbar added by AttachToolbar;
                // checking the favorites arrow shows the favorites popup.
                QBToolbarUserControl qbToolbar = ((MainWindow)_parent)._ToolbarFromXaml.Children[0] as QBToolbarUserControl;
                if (qbToolbar != null)
                {
                    qbToolbar.FavoritesDropDownUserControl._FavoritesButtonArrow.IsChecked = true;
                }
            }

        }

        /// <summary>
        /// Save the Title and URL as a favorites , from save as button click
        /// </summary>
        /// <param name="msg"></param>
        private void SaveAsFavoriteMessageHandler(SaveAsFavoriteMessage msg)
        {
            //Save as String Handle , Favorite Title, Favorite URL popup                        

            if (_parent != null)
            {
                // The favorites popup is closed first, so only the Save As popup is left open at
                // the end.
                QBToolbarUserControl qbToolbar = ((MainWindow)_parent)._ToolbarFromXaml.Children[0] as QBToolbarUserControl;

                if ((qbToolbar != null) && (Convert.ToBoolean(qbToolbar.FavoritesDropDownUserControl._FavoritesButtonArrow.IsChecked)))
                {
                    qbToolbar.FavoritesDropDownUserControl._FavoritesButtonArrow.IsChecked = false;
                }

                if (_cefLaunch == null)
                {
                    return;
                }

                string url = _cefLaunch.GetURL();

                string selectedPageTitle = _cefLaunch.GetTitle();

                // Call the SaveAs function in QBAppsShellViewModel to set the favorite popup visibility to true                    
                Type type = qbToolbar.DataContext.GetType();
                // SaveAs(string url, string title) is found by reflection on the toolbar's
                // DataContext; when no such public method exists nothing is invoked, yet the Save
                // As toggle is still checked.
                Type[] parameterTypes = new Type[] { typeof(string), typeof(string) };
                object[] paramValues = new object[] { url, selectedPageTitle };
                MethodInfo method = type.GetMethod(SAVEAS, parameterTypes);

                if (method != null)
                {
                    method.Invoke(qbToolbar.DataContext, BindingFlags.ExactBinding, null, paramValues, null);
                }
                qbToolbar.SaveAsUserControl._FavoritesButton.IsChecked = true;
            }
        }

        /// <summary>
        /// To handling all the browser process messages
        /// </summary>
        /// <param name="msg"></param>
        private async void BrowserProcessMessageHandler(BrowserProcessMessage msg)
        {
            // Messages that end in return are handled fully here; ShowLoginPage without data,
            // page-ready and every other name also reach the CEF launcher at the end.
            if (msg != null && !string.IsNullOrEmpty(msg.MessageName))
            {

                if (msg.MessageName.Equals("ShowLoginPage"))
                {
                    // ShowLoginPage with data only resizes the login browser; without data it
                    // makes the login header visible and then goes on to the launcher.
                    if (msg.Message != null)
                    {
                        this.HideLoginPageBrowser();
                        return;
                    }
                    else
                    {
                        ((LoginScreen)this._loginWindow).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            ((LoginScreen)this._loginWindow).Header.Visibility = Visibility.Visible;
                        }));
                    }
                }
                else if (msg.MessageName.Equals("ShowLoginWindow"))
                {
                    if (this._loginWindow != null)
                    {
                        ((LoginScreen)this._loginWindow).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            ((LoginScreen)this._loginWindow).Visibility = Visibility.Visible;
                            this._loginWindow.Focus();
                        }));
                    }

                    return;
                }
                else if (msg.MessageName.Equals("HideLoginWindow"))
                {
                    if (this._loginWindow != null)
                    {
                        ((LoginScreen)this._loginWindow).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            ((LoginScreen)this._loginWindow).Visibility = Visibility.Collapsed;
                        }));
                    }

                    return;
                }
                else if (msg.MessageName.Equals("page-ready"))
                {
                    //I have site valid response, now launching browser for that site
                    if (!isRehydrationWindowOpen)
                    {
                        // The first page-ready starts the hidden hydration browser on the homepage
                        // with hydration=true; the flag stops repeats until
                        // DisposeRehydrationWindow.
                        LaunchRehydrationBrowser();
                        isRehydrationWindowOpen = true;
                    }
                }
                else if (msg.MessageName.Equals("updatecompanyinfo"))
                {
                    // Payroll companies get the Employee menu item disabled and others get it
                    // enabled; the company's SKU details are then sent as a company-selected
                    // event.
                    List<string> menuItemsToHandle = new List<string>() { "mnuEmployee" };
                    if (CurrentCompanyInfo.IsPayrollSku)
                    {
                        ChangeMenuItemsState(menuItemsToHandle, false);
                    }
                    else
                    {
                        ChangeMenuItemsState(menuItemsToHandle, true);
                    }
                    Dictionary<string, object> props = new Dictionary<string, object>();
                    props.Add(QBDAnalyticsEvent.PROP_SKU_TYPE, CurrentCompanyInfo.SkuName);
                    props.Add(QBDAnalyticsEvent.PROP_ISACCOUNTANT, CurrentCompanyInfo.IsAccountantSku);
                    props.Add(QBDAnalyticsEvent.PROP_ISPAYROLL, CurrentCompanyInfo.IsPayrollSku);
                    props.Add(QBDAnalyticsEvent.PROP_LOCALE, UserInfo.GetCurrentCompanyLocale());
                    QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_LOGIN, QBDAnalyticsEvent.ACTION_COMPANY_SELECTED, props);

                    // Accountant realms cannot switch company: the menu item is disabled, the
                    // toolbar's switcher is disabled and collapsed, and IsAccountantLogin makes
                    // UpdateUIOnLocaleHandler disable the item again after a menu rebuild.
                    if (UserInfo.IsAccountant(UserInfo.GetRealmId()))
                    {
                        List<string> menuItemsToDisable = new List<string>() { "mnuSwitchCompany" };
                        ChangeMenuItemsState(menuItemsToDisable, false);
                        UserInfo.IsAccountantLogin = true;
                        if (_parent != null)
                        {
                            ((MainWindow)_parent).Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                            {
                                QBToolbarUserControl qbToolbar = ((MainWindow)_parent)._ToolbarFromXaml.Children[0] as QBToolbarUserControl;

                                if (qbToolbar != null)
                                {
                                    qbToolbar.CompanySwitcherComboBox.IsEnabled = false;
                                    qbToolbar.CompanySwitcherComboBox.Visibility = Visibility.Collapsed;
                                }
                            }));
                        }
                    }

                    return;
                }
                else if (msg.MessageName.Equals("UpdateLocaleInfo"))
                {
                    // A locale change stores the new locale and rebuilds menus through
                    // UpdateUIOnLocaleHandler, timing the work; empty data leaves everything as it
                    // is.
                    if (!string.IsNullOrEmpty(msg.MessageData))
                    {
                        //Locale has changed, so rebuilding menus
                        var twUpdateLocale = TimeLog.StartWatch();

                        var previousLocaleSaved = UserInfo.GetPreviousCompanyLocale();
                        logService.Info("Locale changed from previousLocaleSaved=" + previousLocaleSaved + " to currentLocale=" + msg.MessageData);

                        UserInfo.SetCurrentCompanyLocale(msg.MessageData);
                        UpdateUIOnLocaleHandler();

                        TimeLog.StopAndLogWatch(twUpdateLocale, "WindowManager.BrowserProcessMessageHandler:UpdateCurrentCompanyLocale");
                    }

                    return;
                }
            }

            // While a rehydration window is open, a switch_company message first closes child
            // windows and waits; a false result drops the message. Without a rehydration window it
            // goes straight to the launcher.
            if (msg.MessageName.Equals("switch_company") && isRehydrationWindowOpen && !await this.CanSwitchCompany())
            {
                return;
            }
            this._cefLaunch.HandleBrowserProcessMessage(msg);
        }

        /// <summary>
        /// Menu and toolbar are attached only on the first load per shell, guarded by the static
        /// flag. Only LoginHandler passes a null message, and only then is the browser workflow
        /// launched from here.
        /// </summary>
        private void MainWindowLoadedHandler(MainWindowLoaded msg)
        {
            if (!_mainWindowLoaded)
            {
                _mainWindowLoaded = true;
                this.AttachMainMenu();
                this.AttachToolbar();
            }

            if (msg == null)
            {
                this.LaunchCefBrowserWorkflow();
            }
        }

        /// <summary>
        /// Shows a message on the main shell when the running version is marked as obsolete.
        /// </summary>
        /// <returns>True if the running version is obsolete.</returns>
        private bool KillSwitchOn()
        {
            bool isKillSwitchOn = false;
            try
            {
                // All three keys must exist, the switch must be "1" and message and versions
                // non-empty. Example: OBSOLETE_VERSIONS "1.0~1.1" splits to [1.0, 1.1]; a product
                // version of "1.1" matches exactly, shows the configured message and returns true.
                // Any exception returns false.
                if (URLConfig.URLMap.ContainsKey("ENABLE_OBSOLETE_VERSION")
                    && URLConfig.URLMap.ContainsKey("OBSOLETE_VERSION_MESSAGE")
                    && URLConfig.URLMap.ContainsKey("OBSOLETE_VERSIONS")
                    && URLConfig.URLMap["ENABLE_OBSOLETE_VERSION"].Equals("1")
                    && !string.IsNullOrEmpty(URLConfig.URLMap["OBSOLETE_VERSION_MESSAGE"])
                    && !string.IsNullOrEmpty(URLConfig.URLMap["OBSOLETE_VERSIONS"]))
                {
                    string version = UtilityMethods.GetProductVersion();
                    string obsoleteVersions = URLConfig.URLMap["OBSOLETE_VERSIONS"];
                    string[] obsoleteVersionList = obsoleteVersions.Split('~');
                    if (obsoleteVersionList.Any(item => item.Equals(version)))
                    {
                        ShowGeneralMessageOnMainShell generalMessage = new ShowGeneralMessageOnMainShell();
                        generalMessage.GeneralMessage = URLConfig.URLMap["OBSOLETE_VERSION_MESSAGE"];
                        generalMessage.Message = URLConfig.URLMap["OBSOLETE_VERSION_MESSAGE"];
                        generalMessage.isMsgVisible = true;
                        this.ShowGeneralMessageOnMainShellHandler(generalMessage);
                        isKillSwitchOn = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logService.Info("WindowManager::KillSwitchOn(), No information available about unsupported app versions., exception: " + ex.Message);
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager");
            }

            return isKillSwitchOn;
        }

        private void LaunchCefBrowserWorkflow()
        {
            // An obsolete version stops here: no browser is attached and no advance windows are
            // built, leaving only the message on the shell.
            if (!this.KillSwitchOn())
            {
                this.AttachCefBrowser();
                this.InitializeAdvanceWindows();
            }
        }

        private void AttachMainMenu()
        {
            var twAttachMainMenu = TimeLog.StartWatch();
            // Rebuilds the shell menu: reads the new-window preference synchronously from the
            // database, unchecks Open In New Windows when it is off, hands the items to the view
            // model and sends an ADD COMPANY dynamic menu request built from
            // UserInfo.realmSelection.
            MainWindowViewModel mainWindowViewModel = (MainWindowViewModel)((MainWindow)_parent).DataContext;
            List<MenuItem> menuItems = _menuManager.GetMenuItems();

            GetOpenInNewWindowPreference(UserInfo.GetUserName(), "SYSREALMID");
            if (!UserInfo.OpenInNewWindowPreference)
            {
                UpdateMenuItemOpenInNewWindowBasedOnUserPreference(menuItems);
            }

            mainWindowViewModel.SetMenuItems(menuItems);

            DynamicMenuMessage dynamicMenuMessage = new DynamicMenuMessage(UserInfo.realmSelection, DynamicMenuMessage.Action.ADD, DynamicMenuMessage.Type.COMPANY);
            this.DynamicMenuMessageHandler(dynamicMenuMessage);

            TimeLog.StopAndLogWatch(twAttachMainMenu, "WindowManager.AttachMainMenu");
        }

        private void UpdateMenuItemOpenInNewWindowBasedOnUserPreference(List<MenuItem> menuList)
        {
            // Looks under the top-level mnuWindow item for mnuOpenNewWindows; a missing item at
            // either level leaves the menu untouched. Cast<MenuItem> requires every child of
            // mnuWindow to be a MenuItem.
            MenuItem windowMenu = menuList.Where(item => item.Name.Equals("mnuWindow")).FirstOrDefault();
            if (windowMenu != null)
            {
                ItemCollection windowMenuItems = windowMenu.Items;
                if (windowMenuItems != null && windowMenuItems.Count > 0)
                {
                    List<MenuItem> subMenuItems = windowMenuItems.Cast<MenuItem>().ToList();
                    if (subMenuItems != null && subMenuItems.Count > 0)
                    {
                        MenuItem openInNewWindowMenu = subMenuItems.Where(item => item.Name.Equals("mnuOpenNewWindows")).FirstOrDefault();
                        if (openInNewWindowMenu != null)
                        {
                            openInNewWindowMenu.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void AttachToolbar()
        {
            // The toolbar is added to _ToolbarFromXaml; the favorites, save-as and navigation
            // handlers read Children[0] back as the QBToolbarUserControl.
            UserControl toolbar = _uiFactory.Create<UserControl>();
            ((MainWindow)_parent)._ToolbarFromXaml.Children.Add(toolbar);
        }

        private void AttachCefBrowser()
        {
            // The browser starts below menu and toolbar. Heights are device-independent units and
            // M22 of TransformToDevice converts them to pixels; example: 20 + 40 = 60 units at
            // 150% scaling (M22 1.5) gives 90 pixels.
            HwndSource source = PresentationSource.FromVisual((MainWindow)_parent) as HwndSource;
            int browserTop = (int)((MainWindow)_parent).MainMenu.Height + (int)((MainWindow)_parent)._ToolbarFromXaml.Height;
            browserTop = (int)(browserTop * source.CompositionTarget.TransformToDevice.M22);

            // _msg must already hold the LoginMessage; the CookieCollection cast yields null when
            // its Message is something else.
            object cookies = _msg.Message;
            _cefLaunch.LaunchMainShellBrowser((MainWindow)_parent, UserInfo.GetBaseUri(), cookies as CookieCollection, browserTop, false);

            ToolbarMessage toolbarMessage = new ToolbarMessage("refresh");
            _messageProvider.Notify(toolbarMessage);
        }

        private void ShowWindow(ShowChildWindowMessage msg, bool showHide = true)
        {
            // Builds a visible child window outside the advance queue. It joins _windows before
            // Show so closing logic counts it, and the browser is launched only when the window is
            // a ChildWindow.
            IChildWindow childWindow = _uiFactory.Create<IChildWindow>();
            childWindow.Closed += this.OnChildWindowClosed;
            childWindow.Closing += this.OnChildWindowClosing;
            childWindow.SizeChanged += this.OnChildWindowResize;
            childWindow.SourceInitialized += this.OnSourceInitialized;

            // pop the window on the screen where QB client was launched
            if (System.Windows.Forms.SystemInformation.MonitorCount > 1)
            {
                Window window = childWindow as Window;
                if (window != null && _parent != null)
                {
                    System.Windows.Forms.Screen currentScreen = ExtentionHelper.GetScreen(_parent as Window);
                    childWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    childWindow.Top = currentScreen.WorkingArea.Top;
                    childWindow.Left = currentScreen.WorkingArea.Left;
                }
            }

            ChildWindowViewModel childContext = null;
            childContext = (ChildWindowViewModel)childWindow.DataContext;
            if (childContext != null)
            {
                childContext.CurrentUrl = msg.Message as string;
            }

            // false makes a zero-size, borderless, hidden window; every call in this class passes
            // true.
            if (!showHide)
            {
                childWindow.Height = 0;
                childWindow.Width = 0;
                childWindow.WindowStyle = WindowStyle.None;
                childWindow.Visibility = Visibility.Hidden;
            }
            else
            {
                // Visible windows open at 1100 by 700, titled from the message or, when it has no
                // title, from the URL through QBWindowTitle.
                childWindow.Height = 700;
                childWindow.Width = 1100;
                if (string.IsNullOrEmpty(msg.WindowTitle))
                {
                    childWindow.Title = QBWindowTitle.Instance.GetQBWindowTitle(msg.Message as string, childWindow.Title);
                }
                else
                {
                    childWindow.Title = msg.WindowTitle;
                }
            }

            this._windows.Add(childWindow);
            childWindow.Show();

            string url = msg.Message as string;
            ChildWindow browserWindow = childWindow as ChildWindow;
            if (browserWindow != null)
            {
                this._cefLaunch.LaunchBrowser(browserWindow, url, msg.isReportDetachedWindow);
            }

            logService.Info("WM : ShowWindow - Old Way of Showing Windows");
        }

        #region Save As Handling

        /// <summary>
        /// Show the Save As popup
        /// </summary>        
        /// <param name="msg"></param>
        private void ShowSaveAsPopupMessageHandler(ShowSaveAsPopupMessage msg)
        {
            //Handle the save as popup to visible
            if (_parent != null)
            {
                // Opens the Save As popup through ProcessWindowTitleForFavorites, using the
                // message text as the title when present and the page title otherwise.
                QBToolbarUserControl qbToolbar = ((MainWindow)_parent)._ToolbarFromXaml.Children[0] as QBToolbarUserControl;

                if (qbToolbar != null)
                {
                    string qboMessage = string.Empty;

                    if ((msg != null) && (msg.Message != null))
                    {
                        qboMessage = msg.Message.ToString();
                    }
                    ProcessWindowTitleForFavorites(qbToolbar, SAVEAS, qboMessage);
                }
            }
        }

        /// <summary>
        /// Navigate the webbrowser of the current process to the specified url
        /// </summary>        
        /// <param name="msg"></param>
        private void NavigateUrlCommandHandler(NavigateUrlMessage msg)
        {
            // Navigates the shell browser, then closes the favorites popup; it expects _parent to
            // be a MainWindow with the toolbar attached.
            if (_cefLaunch == null)
            {
                return;
            }

            string url = msg.Message.ToString();
            _cefLaunch.NavigateURL(url);

            QBToolbarUserControl qbToolbar = ((MainWindow)_parent)._ToolbarFromXaml.Children[0] as QBToolbarUserControl;
            if (qbToolbar == null)
            {
                return;
            }
            qbToolbar.FavoritesDropDownUserControl._FavoritesButtonArrow.IsChecked = false;


        }

        /// <summary>
        /// Cancel  button
        /// </summary>
        /// <param name="msg"></param>
        private void CancelFavoritesCommandHandler(CancelFavoritesMessage msg)
        {
            //Call the Cancel function in QBToolbarDataContext to set the Save As popup visibility to false . 

            if (_parent == null)
            {
                return;
            }

            // The Save As popup is closed by unchecking its toggle button.
            QBToolbarUserControl qbToolbar = ((MainWindow)_parent)._ToolbarFromXaml.Children[0] as QBToolbarUserControl;
            qbToolbar.SaveAsUserControl._FavoritesButton.IsChecked = false;
        }

        /// <summary>
        /// Save the Title and Url for the opened page as a favorites
        /// </summary>
        /// <param name="msg"></param>
        private void SaveFavoritesCommandHandler(SaveFavoritesMessage msg)
        {
            //Save as String Handle , Favorite Title, Favorite URL popup             
            if (_parent != null)
            {
                // Unchecks the Save As toggle, then has the toolbar view model's SaveFavorites
                // method store the URL with the message text or the page title.
                QBToolbarUserControl qbToolbar = ((MainWindow)_parent)._ToolbarFromXaml.Children[0] as QBToolbarUserControl;
                qbToolbar.SaveAsUserControl._FavoritesButton.IsChecked = false;

                if (qbToolbar != null)
                {
                    string qboMessage = string.Empty;

                    if ((msg != null) && (msg.Message != null))
                    {
                        qboMessage = msg.Message.ToString();
                    }

                    ProcessWindowTitleForFavorites(qbToolbar, SAVEFAVORITES, qboMessage);
                }
            }
        }
        /// <summary>
        /// Process the save-as messages
        /// </summary>
        /// <param name="qbToolbar"></param>
        /// <param name="method"></param>
        /// <param name="titleInput"></param>
        private void ProcessWindowTitleForFavorites(QBToolbarUserControl qbToolbar, string method, string titleInput)
        {
            // Without a CEF launcher nothing happens. Example: an empty titleInput takes the title
            // from the browser, while "Reports" is used as given; the method name picks SaveAs or
            // SaveFavorites on the toolbar view model.
            if (_cefLaunch == null)
            {
                return;
            }
            string url = this._cefLaunch.GetURL();

            string selectedPageTitle = string.Empty;

            if (!string.IsNullOrEmpty(titleInput))
            {
                selectedPageTitle = titleInput;
            }
            else
            {
                selectedPageTitle = this._cefLaunch.GetTitle();
            }

            // Call the SaveAs function in QBAppsShellViewModel to set the favorite, Edit  popup visibility to true                    
            try
            {
                Type type = qbToolbar.DataContext.GetType();
                Type[] parameterTypes = new Type[] { typeof(string), typeof(string) };
                object[] paramValues = new object[] { url, selectedPageTitle };
                MethodInfo methodInfo = type.GetMethod(method, parameterTypes);
                if (methodInfo != null)
                {
                	methodInfo.Invoke(qbToolbar.DataContext, BindingFlags.ExactBinding, null, paramValues, null);
                }
            }
            catch (TargetInvocationException e)
            {
                // The invocation wrapper is logged, then the inner exception is rethrown with its
                // own stack trace through ExceptionDispatchInfo, so callers see the method's real
                // error.
                ExceptionHandlerQBView.HandleQBViewException(e, "WindowManager");
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();                
            }
        }

        #endregion
        /// <summary>
        /// Handle Main Shell window message
        /// </summary>
        /// <param name="msg">Show General Message On MailShell window</param>
        private void ShowGeneralMessageOnMainShellHandler(ShowGeneralMessageOnMainShell msg)
        {
            // Shows or hides a message panel on the shell in place of the busy indicator. The
            // message key is localized through LocaleResources.Strings, ShowBrowser false hides
            // the browser, and the restart button appears only for the accountant-firm key.
            if (this._parent != null)
            {
                bool isMsgVisible = msg.isMsgVisible;

                string localizedGeneralMessage = string.Empty;
                Common.LocaleResources.Strings.TryGetValue(msg.GeneralMessage, out localizedGeneralMessage);
                Application.Current.Dispatcher.Invoke(
                    new System.Action(
                        () =>
                        {
                            MainWindowViewModel mainContext =
                                (MainWindowViewModel)((MainWindow)_parent).DataContext;
                            mainContext.GeneralMessage = localizedGeneralMessage;
                        }));

                if(msg.ShowBrowser == false)
                {
                    this._cefLaunch.HideBrowser();
                }

                if (isMsgVisible)
                {
                    ((MainWindow)this._parent).Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Action(() =>
                        {
                            ((MainWindow)this._parent).BusyInd.Visibility =
                                                      Visibility.Hidden;

                        }));
                    ((MainWindow)this._parent).Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Action(() =>
                        {
                            ((MainWindow)this._parent)._ShowGeneralMessage.Visibility =
                                 Visibility.Visible;
                        }));
                    // A visible message ends hydration, so a later message with ShowBrowser true
                    // can start it again below.
                    WindowManager.isHydrationON = false;
                }
                else
                {
                    ((MainWindow)this._parent).Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Action(
                            () =>
                            {
                                ((MainWindow)this._parent)._ShowGeneralMessage.Visibility = Visibility.Hidden;

                            }));

                    ((MainWindow)this._parent).Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Action(() =>
                        {
                            ((MainWindow)this._parent).BusyInd.Visibility =
                                                   Visibility.Visible;

                        }));
                }

                // ShowBrowser true while hydration is off starts it again: a stay-signed-in user
                // whose shell browser never launched reruns ShowLoginWindow on the UI thread, and
                // anyone else has the CEF launcher report the network as reconnected.
                if (msg.ShowBrowser == true && isHydrationON == false)
                {
                    isHydrationON = true;
                    if (UserInfo.IsStaySignedInRequested && !WindowManager.isMainShellWithBrowserLaunched)
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() => { this.ShowLoginWindow(new ShowLoginWindowMessage()); }));
                    }
                    else
                    {
                        this._cefLaunch.ShowNetworkIsReConnected();
                    }
                }

                if (msg.GeneralMessage == "StrSelectAccountantFirmFirstMessage")
                {
                    ((MainWindow)this._parent).Dispatcher.Invoke(DispatcherPriority.Normal,
                    new System.Action(() =>
                    {
                        ((MainWindow)this._parent).RestartButtonOnMainShell.Visibility =
                            Visibility.Visible;

                    }));
                }
                else
                {
                    ((MainWindow)this._parent).Dispatcher.Invoke(DispatcherPriority.Normal,
                    new System.Action(() =>
                    {
                        ((MainWindow)this._parent).RestartButtonOnMainShell.Visibility =
                            Visibility.Collapsed;
                    }));
                }
            }

            // The unknown-error event is tracked even when no shell exists.
            if(msg.GeneralMessage == "StrErrorUnknownErrorMessage")
            {
                QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_ERROR, QBDAnalyticsEvent.ACTION_UNKNOWN_ERROR, null);
            }

        }

        /// <summary>
        /// This method closes the main window of QBO Client if any windows are not open.
        /// </summary>
        /// <param name="msg"></param>
        private void CloseMainWindowIfRequiredHandler(CloseMainWindowIfRequiredMessage msg)
        {
            // Ends a wait started by CanSwitchCompany and retries a pending close.
            // IsWaitOnSwitchCompany false lets WaitOnMainWindow return; if OnMainShellClosing set
            // IsClosing, both flags are cleared and Close runs again, now passing the dirty check.
            Application.Current.Dispatcher.Invoke(
                  new System.Action(() =>
                  {
                      ViewModelBase viewModel = _parent.DataContext as ViewModelBase;
                      viewModel.IsWaitOnSwitchCompany = false;
                      if (viewModel.IsClosing)
                      {
                          viewModel.IsClosing = false;
                          viewModel.IsDirty = false;
                          _parent.Close();
                      }
                  }));
        }

        /// <summary>
        /// Resets the close main window flag 
        /// </summary>
        /// <param name="msg"></param>
        private void ResetCloseMainWindowFlagsHandler(ResetCloseMainWindowFlagsMessage msg)
        {
            // Abandons a pending close: IsClosing and the sign-out and restart markers are
            // dropped, so a later close is judged afresh, and a running switch-company wait is
            // cancelled through its token.
            Application.Current.Dispatcher.Invoke(
                  new System.Action(() =>
                  {
                      ViewModelBase viewModel = _parent.DataContext as ViewModelBase;
                      viewModel.IsClosing = false;
                      // Properties.Add throws for a key already present, so these removals also
                      // let CloseMainWindowHandler add isSignOut or isRestart again later.
                      Application.Current.Properties.Remove("isSignOut");
                      Application.Current.Properties.Remove("isRestart");
                      // If switch Company is in progress then we have to close all the Sub windows
                      // and Wait till switch company has completes all its tasks.
                      if (IsSwitchCompanyTaskRunning())
                      {
                          if (cancelTaskToken != null)
                          {
                              cancelTaskToken.Cancel();
                          }
                      }            
                  }));
        }

        /// <summary>
        /// Handler that launches the About Dialog box
        /// </summary>
        /// <param name="msg"></param>
        private void ShowAboutDialogHandler(ShowAboutDialogMessage msg)
        {
            // Opens the about dialog once; ShowDialog blocks until it closes and Closed nulls the
            // field, so Activate below only runs for a dialog that was already open.
            Application.Current.Dispatcher.Invoke(
                  new System.Action(() =>
                  {
                      if (_aboutDialog == null)
                      {
                          _aboutDialog = _uiFactory.Create<IAboutDialog>();
                          if (_aboutDialog != null)
                          {
                              _aboutDialog.Closed += (sender, e) => _aboutDialog = null;
                              _aboutDialog.ShowDialog();
                          }
                      }

                      if (_aboutDialog != null)
                      {
                          _aboutDialog.Activate();
                      }
                  }));
        }

        private void ShowProductInfoDialog()
        {
            // Same single-instance pattern as the about dialog, for the product information
            // dialog.
            Application.Current.Dispatcher.Invoke(
                  new System.Action(() =>
                  {
                      if (_productInfo == null)
                      {
                          _productInfo = _uiFactory.Create<IProductInfo>();
                          if (_productInfo != null)
                          {
                              _productInfo.Closed += (sender, e) => _productInfo = null;
                              _productInfo.ShowDialog();
                          }
                      }

                      if (_productInfo != null)
                      {
                          
                          _productInfo.Activate();
                      }
                  }));
        }

        /// <summary>
        /// This method allows closing of all child windows.
        /// </summary>
        /// <returns>True if all child windows are closed.</returns>
        private async Task<bool> CanSwitchCompany()
        {
            // Closes every child window, then waits on a pool thread for _windows to empty. With a
            // fully loaded shell it sets IsWaitOnSwitchCompany and, for a dirty page, asks the
            // page and waits until CloseMainWindowIfRequiredHandler clears the flag.
            this.CloseAllChildWindows();
            // A request during a running wait is refused, not queued.
            if (this.IsSwitchCompanyTaskRunning())
            {
                return false;
            }
            this.cancelTaskToken = new CancellationTokenSource();
            this.switchCompanyTask = Task.Run(() => this.DidAllChildWindowClose(this.cancelTaskToken));
            await this.switchCompanyTask;
            // DidAllChildWindowClose nulls the token on cancellation, so null here means
            // ResetCloseMainWindowFlagsHandler cancelled the switch.
            if(this.cancelTaskToken==null)
            {
                return false;
            }
            this.DisposeCancellationToken();
            ViewModelBase viewModel = null;
            Application.Current.Dispatcher.Invoke(new System.Action(()=> {
                viewModel = _parent.DataContext as ViewModelBase;
            }));
            if ((viewModel != null) && (viewModel.IsWindowFullyLoaded))
            {
                this.cancelTaskToken = new CancellationTokenSource();
                viewModel.IsWaitOnSwitchCompany = true;
                if (viewModel.IsDirty)
                {
                    this._cefLaunch.IsPageDirty();
                    this.switchCompanyTask = Task.Run(() => this.WaitOnMainWindow(this.cancelTaskToken));

                    await this.switchCompanyTask;
                    if (this.cancelTaskToken == null)
                    {
                        return false;
                    }
                    this.DisposeCancellationToken();
                }
            }
            return true;
        }

        /// <summary>
        /// Spins on a pool thread until the shell view model's IsWaitOnSwitchCompany turns false or
        /// the token is cancelled, which disposes and nulls the token as DidAllChildWindowClose
        /// does.
        /// </summary>
        private void WaitOnMainWindow(CancellationTokenSource cts = null)
        {
            ViewModelBase viewModel = null;
            Application.Current.Dispatcher.Invoke(() => {
                viewModel = _parent.DataContext as ViewModelBase;
            });
            try
            {
                while (viewModel.IsWaitOnSwitchCompany)
                {
                    if (cts != null)
                    {
                        if (cts.IsCancellationRequested)
                        {
                            cts.Dispose();
                            cts = null;
                            DisposeCancellationToken();
                            break;
                        }
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager");
            }
        }

        /// <summary>
        /// Runs the switch wait and, when it succeeds, announces that the switch may happen now; a
        /// failed wait sends nothing.
        /// </summary>
        private async void CanSwitchCompanyHandler(CanSwitchCompanyMessage msg)
        {
            bool isAllWindowsClose = await CanSwitchCompany();

            if (isAllWindowsClose)
            {
                this._messageProvider.Notify(new SwitchCompanyNowMessage());
            }
        }

        /// <summary>
        /// Same as CanSwitchCompanyHandler, passing the menu message's data on in
        /// SwitchCompanyFromMenuNowMessage.
        /// </summary>
        private async void CanSwitchCompanyFromMenuHandler(CanSwitchCompanyFromMenuMessage msg)
        {
            bool isAllWindowsClose = await CanSwitchCompany();

            if (isAllWindowsClose)
            {
                this._messageProvider.Notify(new SwitchCompanyFromMenuNowMessage(msg.Message));
            }
        }

        /// <summary>
        /// A task counts as running when it has not completed or its status is Running,
        /// WaitingToRun or WaitingForActivation; null means no wait has started.
        /// </summary>
        private bool IsSwitchCompanyTaskRunning()
        {
            if (this.switchCompanyTask != null)
            {
                if ((!this.switchCompanyTask.IsCompleted)
                    || (this.switchCompanyTask.Status == TaskStatus.Running)
                    || (this.switchCompanyTask.Status == TaskStatus.WaitingToRun)
                    || (this.switchCompanyTask.Status == TaskStatus.WaitingForActivation)
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disposal and nulling run on the UI thread; pool-thread callers block in Invoke until it
        /// is done, so the field is null before they go on.
        /// </summary>
        private void DisposeCancellationToken()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() => {
                if (this.cancelTaskToken != null)
                {
                    this.cancelTaskToken.Dispose();
                    this.cancelTaskToken = null;
                }
            }));
        }

        /// <summary>
        /// Rebuilds the menus after the company locale changed.
        /// </summary>
        public void UpdateUIOnLocaleHandler()
        {
            // Rebuilds the menus for a new locale: localization is initialized before the rebuild,
            // then the accountant restriction and the configured menu rules are applied again
            // before listeners hear of the change.
            LocalizationManager.Initialize(UserInfo.GetCurrentCompanyLocale());
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.AttachMainMenu();
                if (UserInfo.IsAccountantLogin)
                {
                    List<string> menuItemsToDisable = new List<string>() { "mnuSwitchCompany" };
                    ChangeMenuItemsState(menuItemsToDisable, false);
                }

                this.UpdateMenuStatusBasedOnCompanyOrUserType();
                _messageProvider.Notify(new LocaleChangeMessage());
            }));
        }

        /// <summary>
        /// Disables or hides menu items according to the menu configuration for the current company and user.
        /// </summary>
        private void UpdateMenuStatusBasedOnCompanyOrUserType()
        {
            // Applies the configured menu rules for the current user and company. Items the last
            // pass changed are restored first, then each condition group is tested, matches add
            // names to the two lists, hidden names are disabled too, names are resolved to real
            // items and the lists kept for the next pass.
            try
            {
                if (disableMenuList != null && disableMenuList.Count > 0)
                {
                    // true here re-enables, and below re-shows, what the last pass changed; each
                    // list is cleared so this pass starts empty.
                    ChangeMenuItemsState(disableMenuList, true);
                    disableMenuList.Clear();
                }

                if (hideMenuList != null && hideMenuList.Count > 0)
                {
                    ChangeMenuItemsVisibilityStatus(hideMenuList, true);
                    hideMenuList.Clear();
                }

                // Each key is a set of condition groups, each a numbered list of one-entry
                // conditions, and each value maps menu names to a status; a group passes when all
                // its conditions hold, and every passing group applies the value.
                QBOConfigurationManager configurationManager = new QBOConfigurationManager();
                Dictionary<Dictionary<int, List<Dictionary<string, string>>>, Dictionary<string, string>> menuConfigDictionary = configurationManager.GetMenuConfigDictionary();
                if (menuConfigDictionary == null || menuConfigDictionary.Count <= 0)
                {
                    return;
                }

                foreach (KeyValuePair<Dictionary<int, List<Dictionary<string, string>>>, Dictionary<string, string>> menuConfig in menuConfigDictionary)
                {
                    foreach (KeyValuePair<int, List<Dictionary<string, string>>> conditionGroup in menuConfig.Key)
                    {
                        // conditionMet is shared by the conditions of one group; the first false
                        // one ends the group.
                        bool conditionMet = false;
                        foreach (Dictionary<string, string> condition in conditionGroup.Value)
                        {
                            // Each condition is a one-entry dictionary. A leading ~ on the value
                            // negates it and is stripped. Example: {roleType: ~Admin} with
                            // RoleType Standard does not match, so the negated condition is met.
                            string conditionKey = condition.Keys.ElementAt(0);
                            string conditionValue = condition.Values.ElementAt(0);
                            string currentValue = string.Empty;
                            bool isNegated = condition.Values.ElementAt(0).StartsWith("~");
                            if (isNegated)
                            {
                                conditionValue = conditionValue.Substring(1);
                            }

                            // Known string keys read the current role or SKU value; any other key
                            // leaves currentValue empty.
                            switch (conditionKey)
                            {
                                case "roleType":
                                    currentValue = CurrentUserInfo.RoleType;
                                    break;
                                case "mnemonic":
                                    currentValue = CurrentCompanyInfo.SkuMnemonic;
                                    break;
                                case "id":
                                    currentValue = CurrentCompanyInfo.SkuId.ToString();
                                    break;
                                case "name":
                                    currentValue = CurrentCompanyInfo.SkuName;
                                    break;
                            }

                            // An empty current value means the key is not one of the string
                            // properties, so the key is tried as a boolean flag. Here only "false"
                            // or "0" negate, and a negated flag condition is met when the flag is off.
                            if (!string.IsNullOrEmpty(currentValue))
                            {
                                // Equal values meet the condition unless negated. Example:
                                // {mnemonic: X} with SkuMnemonic X is met, while {mnemonic: ~X}
                                // with X is not.
                                conditionMet = conditionValue.Equals(currentValue) ? !isNegated : isNegated;
                            }
                            else
                            {
                                bool isFlagCondition = true;
                                // For flags only a value of false or 0 negates; a ~ prefix does
                                // not. Example: {IsPayrollSku: false} is met for a non-payroll
                                // company, while {IsPayrollSku: true} needs a payroll one.
                                isNegated = condition.Values.ElementAt(0).Equals("false") || condition.Values.ElementAt(0).Equals("0");
                                switch (conditionKey)
                                {
                                    case "IsAdmin":
                                        conditionMet = CurrentUserInfo.IsAdmin != isNegated;
                                        break;
                                    case "IsMasterAdmin":
                                        conditionMet = CurrentUserInfo.IsMasterAdmin != isNegated;
                                        break;
                                    case "IsAccountantSku":
                                        conditionMet = CurrentCompanyInfo.IsAccountantSku != isNegated;
                                        break;
                                    case "IsBasicSku":
                                        conditionMet = CurrentCompanyInfo.IsBasicSku != isNegated;
                                        break;
                                    case "IsClassicMigrator":
                                        conditionMet = CurrentCompanyInfo.IsClassicMigrator != isNegated;
                                        break;
                                    case "IsEligibleForDesktopImport":
                                        conditionMet = CurrentCompanyInfo.IsEligibleForDesktopImport != isNegated;
                                        break;
                                    case "IsGlobalCompany":
                                        conditionMet = CurrentCompanyInfo.IsGlobalCompany != isNegated;
                                        break;
                                    case "IsPayrollSku":
                                        conditionMet = CurrentCompanyInfo.IsPayrollSku != isNegated;
                                        break;
                                    case "IsPlusSku":
                                        conditionMet = CurrentCompanyInfo.IsPlusSku != isNegated;
                                        break;
                                    case "IsQBOLiteSku":
                                        conditionMet = CurrentCompanyInfo.IsQBOLiteSku != isNegated;
                                        break;
                                    case "IsSimpleStartSku":
                                        conditionMet = CurrentCompanyInfo.IsSimpleStartSku != isNegated;
                                        break;
                                    default:
                                        isFlagCondition = false;
                                        break;
                                }

                                if (!isFlagCondition)
                                {
                                    // Keys that are neither string nor flag keys fail, except
                                    // permissions, whose value names a permission and a required
                                    // value joined by ~~, negatable with a leading ~.
                                    Dictionary<string, string> permissions = null;
                                    isNegated = condition.Values.ElementAt(0).StartsWith("~");
                                    if (conditionKey == "permissions")
                                    {
                                        permissions = CurrentUserInfo.Permissions;
                                    }
                                    else
                                    {
                                        conditionMet = false;
                                    }

                                    if (permissions != null)
                                    {
                                        // "~~".ToArray() is a char array of two tildes, so Split
                                        // cuts at every tilde and RemoveEmptyEntries drops the
                                        // empty piece between them. Example: Sales~~Full gives
                                        // [Sales, Full], met when the user's Sales permission
                                        // equals Full.
                                        string[] permissionParts = conditionValue.Split("~~".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                                        if (permissionParts.Length == 2 && permissions.ContainsKey(permissionParts[0]))
                                        {
                                            conditionMet = permissionParts[1].Equals(permissions[permissionParts[0]]) ? !isNegated : isNegated;
                                        }
                                    }
                                }
                            }

                            if (!conditionMet)
                            {
                                break;
                            }
                        }

                        if (conditionMet)
                        {
                            // Each passing group adds its menus; the lists skip duplicates, so a
                            // name matched by two groups is listed once.
                            ApplyMenuStatusUpdate(menuConfig.Value, disableMenuList, hideMenuList);
                        }
                    }
                }

                // Every hidden name is added to the disable list too.
                if (hideMenuList.Count > 0)
                {
                    foreach (string hiddenMenu in hideMenuList)
                    {
                        if (!disableMenuList.Contains(hiddenMenu))
                        {
                            disableMenuList.Add(hiddenMenu);
                        }
                    }
                }

                if (disableMenuList.Count > 0)
                {
                    // Disabling acts on items: a top-level menu name expands to its children.
                    // Hiding acts at parent level, so a top-level name is hidden whole. The
                    // resolved lists replace the fields for the next restore.
                    disableMenuList = GetMenuItemsToChangeStatus(disableMenuList, false);
                    ChangeMenuItemsState(disableMenuList, false);
                }

                if (hideMenuList.Count > 0)
                {
                    hideMenuList = GetMenuItemsToChangeStatus(hideMenuList, true);
                    ChangeMenuItemsVisibilityStatus(hideMenuList, false);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager");
            }
        }

        /// <summary>
        /// Resolves the configured menu entries to the names of the menu items whose status has to change.
        /// </summary>
        /// <param name="statusChangeMenuList"></param>
        /// <param name="applyAtParentMenuLevel"></param>
        /// <returns></returns>
        private List<string> GetMenuItemsToChangeStatus(List<string> statusChangeMenuList, bool applyAtParentMenuLevel)
        {
            // Turns configured entries into concrete item names. Parent~~Child entries collect,
            // per parent, children to keep, and every other child of that parent is added. A plain
            // top-level name is added itself at parent level or replaced by its children
            // otherwise; any other name is added as given.
            List<string> menuItemsToChange = new List<string>();
            List<MenuItem> menuItems = _menuManager.GetMenuItems();
            Dictionary<string, List<string>> subMenuEntries = new Dictionary<string, List<string>>();

            foreach (string menuEntry in statusChangeMenuList)
            {
                if (menuEntry.Contains("~~"))
                {
                    string[] menuParts = menuEntry.Split("~~".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (menuParts.Length == 2)
                    {
                        // Children listed for one parent merge into a single keep list. Example:
                        // File~~Save and File~~Print keep Save and Print and add every other child
                        // of File.
                        if (subMenuEntries.Keys.Contains(menuParts[0]))
                        {
                            List<string> subMenus = subMenuEntries[menuParts[0]];
                            if (!subMenus.Contains(menuParts[1]))
                            {
                                subMenus.Add(menuParts[1]);
                                subMenuEntries[menuParts[0]] = subMenus;
                            }
                        }
                        else
                        {
                            List<string> subMenus = new List<string>();
                            subMenus.Add(menuParts[1]);
                            subMenuEntries[menuParts[0]] = subMenus;
                        }
                    }
                }
                else
                {
                    if (menuItems.Any(item => item.Name.Equals(menuEntry)))
                    {
                        if (applyAtParentMenuLevel)
                        {
                            menuItemsToChange.Add(menuEntry);
                        }
                        else
                        {
                            MenuItem parentMenu = menuItems.Where(item => item.Name.Equals(menuEntry)).FirstOrDefault();
                            if (parentMenu != null)
                            {
                                // Only children whose runtime type name is exactly MenuItem are
                                // taken, so separators are skipped.
                                foreach (object child in parentMenu.Items)
                                {
                                    if (child.GetType().Name.Equals("MenuItem") && !menuItemsToChange.Contains(((MenuItem)child).Name))
                                    {
                                        menuItemsToChange.Add(((MenuItem)child).Name);
                                    }
                                }

                                // continue keeps the parent's own name off the list once it has
                                // been expanded.
                                continue;
                            }
                        }
                    }

                    if (!menuItemsToChange.Contains(menuEntry))
                    {
                        menuItemsToChange.Add(menuEntry);
                    }
                }
            }

            if (subMenuEntries.Count != 0)
            {
                foreach (KeyValuePair<string, List<string>> entry in subMenuEntries)
                {
                    // A parent not found among the top-level items adds nothing.
                    MenuItem parentMenu = menuItems.Where(item => item.Name.Equals(entry.Key)).FirstOrDefault();
                    if (parentMenu != null)
                    {
                        foreach (object child in parentMenu.Items)
                        {
                            if (child.GetType().Name.Equals("MenuItem"))
                            {
                                string childName = ((MenuItem)child).Name;
                                if (!entry.Value.Contains(childName) && !menuItemsToChange.Contains(childName))
                                {
                                    menuItemsToChange.Add(childName);
                                }
                            }
                        }
                    }
                }
            }

            return menuItemsToChange;
        }

        /// <summary>
        /// Adds the menu entries of a matched configuration to the disable and hide lists.
        /// </summary>
        /// <param name="menuConfig"></param>
        /// <param name="disableMenuList"></param>
        /// <param name="hideMenuList"></param>
        private void ApplyMenuStatusUpdate(Dictionary<string, string> menuConfig, List<string> disableMenuList, List<string> hideMenuList)
        {
            // Sorts a matched rule's menus into the two lists. A plain disable or hide takes the
            // last ~~ part of the key, so File~~Save adds Save. A status with one leading
            // character, such as ~disable, keeps the whole key only when it contains ~~, so
            // GetMenuItemsToChangeStatus later applies it to the parent's other children.
            if (menuConfig != null && menuConfig.Count > 0)
            {
                foreach (KeyValuePair<string, string> menuStatus in menuConfig)
                {
                    if (menuStatus.Value.Equals("disable"))
                    {
                        string[] menuParts = menuStatus.Key.Split("~~".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                        string menuName = menuParts[menuParts.Length - 1];
                        if (!disableMenuList.Contains(menuName))
                        {
                            disableMenuList.Add(menuName);
                        }
                    }
                    else if (menuStatus.Value.Substring(1).Equals("disable"))
                    {
                        string menuName = menuStatus.Key;
                        if (menuName.Contains("~~") && !disableMenuList.Contains(menuName))
                        {
                            disableMenuList.Add(menuName);
                        }
                    }
                    else if (menuStatus.Value.Equals("hide"))
                    {
                        string[] menuParts = menuStatus.Key.Split("~~".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                        string menuName = menuParts[menuParts.Length - 1];
                        if (!hideMenuList.Contains(menuName))
                        {
                            hideMenuList.Add(menuName);
                        }
                    }
                    else if (menuStatus.Value.Substring(1).Equals("hide"))
                    {
                        string menuName = menuStatus.Key;
                        if (menuName.Contains("~~") && !hideMenuList.Contains(menuName))
                        {
                            hideMenuList.Add(menuName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Launches the QB Login page.
        /// </summary>
        /// <param name="uri"></param>
        public void LaunchQBLoginPage(Uri uri)
        {
            // The login page loads only with a login window and an OAuth2 client that is not still
            // Activating; the sizes passed are the header height and window height and width, cast
            // to whole numbers.
            if ((_loginWindow != null) && (mAuthorizationClient != null) && (mAuthorizationClient.AuthorizationState != AuthorizationState.Activating))
            {
                int HeaderHeight = 0;
                int LoginContentHeight = 0;
                int LoginContentWidth = 0;

                if(_loginWindow != null)
                {
                    HeaderHeight = (int)((LoginScreen)_loginWindow).Header.Height;
                    LoginContentHeight = (int)((LoginScreen)_loginWindow).Height;
                    LoginContentWidth = (int)((LoginScreen)_loginWindow).Width; 
                }

                this._cefLaunch.LaunchBrowserInLoginWindowWithUri(_loginWindow as Window, uri, HeaderHeight, LoginContentHeight, LoginContentWidth);
            }
        }

        private void ActivationCompleted(object sender, ActivationCompletedEventArgs e)
        {
        }

        private void CreateClientOAuth2()
        {
            // A new client is created on every call; activation starts only when it reports
            // Activating, and SignInCompleted receives the sign-in result.
            mAuthorizationClient = AuthorizationClientFactory.CreateAuthorizationClient();
            mAuthorizationClient.ActivationCompleted += this.ActivationCompleted;
            mAuthorizationClient.SignInCompleted += SignInCompleted;
            if(mAuthorizationClient.AuthorizationState == AuthorizationState.Activating)
            {                
                mAuthorizationClient.Activate();                
            }          
        }

        private Uri GetSignInUriOAuth2()
        {
            // The QboEnvironment setting is trimmed and upper-cased, default PROD, to pick the
            // URLConfig key; example: " qa " selects QBO_LOGIN_URL_QA. A %@ in the configured URL
            // is replaced, a missing URL falls back to the built-in one, and without a client the
            // result is null.
            string environment = "";
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["QboEnvironment"]))
            {
                environment = ConfigurationManager.AppSettings["QboEnvironment"].Trim().ToUpper();
            }
            if (string.IsNullOrEmpty(environment))
            {
                environment = "PROD";
            }
            var webSignInString = URLConfig.GetUrl("QBO_LOGIN_URL_" + environment);
            if ((webSignInString != null) && (webSignInString.Contains("%@")))
            {
                webSignInString = webSignInString.Replace("%@", "YOUR_OFFERING_ID");
            }
            if (String.IsNullOrEmpty(webSignInString))
            {
                webSignInString = "https://downloads.signin.example/static/login/SignIn.html?offering_env=prod&offering_id=YOUR_OFFERING_ID";
            }
            var webSignInUri = new Uri(webSignInString);
            var redirectUri = new Uri(sOAuth2RedirectUriText);
            Uri uri = null;
            if (mAuthorizationClient != null)
            {
                uri = mAuthorizationClient.CreateWebSignInRequest(webSignInUri, redirectUri, null, null);
            }
            return uri;
        }

        private void SignInCompleted(object sender, SignInCompletedEventArgs e)
        {
            // A sign-in error is reported with the unknown-error message key and the login browser
            // is resized; nothing is stored.
            if (e.Error != null)
            {
                ExceptionHandlerQBView.HandleQBViewException(e.Error, "WindowManager");

                SignInMessage signInMsg = new SignInMessage(null);
                signInMsg.MessageData = "StrErrorUnknownErrorMessage";
                this._messageProvider.Notify(signInMsg);
                this.HideLoginPageBrowser();
                return;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _messageProvider.Notify(new SignInMessage());
                });
            }
            // The user name is read from a fresh client from the factory, stored in UserInfo when
            // non-empty, and persisted by UpdateLoginUserInfo only if it differs from the last
            // logged-in name.
            string userName = AuthorizationClientFactory.CreateAuthorizationClient().Username;
            if (!string.IsNullOrEmpty(userName))
            {
                UserInfo.SetUserName(userName);
            }
            UpdateLoginUserInfo();
        }

        private void HideLoginPageBrowser()
        {
            // Hides nothing itself: it resizes the login browser through the CEF launcher and
            // focuses the login window on that window's dispatcher.
            if (_loginWindow != null)
            {
                ((LoginScreen)this._loginWindow).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (_cefLaunch != null)
                    {
                        _cefLaunch.ResizeLoginBrowser(_loginWindow as LoginScreen);
                        _loginWindow.Focus();
                    }
                }));
            }
        }

        private void LaunchRehydrationBrowser()
        {
            // The hydration window is made on first use; the browser then loads the homepage with
            // hydration=true on that window's dispatcher. The local theUrl hides the
            // advance-window field of the same name.
            if (rehydrationWindow == null)
            {
                LaunchRehydrationWindow();
            }
            string theUrl = UserInfo.GetBaseUriWithoutClusterInfo() + "/app/homepage?hydration=true";

            ((RehydrationWindow)rehydrationWindow).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
            {
                this._cefLaunch.LaunchBrowserForHydrationWindow(rehydrationWindow as RehydrationWindow, theUrl);
            }));
        }

        private void LaunchRehydrationWindow()
        {
            Application.Current.Dispatcher.Invoke(
                  new System.Action(() =>
                  {

                      // Borderless and minimized, shown once and hidden at once, so the window
                      // exists for the browser without being seen.
                      rehydrationWindow = _uiFactory.Create<IRehydrationWindow>();

                      ((RehydrationWindow)rehydrationWindow).WindowStyle = WindowStyle.None;
                      ((RehydrationWindow)rehydrationWindow).WindowState = WindowState.Minimized;
                      rehydrationWindow.Show();
                      rehydrationWindow.Hide();
                  }));
        }


        /// <summary>
        /// Closes the hydration window on its dispatcher and clears the open flag, so the next
        /// page-ready message can start hydration again; with no window, the flag is left as it is.
        /// </summary>
        private void DisposeRehydrationWindow()
        {
            if (rehydrationWindow != null)
            {
                ((RehydrationWindow)rehydrationWindow).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        if (rehydrationWindow != null)
                        {
                            rehydrationWindow.Close();
                            rehydrationWindow = null;
                        }
                    }));

                isRehydrationWindowOpen = false;
            }
        }

        /// <summary>
        /// Handles the event that's triggered after window is resized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChildWindowResize(object sender, SizeChangedEventArgs e)
        {
            // Child browsers follow their window size; false marks them as not the main shell.
            Window window = (Window)sender;
            _cefLaunch.ResizeBrowser(window,false);
            
        }
        /// <summary>
        /// Handles the events after the child window is actually closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChildWindowClosed(object sender, EventArgs e)
        {
            // Runs after a child window closes: it unsubscribes, removes the window from _windows,
            // which the close and switch waits poll, and releases its browser in the CEF launcher.
            ChildWindow childWindow = (ChildWindow)sender;
            childWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
            {
                childWindow.Closed -= this.OnChildWindowClosed;
            }));
            this._windows.Remove((IWindow)sender);
            if (childWindow != null)
            {
                _cefLaunch.Remove(childWindow);
            }
        }

        /// <summary>
        /// Handles a child window that is about to close; keeps it open while its page has unsaved changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChildWindowClosing(object sender, CancelEventArgs e)
        {
            // Hidden windows, such as advance windows, are forced not dirty so they never block a
            // close. A fully loaded window with unsaved changes cancels the close, is restored and
            // focused and the page is asked through the CEF launcher; otherwise the keyboard hook
            // is removed.
            IWindow window = (IWindow)sender;
            ChildWindowViewModel childContext = (ChildWindowViewModel)window.DataContext;
            if (window.Visibility != Visibility.Visible)
            {
                childContext.IsDirty = false;
            }

            if (childContext != null)
            {
                childContext.IsClosing = true;
            }

            if (childContext != null && childContext.IsWindowFullyLoaded)
            {
                if (childContext.IsDirty)
                {
                    e.Cancel = true;
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }

                        window.Focus();
                        _cefLaunch.IsPageDirty((ChildWindow)window);
                    }));
                    return;
                }

                e.Cancel = false;
                Window closingWindow = sender as Window;
                if (closingWindow == null)
                {
                    return;
                }

                HwndSource hwndSource = PresentationSource.FromVisual(closingWindow) as HwndSource;
                if (hwndSource != null)
                {
                    hwndSource.RemoveHook(this.WndProc);
                }
            }
        }

        /// <summary>
        /// Handler to event that triggers a need for window close.
        /// </summary>
        /// <param name="msg"></param>
        private void CloseMainWindowHandler(CloseMainWindowMessage msg)
        {
            // Full close and restart wait for the database queue, then close the shell or, without
            // one, the login window. Sign-out and leaving realm selection mark isSignOut and close
            // likewise. CompanySwitch changes realm in place without closing.
            if (CloseMainWindowMessage.EventMessage.CloseAppCompletely.Equals(msg.MessageData) ||
                CloseMainWindowMessage.EventMessage.RESTART_CONTROLLER.Equals(msg.MessageData))
            {
                if (CloseMainWindowMessage.EventMessage.RESTART_CONTROLLER.Equals(msg.MessageData) && Application.Current != null)
                {
                    // OnExit starts the client again, as after Restart now for an update.
                    Application.Current.Properties.Add("isRestart", true);
                }

                this.WaitTillTasksCompletion();

                if (_parent != null)
                {
                    this._parent.Close();
                }
                else
                {
                    this.ForceCloseLoginWindow();
                }
                
            }
            else if (CloseMainWindowMessage.EventMessage.SignOut.Equals(msg.MessageData) ||
                     CloseMainWindowMessage.EventMessage.FromRealmSelectionScreen.Equals(msg.MessageData))
            {
                // Reset so the next shell gets menu and toolbar attached again by
                // MainWindowLoadedHandler.
                _mainWindowLoaded = false;

                if (UserInfo.IsStaySignedInRequested)
                {
                    this.logService.Info("WindowManager::CloseMainWindowHandler(), Stay Sign In is removed for the user");
                }

                if (Application.Current != null)
                {
                    // OnMainShellClosing reads this marker and, for a stay-signed-in user, queues
                    // deletion of the stored sign-in data and waits for the queue.
                    Application.Current.Properties.Add("isSignOut", true);
                }

                if (_parent != null)
                {
                    this._parent.Close();
                }
                else
                {
                    this.ForceCloseLoginWindow();
                }
            }
            else if (CloseMainWindowMessage.EventMessage.CompanySwitch.Equals(msg.MessageData))
            {
                if (_cefLaunch != null)
                {
                    // msg.Message is a List<string> holding the base URL then the realm id; the
                    // hydration browser is released and its window closed before the switch.
                    _cefLaunch.Remove(rehydrationWindow);
                }

                DisposeRehydrationWindow();

                if (_cefLaunch != null)
                {
                    _cefLaunch.SwitchCompany(((List<string>)msg.Message)[0], ((List<string>)msg.Message)[1],null);
                    MenuUpdateMessage companySelectedMsg = new MenuUpdateMessage("CompanySelectionChanged", ((List<string>)msg.Message)[1]);
                    _messageProvider.Notify(companySelectedMsg);

                    // Notify menu items are unavailable.
                    QBOTrowserActionMessage qBOTrowserActionMessage = new QBOTrowserActionMessage();
                    // The four form menu items are disabled exactly as a DISABLE action from the
                    // page would.
                    qBOTrowserActionMessage.menuAction = QBOTrowserActionMessage.MenuAction.DISABLE;
                    PerformMenuChangesOnTrowserAction(qBOTrowserActionMessage);
                    
                }
            }
        }

        /// <summary>
        /// Closes all the child windows.
        /// </summary>
        /// <returns>Windows collection</returns>
        private ObservableCollection<IWindow> CloseAllChildWindows()
        {
            //
            // Copy the window collection to another collection
            // and iterate on it since the main collection will 
            // get modified as windows are closed.
            //
            ObservableCollection<IWindow> copyWindows = new ObservableCollection<IWindow>(this._windows);
            // Each window closes on its own dispatcher; a dirty one can cancel in
            // OnChildWindowClosing and stay in _windows.
            foreach (IWindow window in copyWindows)
            {
                ((Window)window).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    window.Close();
                }));
            }

            // Returning the copy window collection is a workaround to a 
            // known problem where the window manager only know about 
            // few windows. There can still be windows that are opened
            // but are not listed in the list for some reason.
            return copyWindows;
        }

        /// <summary>
        /// Close web view.
        /// </summary>
        private void DisposeWebView()
        {
            // The web view is closed and forgotten on its own dispatcher; a later call finds null
            // and does nothing.
            if (this._webViewWindow != null)
            {
                this._webViewWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                    () =>
                    {
                        if (this._webViewWindow != null)
                        {
                            this._webViewWindow.Close();
                            this._webViewWindow = null;
                        }
                    }));
            }
        }

        private void ToolbarForwardButtonClickedHandler(ToolbarForwardButtonClickedMessage msg)
        {
            // Navigation requests are dropped when no CEF launcher exists.
            if (_cefLaunch != null)
            {
                _cefLaunch.Forward();
            }
        }

        private void ToolbarBackButtonClickedHandler(ToolbarBackButtonClickedMessage msg)
        {
            if (_cefLaunch != null)
            {
                _cefLaunch.Back();
            }
        }

        private void ToolbarRefreshButtonClickedHandler(RefreshButtonClickedMessage msg)
        {
            // Modifier keys are read from the keyboard state when the message is handled and
            // passed to Refresh as three flags.
            if (_cefLaunch != null)
            {
                // If Hold Down shift key next to Alt+Left arrow/ Refresh click / Ctrl+R click(full page refresh)

                bool isHoldShiftKeyPressed = false;
                bool isCtrlRPressed = false;
                // Handle the CTRL + R here itself to optimize the refresh
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    if (!System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.R))
                    {
                        isCtrlRPressed = true;
                    }                    
                }

                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                {                   
                    isHoldShiftKeyPressed = true;
                }
                bool isAltKeyPressed = false;
                if(System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt)|| System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt))
                {
                    isAltKeyPressed = true;
                }
                _cefLaunch.Refresh(isHoldShiftKeyPressed, isCtrlRPressed, isAltKeyPressed);
               
            }
        }

        private void GlobalActionHandler(GlobalActionMessage msg)
        {
            if (_cefLaunch != null)
            {
                _cefLaunch.HandleGlobalActionMessage(msg);
            }
        }

        /// <summary>
        /// Keyboard hook for the shell and child windows: on WM_KEYDOWN it builds a modifier string
        /// in the fixed order Control, Alt, Shift, Windows, turns the key into text, maps some
        /// special keys and runs the matching command. It always returns zero.
        /// </summary>
        [AllowReversePInvokeCalls]
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int WM_KEYDOWN = 0x100;
            int VK_CONTROL = 0x11;

            string modifier = string.Empty;

            if (msg != WM_KEYDOWN)
                return IntPtr.Zero;

            string modifierKey = "Control";
            // KeyStates.Down is bit 1 of GetKeyStates, so & 1 tests whether the key is held;
            // either the left or the right key counts.
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.LeftCtrl) & 1) || 0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.RightCtrl) & 1))
            {
                modifier = AddModifier(modifier, modifierKey);
            }
            else
            {
                // The string starts empty on each call, so removal only matters after an earlier
                // add; example: RemoveFromModifier("Control,Alt", "Alt") gives "Control".
                modifier = RemoveFromModifier(modifier, modifierKey);
            }

            modifierKey = "Alt";
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.LeftAlt) & 1) || 0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.RightAlt) & 1))
            {
                modifier = AddModifier(modifier, modifierKey);
            }
            else
            {
                modifier = RemoveFromModifier(modifier, modifierKey);
            }

            modifierKey = "Shift";
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.LeftShift) & 1) || 0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.RightShift) & 1))
            {
                modifier = AddModifier(modifier, modifierKey);
            }
            else
            {
                modifier = RemoveFromModifier(modifier, modifierKey);
            }

            modifierKey = "Windows";
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.LWin) & 1) || 0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.RWin) & 1))
            {
                modifier = AddModifier(modifier, modifierKey);
            }
            else
            {
                modifier = RemoveFromModifier(modifier, modifierKey);
            }
            // CheckAndHandleShortcutKey compares the whole string, so order must be fixed;
            // example: Control and Shift held give "Control,Shift".
            modifier = ReorderModifierPatterns(modifier);

            string key;
            // wParam is the virtual-key code, which for letters and digits equals the uppercase
            // character, so the S key yields "S". When wParam is VK_CONTROL and lParam differs,
            // lParam is used as the character instead.
            key = ((char)(int)wParam).ToString();
            if ((int)wParam == VK_CONTROL && (int)lParam != VK_CONTROL)
            {
                key = ((char)(int)lParam).ToString();
            }

            GetKeyModifierForNonCharKeys(ref modifier, ref key);

            // A matched shortcut sets handled, so WPF does not process this key message further.
            if (CheckAndHandleShortcutKey(key, modifier))
                handled = true;

            // Control+Alt with Oem2 held opens the product information dialog; this check runs
            // even when a shortcut matched.
            if (modifier.Equals("Control,Alt"))
            {
                if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.Oem2) & 1))
                {
                    ShowProductInfoDialog();
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Replaces the key for non-character keys, checking in fixed order and stopping at the
        /// first held key. F3 and F5 without modifiers become Control+F and Control+R, and Escape
        /// without modifiers outside the main shell becomes Alt+F4, so they reach the same
        /// commands.
        /// </summary>
        private void GetKeyModifierForNonCharKeys(ref string modifier, ref string key)
        {
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.F11) & 1))
            {
                key = "F11";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.F1) & 1))
            {
                key = "F1";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.F2) & 1))
            {
                key = "F2";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.F3) & 1) && string.IsNullOrEmpty(modifier))
            {
                key = "F";
                modifier = "Control";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.F4) & 1))
            {
                key = "F4";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.F5) & 1) && string.IsNullOrEmpty(modifier))
            {
                key = "R";
                modifier = "Control";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.OemPlus) & 1))
            {
                key = "OemPlus";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.OemMinus) & 1))
            {
                key = "OemMinus";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.D0) & 1))
            {
                key = "D0";
                return;
            }
            if (0 < ((byte)System.Windows.Input.Keyboard.GetKeyStates(Key.Escape) & 1) && string.IsNullOrEmpty(modifier) && !_cefLaunch.IsMainShellActive())
            {
                key = "F4";
                modifier = "Alt";
            }
        }

        /// <summary>
        /// One modifier is returned as is; several are rebuilt in the order Control, Alt, Shift,
        /// Windows. Example: "Shift,Control" becomes "Control,Shift".
        /// </summary>
        private string ReorderModifierPatterns(string modifier)
        {
            if (!modifier.Contains(","))
            {
                return modifier;
            }
            else
            {
                string reorderedModifier = string.Empty;
                if (modifier.Contains("Control"))
                {
                    reorderedModifier = "Control";
                }

                if (modifier.Contains("Alt"))
                {
                    if (string.IsNullOrEmpty(reorderedModifier))
                    {
                        reorderedModifier = "Alt";
                    }
                    else
                    {
                        reorderedModifier += (",Alt");
                    }
                }
                if (modifier.Contains("Shift"))
                {
                    if (string.IsNullOrEmpty(reorderedModifier))
                    {
                        reorderedModifier = "Shift";
                    }
                    else
                    {
                        reorderedModifier += (",Shift");
                    }
                }
                if (modifier.Contains("Windows"))
                {
                    if (string.IsNullOrEmpty(reorderedModifier))
                    {
                        reorderedModifier = "Windows";
                    }
                    else
                    {
                        reorderedModifier += (",Windows");
                    }
                }

                return reorderedModifier;
            }
        }

        /// <summary>
        /// Appends with a comma; example: ("Control", "Alt") gives "Control,Alt", while an empty
        /// start gives just the key.
        /// </summary>
        private static string AddModifier(string modifier, string modifierKey)
        {
            if (string.IsNullOrEmpty(modifier))
            {
                modifier = modifierKey;
            }
            else
            {
                modifier = modifier + "," + modifierKey;
            }

            return modifier;
        }

        /// <summary>
        /// Deletes the first occurrence and repairs commas; example: ("Control,Alt,Shift", "Alt")
        /// leaves "Control,,Shift", which becomes "Control,Shift".
        /// </summary>
        private static string RemoveFromModifier(string modifier, string modifierKey)
        {
            if (!string.IsNullOrEmpty(modifier))
            {
                if (modifier.Contains(modifierKey))
                {
                    modifier = modifier.Remove(modifier.IndexOf(modifierKey), modifierKey.Length);

                    if (modifier.StartsWith(","))
                    {
                        modifier = modifier.Remove(0, 1);
                    }
                    else if (modifier.EndsWith(","))
                    {
                        modifier = modifier.Remove(modifier.Length - 1, 1);
                    }

                    modifier = modifier.Replace(",,", ",");
                }
            }

            return modifier;
        }

        private bool CheckAndHandleShortcutKey(string key, string modifier)
        {
            // Scans every registered command and runs the first whose key and full modifier string
            // both match, through HandleQBCommandExecuted when the main shell is active and
            // HandleCommand otherwise; no match returns false.
            foreach (string commandName in QBCommandCentral.Instance.DictQBMenuItemCommands.Keys)
            {
                if (QBCommandCentral.Instance.DictQBMenuItemCommands[commandName].QBKey == key && QBCommandCentral.Instance.DictQBMenuItemCommands[commandName].QBModifierKey == modifier)
                {
                    // Special case to handle the close command as in other senarios also it will be executed, creating a inconsistency
                    // toolbar doesnt need to get updated for this command
                    if (commandName.Equals("exitfenrivex"))
                    {
                        bool isEventHandled = _cefLaunch.ExitFenriVex();
                        // If the launcher's exit call returns false, the shortcut counts as
                        // handled and the command is not run.
                        if (!isEventHandled)
                        {
                            return true;
                        }
                    }

                    if (_cefLaunch.IsMainShellActive())
                    {
                        _menuManager.HandleQBCommandExecuted(commandName);
                    }
                    else
                    {
                        _menuManager.HandleCommand(commandName);
                    }
                    return true;
                }
            }

            return false;
        }

        #region Advanced_Window
        /// <summary>
        /// Reads the pages excluded from advance windows from the app config
        /// </summary>
        private void InitializeExcludePages()
        {
            // Reads the comma-separated ExcludeAdvanceWindowPages setting into the static list; a
            // missing or empty setting keeps the current list, and InitializeAdvanceWindows may
            // later replace it from URLConfig.
            try
            {
                string excludePages = ConfigurationManager.AppSettings["ExcludeAdvanceWindowPages"];
                if (!string.IsNullOrEmpty(excludePages))
                {
                    ExcludePageList = excludePages.Split(',').ToList();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_AdvanceWindowManager");
            }
        }
        /// <summary>
        /// sets the number of Advance windows during initialization
        /// </summary>
        public bool InitializeAdvanceWindows()
        {
            // Builds hidden advance windows unless some are already queued. The exclude list is
            // refreshed from URLConfig when its key exists, then the counts are read and must
            // satisfy starting >= minimum >= 1. Example: 3 and 1 build three windows; 1 and 2
            // build none and return false.
            if (this.advanceWindowQueue.Count > 0)
            {
                return false;
            }

            if (URLConfig.isKeyPresent("QBO_EXCLUDE_ADVANCE_WINDOW_PAGES"))
            {
                try
                {
                    IReadOnlyList<string> lstPages = URLConfig.GetList("QBO_EXCLUDE_ADVANCE_WINDOW_PAGES");
                    if (lstPages != null && lstPages.Count > 0)
                    {
                        ExcludePageList = lstPages.ToList();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "AdvanceWindowManager-InitializeAdvanceWindows");
                }
            }

            // return true if initialization of advance window succeeds
            bool returnFlag = true;

            try
            {
                // read the app config setting
                this.startingAdvanceWindowsCount = this.ReadWindowsCount("StartingAdvanceWindowsCount");
                this.minimumAdvanceWindowsCount = this.ReadWindowsCount("MinimumAdvanceWindowsCount");

                if (this.startingAdvanceWindowsCount > 0 && this.minimumAdvanceWindowsCount > 0 && (this.startingAdvanceWindowsCount - this.minimumAdvanceWindowsCount >= 0))
                {
                    // BeginInvoke queues the creation at background priority and returns at once,
                    // so true means scheduled, not built.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,  new System.Action(() =>
                        {
                            for (int index = 0; index < this.startingAdvanceWindowsCount; index++)
                            {
                                this.CreateHiddenWindow();
                            }
                        }));
                }
                else
                {
                    returnFlag = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "AdvanceWindowManager-InitializeAdvanceWindows");
                returnFlag = false;
            }

            return returnFlag;
        }

        /// <summary>
        /// Create a Hidden window to be availabe throughout the run
        /// </summary>
        private void CreateHiddenWindow()
        {
            try
            {
                // The window joins advanceWindowQueue only later, when AdvanceWindowMessageHandler
                // matches its handle to a load-complete message; until then it sits only in
                // _windows, which the close and switch waits include.
                if (string.IsNullOrEmpty(this.theUrl))
                {
                    this.theUrl = UserInfo.GetBaseUriWithoutClusterInfo() + "/app/customers?advchildwindow=true";
                }
                ChildWindow window = (ChildWindow)_uiFactory.Create<IChildWindow>();
                // pop the window on the screen where QB client was launched
                if (System.Windows.Forms.SystemInformation.MonitorCount > 1)
                {
                    if (window != null && _parent != null)
                    {
                        System.Windows.Forms.Screen currentScreen = ExtentionHelper.GetScreen(_parent as Window);
                        window.WindowStartupLocation = WindowStartupLocation.Manual;
                        window.Top = currentScreen.WorkingArea.Top;
                        window.Left = currentScreen.WorkingArea.Left;
                    }
                }
                // Title is the page name title-cased by the current culture, "Customers".
                window.Title = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(WindowManager.advPageName);
                window.Visibility = Visibility.Collapsed;

                // advance window should not comes in foreground
                // must be assigned here before show function

                window.WindowStyle = System.Windows.WindowStyle.None;
                window.WindowState = System.Windows.WindowState.Minimized;
                window.Closed += this.OnChildWindowClosed;
                window.Closing += this.OnChildWindowClosing;
                window.SizeChanged += this.OnChildWindowResize;
                window.SourceInitialized += this.OnSourceInitialized;
                ChildWindowViewModel childContext = null;
                childContext = (ChildWindowViewModel)window.DataContext; 
                if (childContext != null)
                {
                    childContext.CurrentUrl = theUrl;
                }

                // Should call this show() once before browser launch
                window.Show();

                // Launch CEFGlue web browser in the ChildWindow
                this._cefLaunch.LaunchBrowser(window, this.theUrl, false);

                // Hide the window
                window.Hide();
                this._windows.Add(window);
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_AdvanceWindowManager");
            }
        }

        /// <summary>
        /// Add the Advance window to the queue along 
        /// </summary>
        /// <param name="advChildWindow"></param>
        private void AddAdvanceWindowToQueue(ChildWindow advChildWindow)
        {
            // Advance window should be added after the creation and browser launch of window 
            this.advanceWindowQueue.Enqueue(advChildWindow);
        }

        /// <summary>
        /// create the hidden window(increment) once the queue reaches the minimum
        /// </summary>
        public void CreateIncrementalHiddenWindow()
        {
            // When last window count reaches the minimum limit then only create new window
            // Since the UI creation has to go on UI thread, so for creating windows, use the UI thread again
            try
            {
                // Example: minimum 1 and a queue that just dropped to 0 schedules one new window
                // on the current synchronization context; with one or more queued nothing happens.
                if (this.advanceWindowQueue.Count < this.minimumAdvanceWindowsCount)
                {
                    Task.Factory.StartNew(() => { this.CreateHiddenWindow(); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_AdvanceWindowManager");
            }
        }

        /// <summary>
        /// To handle new request for advance window(eg Reports, Edit screens)
        /// </summary>
        /// <param name="msg"></param>
        public bool HandleNewWindowRequest(ShowChildWindowMessage msg)
        {
            // Shows a queued hidden window for the requested page; each failed check returns false
            // so the caller opens a new window instead. The front window is peeked first and taken
            // only if its browser exists, so a window still without a browser stays queued.
            bool returnFlag = true;

            try
            {
                //Validate the window Queue
                if (!this.IsMessageValid(msg))
                {
                    return false;
                }

                if (!this.CanRouteBeApplied(msg))
                {
                    return false;
                }

                // Defines whether the page is from set of excluded pages to launch in same window
                if (WindowManager.IsExcludePage(msg.Message.ToString()))
                {
                    return false;
                }

                ChildWindow window = (ChildWindow)this.PeekWindowFromQueue();
                if (window == null)
                {
                    return false;
                }
                QBCefBrowser cefBrowser = this._cefLaunch.GetCefBrowserFromWindow(window);
                //Validate the CefBrowser
                if (cefBrowser == null || cefBrowser.CefBrowser == null)
                {
                    return false;
                }

                // Taking a window is followed at once by a refill request, so the queue climbs
                // back to its minimum.
                window = (ChildWindow)this.GetWindowFromQueue();

                this.CreateIncrementalHiddenWindow();

                window.Height = 700;
                window.Width = 1100;
                window.MinWidth = 1000;

                window.WindowStyle = WindowStyle.SingleBorderWindow;
                this._cefLaunch.ResizeBrowser(window, false);

                // A URL containing the preloaded page name needs no navigation, so the browser is
                // only marked as having history. Other pages are routed inside the existing
                // browser and titled from the message or the URL.
                if (!msg.Message.ToString().Contains(WindowManager.advPageName))
                {
                    // Navigate url
                    //Note: window.Title from Message is not used, as page title is required 
                    //Message window title is used from qBOEvent package message, for the favourite screens from main shell.
                    this._cefLaunch.HandleRouteAdvanceWindow(msg.Message.ToString(), window);

                    if (string.IsNullOrEmpty(msg.WindowTitle))
                    {
                        window.Title = QBWindowTitle.Instance.GetQBWindowTitle(msg.Message as string, window.Title);
                    }
                    else
                    {
                        window.Title = msg.WindowTitle;
                    }
                }
                else
                {
                    cefBrowser.HasBrowsingHistory = true;
                }
                // Shown, restored from minimized and activated before the browser host takes
                // focus.
                window.Show();
                window.WindowState = System.Windows.WindowState.Normal;
                window.Activate();
                cefBrowser.CefBrowser.GetHost().SetFocus(true); // added for hitting enter key problem
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_AdvanceWindowManager");
                returnFlag = false;
            }

            return returnFlag;
        }

        private bool IsMessageValid(ShowChildWindowMessage msg)
        {
            if (msg == null || msg.Message == null)
            {
                return false;
            }

            return true;
        }

        private bool CanRouteBeApplied(ShowChildWindowMessage msg)
        {
            // Only URLs containing /app/ can be routed into an advance window; example:
            // "/app/invoice?txnId=1" passes, a URL without that segment does not.
            if (msg != null && msg.Message != null && msg.Message.ToString().Contains("/app/"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the hidden window from Queue
        /// </summary>
        /// <returns></returns>
        private IWindow GetWindowFromQueue()
        {
            // Dequeue and Peek both return null for an empty queue instead of throwing.
            if (this.advanceWindowQueue != null && this.advanceWindowQueue.Count > 0)
            {
                return this.advanceWindowQueue.Dequeue();
            }

            return null;
        }

        /// <summary>
        /// Peek the hidden window in the queue
        /// </summary>
        /// <returns></returns>
        private IWindow PeekWindowFromQueue()
        {
            if (this.advanceWindowQueue != null && this.advanceWindowQueue.Count > 0)
            {
                return this.advanceWindowQueue.Peek();
            }

            return null;
        }

        /// <summary>
        /// read the app config setting
        /// </summary>
        /// <param name="configKey"></param>
        /// <returns></returns>
        private short ReadWindowsCount(string configKey)
        {
            // Reads a short count from app settings: "3" gives 3, a missing or non-numeric value
            // gives 1, and an exception gives 0, which InitializeAdvanceWindows rejects.
            try
            {
                // read the app config setting
                string windowCount = ConfigurationManager.AppSettings[configKey];
                short count = 1;
                bool isValidInput = Int16.TryParse(windowCount, out count);
                if (isValidInput)
                {
                    return count;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_AdvanceWindowManager");
                return 0;
            }
        }

        /// <summary>
        /// Clean the windows in the advance windows queue
        /// </summary>
        private void ClearAdvanceWindowQueue()
        {
            this.advanceWindowQueue.Clear();
        }

        /// <summary>
        /// A URL is excluded when it contains / followed by any non-empty listed name; matching is
        /// by substring, so the entry "report" also matches "/app/reports?x=1".
        /// </summary>
        private static bool IsExcludePage(string theUrl)
        {
            foreach (string excludePageName in WindowManager.ExcludePageList)
            {
                if (!string.IsNullOrEmpty(excludePageName) && theUrl.Contains("/" + excludePageName))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #region DBUpdateManager

        /// <summary>
        /// Tasks are created cold and run strictly one after another. Only a task that lands in an
        /// empty queue starts here; later ones wait for OnTaskCompletion. The first continuation
        /// logs a fault, and the second runs after every task because it follows the first whether
        /// that ran or was cancelled.
        /// </summary>
        private void AddToQueue(Task t)
        {
            // The queue and the count are changed under one lock, here on the UI thread and in
            // OnTaskCompletion on a pool thread.
            lock (this.taskQueue)
            {
                this.taskQueue.Enqueue(t);
                WindowManager.updateTaskCount++;
                if (this.taskQueue.Count == 1)
                {
                    t.ContinueWith(t1 => OnFaultedTask(t1), TaskContinuationOptions.OnlyOnFaulted).ContinueWith(_ => OnTaskCompletion());
                    t.Start();
                }
            }
        }

        /// <summary>
        /// Logs the inner exception's type and the whole aggregate; failures of the logging itself
        /// are reported, not thrown.
        /// </summary>
        private void OnFaultedTask(Task t)
        {
            try
            {
                if (t.Exception != null && t.Exception.InnerException != null)
                {
                    this.logService.Error(string.Concat(new object[]
					{
						"DBUpdateManager::OnFaultedTask(), Task OnFaulted: ",
						t.Exception.InnerException.GetType().Name,
						" have observed an Exception: ",
						t.Exception
					}));
                }
                else
                {
                    this.logService.Error("DBUpdateManager::OnFaultedTask(), Task OnFaulted: Exception is null.");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
            }
        }

        /// <summary>
        /// Removes the finished task from the head, lowers the count and starts the next with the
        /// same continuations, keeping one task running until the queue is empty.
        /// </summary>
        private void OnTaskCompletion()
        {
            try
            {
                lock (this.taskQueue)
                {
                    this.taskQueue.Dequeue();
                    WindowManager.updateTaskCount--;
                    if (this.taskQueue.Count > 0)
                    {
                        Task t = this.taskQueue.ElementAt(0);
                        t.ContinueWith(t1 => OnFaultedTask(t1), TaskContinuationOptions.OnlyOnFaulted).ContinueWith(_ => OnTaskCompletion());
                        t.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                this.logService.Error("DBUpdateManager::OnTaskCompletion - Exception: " + ex);
            }
        }

        /// <summary>
        /// Maps a message name to one queued write or delete; every case returns, so only an
        /// unknown name reaches the log line.
        /// </summary>
        private void UpdateDBMessageHandler(UpdateDBMessage msg)
        {
            if (msg != null)
            {
                string messageName = (string)msg.Message;
                switch (messageName)
                {
                    case "QBOVersion":
                        {
                            this.UpdateQBOVersion();
                            return;
                        }
                    case "LastOpenedRealmID":
                        {
                            this.UpdateLastUsedRealmID();
                            return;
                        }
                    case "UserName":
                        {
                            this.UpdateLoginUserInfo();
                            return;
                        }
                    case "StaySignedInfo":
                        {
                            this.UpdateStaySignedInInfo();
                            return;
                        }
                    case "OpenInNewWindowPreference":
                        {
                            this.UpdateOpenInNewWindowPreference();
                            return;
                        }
                    case "EncKey":
                        {
                            this.UpdateEncKey();
                            return;
                        }
                    case "DeleteStaySignedInRelatedData":
                        {
                            this.DeleteStaySignedInRelatedData();
                            return;
                        }
                }
                this.logService.Info("WindowManager::UpdateDBMessageHandler(): Unknown DB Update Message with message name :" + messageName);
            }
        }

        /// <summary>
        /// Insert, update and delete are each queued as one task; a null message or model is only
        /// logged.
        /// </summary>
        private void FavoritesDBMessageHandler(FavoritesDBMessage msg)
        {
            if (msg != null && msg.Model != null)
            {
                switch (msg.actionRequest)
                {
                    case Common.Messages.FavoritesDBMessage.Action.INSERT:
                        {
                            this.InsertNewFavorite((FavoritesModel)msg.Model);
                            break;
                        }
                    case Common.Messages.FavoritesDBMessage.Action.UPDATE:
                        {
                            this.UpdateFavorite((FavoritesModel)msg.Model);
                            break;
                        }
                    case Common.Messages.FavoritesDBMessage.Action.DELETE:
                        {
                            this.DeleteFavorite((FavoritesModel)msg.Model);
                            break;
                        }
                    default:
                        {
                            this.logService.Info("WindowManager::FavoritesDBMessageHandler(): Unknown Action for Favorite DB Message");
                            break;
                        }
                }
                return;
            }
            this.logService.Info("WindowManager::FavoritesDBMessageHandler(): Invalid Message Object received for Favorite DB Message");
        }

        /// <summary>
        /// Queued only when model and service both exist; a service error is caught inside the
        /// task, so the queue keeps moving.
        /// </summary>
        private void InsertNewFavorite(FavoritesModel favoritesModel)
        {
            if (favoritesModel != null)
            {
                if (this.FavoritesService != null)
                {
                    Task t = new Task(delegate
                    {
                        try
                        {
                            this.FavoritesService.InsertFavorite(favoritesModel);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                        }
                    });
                    this.AddToQueue(t);
                }
            }
        }

        private void UpdateFavorite(FavoritesModel favoritesModel)
        {
            if (favoritesModel != null)
            {
                if (this.FavoritesService != null)
                {
                    Task t = new Task(delegate
                    {
                        try
                        {
                            this.FavoritesService.UpdateFavorite(favoritesModel);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                        }
                    });
                    this.AddToQueue(t);
                }
            }
        }

        private void DeleteFavorite(FavoritesModel favoritesModel)
        {
            if (favoritesModel != null && this.FavoritesService != null)
            {
                Task t = new Task(delegate
                {
                    try
                    {
                        this.FavoritesService.DeleteFavorite(favoritesModel);
                    }
                    catch (Exception ex)
                    {
                        this.logService.Debug("UBUpdateManager::DeleteFavorite(), Exception:" + ex.Message);
                    }
                });
                this.AddToQueue(t);
            }
        }

        /// <summary>
        /// Stores UserInfo.EncKey under the system user and SYSREALMID; the value is read when the
        /// task runs, not when it is queued.
        /// </summary>
        private void UpdateEncKey()
        {
            Task t = new Task(delegate
            {
                try
                {
                    this.UpdateNameValuePair(this.SysUserName, "SYSREALMID", "EncKey", UserInfo.EncKey);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }
            });
            this.AddToQueue(t);
        }

        /// <summary>
        /// Stored as the text true or false under the signed-in user name;
        /// GetOpenInNewWindowPreference reads it back, treating a missing value as true.
        /// </summary>
        private void UpdateOpenInNewWindowPreference()
        {
            Task t = new Task(delegate
            {
                try
                {
                    string preferenceValue = "false";
                    if (UserInfo.OpenInNewWindowPreference)
                    {
                        preferenceValue = "true";
                    }
                    this.UpdateNameValuePair(UserInfo.GetUserName(), "SYSREALMID", "OpenInNewWindowPreference", preferenceValue);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }
            });
            this.AddToQueue(t);
        }

        /// <summary>
        /// Saves the current realm id for the signed-in user, as read when the task runs.
        /// </summary>
        private void UpdateLastUsedRealmID()
        {
            Task t = new Task(delegate
            {
                try
                {
                    this.UpdateNameValuePair(UserInfo.GetUserName(), "SYSREALMID", "LastOpenedRealmID", UserInfo.GetRealmId());
                }
                catch (Exception ex)
                {
                    this.logService.Debug("UBUpdateManager::UpdateLastUsedRealmID(), DB Update Exception for LastUsedRealmID update. Exception:" + ex.Message);
                }
            });
            this.AddToQueue(t);
        }

        private void UpdateQBOVersion()
        {
            Task t = new Task(delegate
            {
                try
                {
                   
                    this.UpdateNameValuePair(this.SysUserName, "SYSREALMID", "QBOVersion", UserInfo.QBOVersion);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }
            });
            this.AddToQueue(t);
        }

        private void ReadInitialData()
        {
            // Reads every stored row for the system user once, synchronously, and keeps them as
            // the name-value cache. Known names fill UserInfo, and a row named
            // IsStaySignedInRequested turns the flag on whatever its value; a stay-signed-in user
            // then has companies loaded in the background.
            if (NameValueService != null)
            {

                List<NameValue> keyValueDbData = NameValueService.GetValue(this.SysUserName).ToList();
                nameValueObjectsList = keyValueDbData;

                if ((keyValueDbData != null) && (keyValueDbData.Count > 0))
                {
                    foreach (NameValue keyValue in keyValueDbData)
                    {
                        switch (keyValue.Name)
                        {
                            case "UserName":
                                UserInfo.LastLoggedInUserName = keyValue.Value;
                                UserInfo.SetUserName(keyValue.Value);
                                break;
                            case "QBOVersion":
                                UserInfo.QBOVersion = keyValue.Value;
                                break;
                            case "IsStaySignedInRequested":
                                UserInfo.IsStaySignedInRequested = true;
                                break;
                            case "AuthId":
                                UserInfo.SetAuthId(keyValue.Value);
                                break;
                            case "RealmId":
                                UserInfo.SetRealmId(keyValue.Value);
                                break;
                            case "EncKey":
                                UserInfo.EncKey = keyValue.Value;
                                break;
                            default:
                                logService.Info("WindowManager::ReadInitialDataFromDB(): Unused data for :" + keyValue.Name);
                                break;
                        }
                    }
                    if (UserInfo.IsStaySignedInRequested)
                    {
                        LoadCompanyInfoForUser();
                    }
                }
            }
        }

        private void LoadCompanyInfoForUser()
        {
            // Runs on the default pool scheduler outside the serial queue; it replaces
            // companyObjectsList and, when companies exist, UserInfo.realmSelection.
            Task t = new Task(delegate
            {
                List<Company> companyDbData = this.CompanyService.GetCompanyDetailsForUser(UserInfo.GetUserName()).ToList();
                this.companyObjectsList = companyDbData;
                if (companyDbData != null && companyDbData.Count > 0)
                {
                    this.UpdateUserInfoRealmDetails(companyDbData);
                }
            });
            t.Start(TaskScheduler.Default);
        }

        private void UpdateUserInfoRealmDetails(List<Company> dbData)
        {
            // Copies realm id, name, base URI and status of each company into a new list that
            // replaces UserInfo.realmSelection in one assignment.
            List<UserInfo.RealmDetail> rdList = new List<UserInfo.RealmDetail>();
            for (int i = 0; i < dbData.Count; i++)
            {
                Company companyDbIdData = dbData[i];
                UserInfo.RealmDetail rd = new UserInfo.RealmDetail(companyDbIdData.RealmId, companyDbIdData.CompanyName, companyDbIdData.BaseUri, companyDbIdData.CompanyStatus);
                rdList.Add(rd);
            }
            UserInfo.realmSelection = rdList;
        }

        private void WaitTillTasksCompletion()
        {
            // Spins until updateTaskCount reaches zero, so every queued database task, including
            // ones queued during the wait, has run before the caller goes on.
            while (WindowManager.updateTaskCount > 0)
            {
            }
        }

        /// <summary>
        /// Deletes each key of the dictionary, ignoring values; a failure on one key is reported
        /// and the rest still run.
        /// </summary>
        private void DeleteNameValuePair(string username, string realmID, Dictionary<string, string> nameValuePairs)
        {
            foreach (KeyValuePair<string, string> pair in nameValuePairs)
            {
                try
                {
                    this.DeleteNameValuePair(username, realmID, pair.Key);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }
            }
        }

        private void DeleteNameValuePair(string username, string realmID, string key)
        {

            // Prefers the cached row, which is deleted and dropped from the cache; otherwise the
            // row is looked up and deleted directly, leaving the cache untouched.
            NameValue value = GetNameValueObjectFromLocalCache(username, realmID, key);

            if (value != null)
            {
                NameValueService.DeleteNameValue(value);
                nameValueObjectsList.Remove(value);
            }
            else
            {
                NameValue tmpValue = NameValueService.GetValue(username, realmID, key);

                if (tmpValue != null)
                {
                    NameValueService.DeleteNameValue(tmpValue);
                }
            }
        }

        private NameValue GetNameValueObjectFromLocalCache(string username, string realmID, string name)
        {
            // Matches user name, realm id and name exactly and returns the first match, or null
            // when none matches.
            if ((from item
                 in nameValueObjectsList
                 where (item.UserName.Equals(username) && item.RealmId.Equals(realmID) && item.Name.Equals(name))
                 select item).ToList<NameValue>().Count() > 0)
            {
                return (from item
                        in nameValueObjectsList
                        where (item.UserName.Equals(username) && item.RealmId.Equals(realmID) && item.Name.Equals(name))
                        select item).First<NameValue>();
            }

            return null;
        }

        private void UpdateNameValuePair(string username, string realmID, Dictionary<string, string> nameValuePairs)
        {
            foreach (KeyValuePair<string, string> pair in nameValuePairs)
            {
                // These five keys are never written through this overload; every other pair goes
                // through the single-key update.
                if (pair.Key.Equals("PassKey") || pair.Key.Equals("ConsumerKey") || pair.Key.Equals("ConsumerSecret") || pair.Key.Equals("TokenKey") || pair.Key.Equals("TokenSecret"))
                {
                    continue;
                }

                UpdateNameValuePair(username, realmID, pair.Key, pair.Value);
            }
        }

        private void UpdateNameValuePair(string username, string realmID, string key, string value)
        {
            // Upsert with a change check. Example: cached "a" and new "a" writes nothing, new "b"
            // updates the row. On a cache miss the database row is cached and updated if
            // different; with no row a new one is cached and inserted.
            NameValue cachedValue = GetNameValueObjectFromLocalCache(username, realmID, key);

            if (cachedValue != null)
            {
                if (!cachedValue.Value.Equals(value))
                {
                    cachedValue.Value = value;
                    NameValueService.UpdateNameValue(cachedValue);
                }
            }
            else
            {
                NameValue tmpValue = NameValueService.GetValue(username, realmID, key);
                if (tmpValue != null)
                {
                    nameValueObjectsList.Add(tmpValue);
                    try
                    {
                        if (!tmpValue.Value.Equals(value))
                        {
                            tmpValue.Value = value;
                            NameValueService.UpdateNameValue(tmpValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                    }
                }
                else
                {
                    try
                    {
                        NameValue tmpNameValue = new NameValue();
                        tmpNameValue.UserName = username;
                        tmpNameValue.RealmId = realmID;
                        tmpNameValue.Name = key;
                        tmpNameValue.Value = value;

                        nameValueObjectsList.Add(tmpNameValue);
                        NameValueService.InsertNameValue(tmpNameValue);
                    }
                    catch(Exception ex)
                    {
                        ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                    }
                }
            }
        }

        private void UpdateLoginUserInfo()
        {
            Task t = new Task(delegate
            {
                try
                {
                    // Only a changed user name is written, and the last logged-in name is set
                    // first, so the same name queued again writes nothing.
                    if (!UserInfo.LastLoggedInUserName.Equals(UserInfo.GetUserName()))
                    {
                        UserInfo.LastLoggedInUserName = UserInfo.GetUserName();
                        this.UpdateNameValuePair(this.SysUserName, "SYSREALMID", "UserName", UserInfo.GetUserName());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }
            });
            this.AddToQueue(t);
        }

        private void UpdateStaySignedInInfoDuringSwitchCompany()
        {
            Task t = new Task(delegate
            {
                try
                {
                    // Rewrites the realm-related user info after a switch; the credential keys
                    // skipped by the dictionary overload of UpdateNameValuePair are not written.
                    Dictionary<string, string> loginDbData = UserInfo.GetUserRealmInfoDictionary();
                    UpdateNameValuePair(this.SysUserName, "SYSREALMID", loginDbData);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }
            });
            this.AddToQueue(t);
        }

        private void UpdateStaySignedInInfo()
        {
            // Writes the stay-signed-in flag, the full user info except UserName and each known
            // company. A failure anywhere queues DeleteStaySignedInRelatedData, which runs after
            // this task because this task is still the queue head.
            Task t = new Task(delegate
            {
                bool success = true;
                try
                {
                    UpdateNameValuePair(this.SysUserName, "SYSREALMID", "IsStaySignedInRequested", "true");

                    Dictionary<string, string> loginDbData = UserInfo.GetCompleteUserInfoDictionary();
                    loginDbData.Remove("UserName");

                    UpdateNameValuePair(this.SysUserName, "SYSREALMID", loginDbData);

                    this.companyObjectsList.Clear();
                    for (int i = 0; i < UserInfo.realmSelection.Count; i++)
                    {
                        UserInfo.RealmDetail rd = UserInfo.realmSelection[i];
                        Company company = new Company(UserInfo.GetUserName(), rd.realm, rd.CompanyName, rd.baseUri, rd.status);
                        this.companyObjectsList.Add(company);
                        this.CompanyService.InsertCompany(company);
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }

                if (!success)
                {
                    logService.Info("UBUpdateManager::UpdateStaySignedInInfo(), DB Write Failed, Removing stay signed in data (to prevent partial update)");
                    DeleteStaySignedInRelatedData();
                }
            });

            this.AddToQueue(t);
        }

        private void DeleteStaySignedInRelatedData()
        {
            // Deletes the flag row, the stored user info keys except UserName, and the companies;
            // exceptions are reported inside the task.
            Task t = new Task(delegate
            {
                try
                {
                    DeleteNameValuePair(this.SysUserName, "SYSREALMID", "IsStaySignedInRequested");

                    Dictionary<string, string> loginDbData = UserInfo.GetCompleteUserInfoDictionary();
                    loginDbData.Remove("UserName");

                    DeleteNameValuePair(this.SysUserName, "SYSREALMID", loginDbData);

                    DeleteCompanyInfo();
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
                }
            });
            this.AddToQueue(t);
        }

        private void DeleteCompanyInfo()
        {
            // Uses the companies this session read or wrote when there are any, otherwise queries
            // the signed-in user's companies and deletes each.
            if (companyObjectsList != null && companyObjectsList.Count > 0)
            {
                foreach(Company company in companyObjectsList)
                {
                    CompanyService.DeleteCompany(company);
                }
            }
            else
            {
                List<Company> companyDbdata = this.CompanyService.GetCompanyDetailsForUser(UserInfo.GetUserName()).ToList();
                if (companyDbdata != null && companyDbdata.Count > 0)
                {
                    foreach (Company storedCompany in companyDbdata)
                    {
                        this.CompanyService.DeleteCompany(storedCompany);
                    }
                }
            }
        }

        private void GetDataDBMessageHandler(GetDataDBMessage msg)
        {
            if (msg != null)
            {
                string messageName = msg.MessageName;
                if (messageName != null)
                {
                    #region Get Stored Values

                    // Only OpenInNewWindowPreference is answered, synchronously; any other or null
                    // name is logged.
                    if (messageName == "OpenInNewWindowPreference")
                    {
                        this.GetOpenInNewWindowPreference(msg.UserName, msg.RealmID);
                        return;
                    }

                    #endregion Get Stored Values
                }
                this.logService.Info("WindowManager::GetDataDBMessageHandler(): Unknown DB Get Data Message with message name :" + msg.MessageName);
            }
        }

        private string GetInitialValueFromDB(string username, string realmId, string name)
        {
            // Returns the stored value, or an empty string when the row is missing or the read
            // fails.
            string returnString = string.Empty;
            try
            {
                NameValue tmpValue = NameValueService.GetValue(username, realmId, name);
                if (tmpValue != null)
                {
                    returnString = tmpValue.Value;
                }
            }
            catch (Exception ex)
            {
                this.logService.Debug("DBUpdateManager::GetInitialValueFromDB(), DB Read operation failed for UserName:" + username + ", for name:" + name);
                ExceptionHandlerQBView.HandleQBViewException(ex, "WindowManager_DBUpdateManager");
            }
            return returnString;
        }

        private void GetOpenInNewWindowPreference(string username, string realmId)
        {
            string openInNewWindow = this.GetInitialValueFromDB(username, realmId, "OpenInNewWindowPreference");
            // Example: "false" turns the preference off, while a missing value or "true" turns it
            // on; any other text, such as "TRUE", also turns it off.
            if (string.IsNullOrEmpty(openInNewWindow) || "true".Equals(openInNewWindow))
            {
                // Make it on by default
                UserInfo.OpenInNewWindowPreference = true;
            }
            else
            {
               UserInfo.OpenInNewWindowPreference = false;
            }
        }

        #endregion
    }
}
