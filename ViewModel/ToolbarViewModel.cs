using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Services.Favorites;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.Common.Constants;

// FenriVex namespace
namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    /// <summary>
    /// Toolbar ViewModel class
    /// </summary>
    public class ToolbarViewModel: ViewModelBase, IViewModel
    {
        // List of company names
        private List<string> _realmList = new List<string>();
        // IFavorites Service
        public IFavoritesService FavoritesService { get; set; }
        // Boolean flag set while the toolbar is refreshed silently
        private bool silent_refresh;
        // Boolean property flag for a button
        private bool _isChecked;
        public bool IsCheckedFlag
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsCheckedFlag");
                }
            }
        }
        // Select the Id from the ID menu
        private int _selectedID;
        public int SelectedId
        {
            get
            {
                return _selectedID;
            }
            set
            {
                if (_selectedID != value)
                {
                    _selectedID = value;
                    OnPropertyChanged("SelectedId");
                }
            }
        }
        // Observable collection of company names
        public ObservableCollection<string> RealmCollection { get; set; }

        // Obersvable collection of favorite bookmarks
        public ObservableCollection<FavoritesViewModel> FavoritesCollection { get; set; }

        /// <summary>
        /// Toolbar view model constructor
        /// </summary>
        /// <param name="factory">Factory type</param>
        /// <param name="favService">Favorite type</param>
        public ToolbarViewModel(IQBFactory factory, IFavoritesService favService)
            : base(factory)
        {
            // SelectedId starts at 0, the first company. The list selection only moves once the
            // realm list is built or a reset message arrives.
            SelectedId = 0;
            // The toolbar stays disabled until an "enable_toolbar" ToolbarMessage arrives.
            ToolBarEnabled = false;
            // The collection starts as an empty copy of _realmList. It is replaced, not mutated,
            // each time the company list is rebuilt.
            RealmCollection = new ObservableCollection<string>(_realmList);

            // Handlers are registered before the favorites task starts, so messages sent while
            // favorites load are still handled here.
            MessageProvider.Register<ToolbarMessage>(ToolbarHandler);
            MessageProvider.Register<ShowSolidStarMessage>(ShowSolidStarHandler);
            MessageProvider.Register<ResetCloseMainWindowFlagsMessage>(ResetRealmListHandler);
            MessageProvider.Register<SwitchCompanyNowMessage>(SwitchCompanyNowHandler);
            MessageProvider.Register<LocaleChangeMessage>(LocaleChangeHandler);

            FavoritesService = favService;
            // Add Favorites to Favorites Menu and the toolbar
            if (FavoritesService != null && !String.IsNullOrEmpty(UserInfo.GetRealmId()))
            {
                // Favorites are fetched off the UI thread. Until the task assigns
                // FavoritesCollection it stays null, which is why CanEnable, IsCountZero and
                // ShowSolidStarHandler check for null.
                Task queryFavs = new Task(() =>
                {
                    // Query the service for the user's favorites
                    var favoriteCollection = FavoritesService.GetFavorites(UserInfo.GetUserName(), UserInfo.GetRealmId()).Select(favoriteModel => new FavoritesViewModel(_factory, favoriteModel)).ToList();

                    // Update the collection
                    FavoritesCollection = new ObservableCollection<FavoritesViewModel>(favoriteCollection);
                    // Every collection built here, on "refresh_toolbar" and on a company switch,
                    // is hooked to OnFavoritesCollectionChanged.
                    FavoritesCollection.CollectionChanged += OnFavoritesCollectionChanged;

                    // The whole list is sent with Action.ADD so the favorites menu gets filled
                    // from the full set.
                    DynamicMenuMessage msg = new DynamicMenuMessage(favoriteCollection, DynamicMenuMessage.Action.ADD, DynamicMenuMessage.Type.FAVORITESLIST);
                    MessageProvider.Notify(msg);
                    OnPropertyChanged("FavoritesCollection");
                });
                // TaskScheduler.Default runs the query on a thread-pool thread, not the UI thread
                // that created this view model.
                queryFavs.Start(TaskScheduler.Default);
            }            
        }

        /// <summary>
        /// Handles the UI update for company switching.
        /// </summary>
        /// <param name="obj"></param>
        private void ResetRealmListHandler(ResetCloseMainWindowFlagsMessage obj)
        {
            // Finds the list position of the active realm so the company menu shows it as
            // selected. If no realm matches, SelectedId keeps its previous value.
            string currentrealmid = UserInfo.GetRealmId();
            for (int counter = 0; counter < UserInfo.realmSelection.Count; counter++)
            {
                // Realm ids are compared without regard to case, matching
                // OnToolbarUserControlLoaded and OnSwitchCompanies.
                if (currentrealmid.Equals(UserInfo.realmSelection[counter].realm, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectedId = counter;
                    break;
                }
            }
        }

        /// <summary>
        /// Updates the state of the BookmarkThisPage Button when the collection changes
        /// </summary>
        /// <param name="sender">Target that will react to changes</param>
        /// <param name="e">Delegate that will notifies changes in child nodes of its target object</param>
        private void OnFavoritesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any action other than Remove, such as Add, Replace or Reset, lights the solid star.
            if( e.Action == NotifyCollectionChangedAction.Remove )
                ShowSolidStar = false;
            else
                ShowSolidStar = true;

            // Needed to disable the Remove button 
            OnPropertyChanged("IsCountZero");
        }

        /// <summary>
        /// Handles the Toolbar messages
        /// </summary>
        /// <param name="msg"> Toolbar message</param>
        private void ToolbarHandler(ToolbarMessage msg)
        {
            // Dispatch is on the message's string form, so each case label must match that text
            // exactly. Unknown text falls through to default and is ignored.
            switch (msg.Message.ToString())
            {
                case "refresh":
                    OnToolbarUserControlLoaded();
                    break;

                case "disable_back":
                    BackEnabled = false;
                    break;

                case "enable_back":
                    BackEnabled = true;
                    break;

                case "enable_forward":
                    ForwardEnabled = true;
                    break;

                case "disable_forward":
                    ForwardEnabled = false;
                    break;

                case "disable_refresh":
                    RefreshEnabled = false;
                    break;

                case "enable_refresh":
                    RefreshEnabled = true;
                    break;

                case "refresh_toolbar":
                    // silent_refresh stays true only for the duration of this case.
                    // OnToolbarUserControlLoaded reads it to raise "SelectedId" instead of
                    // "RealmCollection". A SelectedId change fired meanwhile runs
                    // OnSwitchCompanies down its silent branch.
                    silent_refresh = true;
                    try
                    {
                        // Refresh the favorites list
                        if (FavoritesService != null)
                        {
                            // Query the service for the user's favorites
                            IList<FavoritesModel> favoritesModel = FavoritesService.GetFavorites(UserInfo.GetUserName(), UserInfo.GetRealmId());
                            // The result is materialized once with ToList, so the collection and the
                            // menu message share the same view model instances.
                            List<FavoritesViewModel> favViewModels = favoritesModel.Select(favoriteModel => new FavoritesViewModel(_factory, favoriteModel)).ToList();

                            // Update the collection
                            FavoritesCollection = new ObservableCollection<FavoritesViewModel>(favViewModels);
                            FavoritesCollection.CollectionChanged += OnFavoritesCollectionChanged;
                            DynamicMenuMessage msgObj = new DynamicMenuMessage(favViewModels, DynamicMenuMessage.Action.ADD, DynamicMenuMessage.Type.FAVORITESLIST);
                            MessageProvider.Notify(msgObj);
                            OnPropertyChanged("FavoritesCollection");
                        }
                        // The company list is rebuilt after favorites, while silent_refresh is still
                        // true.
                        OnToolbarUserControlLoaded();
                    }
                    finally
                    {
                        // Cleared even if the refresh throws, so a later company selection
                        // still switches.
                        silent_refresh = false;
                    }
                    break;

                case "disable_toolbar":
                    ToolBarEnabled = false;
                    break;

                case "enable_toolbar":
                    ToolBarEnabled = true;
                    break;

                default:
                    break;
            }
        }

        // Command to execute toolbar back button click event
        private ICommand _back;
        public ICommand Back
        {
            get
            {
                if (_back == null)
                    _back = new RelayCommand(i => OnToolbarBackButtonClicked(), null);
                return _back;
            }

        }

        // Boolean property flag to disable or enable the back button
        private bool _backenabled;
        public bool BackEnabled
        {
            get
            {
                return _backenabled;
            }
            set
            {
                if (_backenabled != value)
                {
                    _backenabled = value;
                    OnPropertyChanged("BackEnabled");
                }
            }
        }

        /// <summary> 
        /// Handles toolbar back button click event 
        /// </summary>
        private void OnToolbarBackButtonClicked()
        {
            // Notify main view that back button was clicked
            ToolbarBackButtonClickedMessage msg = new ToolbarBackButtonClickedMessage();
            MessageProvider.Notify(msg);
            // Analytics is sent after the navigation message, so the button works even if tracking
            // is slow.
            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_TOOLBAR, QBDAnalyticsEvent.ACTION_GO_BACK_CLICK);
        }

        // Command to execute toolbar forward button click event
        private ICommand _forward;
        public ICommand Forward
        {
            get
            {
                if (_forward == null)
                    _forward = new RelayCommand(i => OnToolbarForwardButtonClicked(), null);
                return _forward;
            }
        }

        // Boolean property flag to disable or enable the forward button
        private bool _forwardenabled;
        public bool ForwardEnabled
        {
            get
            {
                return _forwardenabled;
            }
            set
            {
                if (_forwardenabled != value)
                {
                    _forwardenabled = value;
                    OnPropertyChanged("ForwardEnabled");
                }
            }
        }

        /// <summary> 
        /// Hnalde toolbar forward button clicked event 
        /// </summary>
        private void OnToolbarForwardButtonClicked()
        {
            // Notify main view that forward button was clicked
            ToolbarForwardButtonClickedMessage msg = new ToolbarForwardButtonClickedMessage();
            MessageProvider.Notify(msg);
            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_TOOLBAR, QBDAnalyticsEvent.ACTION_GO_FORWARD_CLICK);
        }

        // Command to execute toolbar refresh button clicked event 
        private ICommand _refresh;
        public ICommand Refresh
        {
            get
            {
                if (_refresh == null)
                    _refresh = new RelayCommand(i => OnToolbarRefreshButtonClicked(), null);
                return _refresh;
            }

        }

        // Boolean property flag to disable or enable Refresh button
        private bool _refreshenabled = true;
        public bool RefreshEnabled
        {
            get
            {
                return _refreshenabled;
            }
            set
            {
                if (_refreshenabled != value)
                {
                    _refreshenabled = value;
                    OnPropertyChanged("RefreshEnabled");
                }
            }
        }

        /// <summary> 
        /// Handle toolbar refresh button clicked event
        /// </summary>
        private void OnToolbarRefreshButtonClicked()
        {
            // Notify main view that refresh button was clicked
            RefreshButtonClickedMessage msg = new RefreshButtonClickedMessage();
            MessageProvider.Notify(msg);
            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_TOOLBAR, QBDAnalyticsEvent.ACTION_REFRESH);
        }

        // Command to execute toolbar feedback button click event
        private ICommand _feedback;
        public ICommand Feedback
        {
            get
            {
                if (_feedback == null)
                    _feedback = new RelayCommand(i => OnToolbarFeedbackButtonClicked(), null);
                return _feedback;
            }
        }

        /// <summary> 
        /// Handles toolbar feedback button click event 
        /// </summary>
        private void OnToolbarFeedbackButtonClicked()
        {
            // Submit user feedback button click event to main view for handling
            GlobalActionMessage gmsg = new GlobalActionMessage();
            gmsg.Message = "feedback";
            MessageProvider.Notify(gmsg);
            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_TOOLBAR, QBDAnalyticsEvent.ACTION_FEEDBACK_CLICK);
        }

        // Command to execute toolbar user control loaded event
        private ICommand _ToolbarUserControlLoaded;
        public ICommand ToolbarUserControlLoaded
        {
            get
            {
                if (_ToolbarUserControlLoaded == null)
                    _ToolbarUserControlLoaded = new RelayCommand(i => OnToolbarUserControlLoaded(), null);
                return _ToolbarUserControlLoaded;
            }
        }

        /// <summary>
        /// Create a company name list and display it under the names menu button
        /// </summary>
        private void OnToolbarUserControlLoaded()
        {
            // With no companies the method returns early and RealmCollection keeps its old
            // contents, including any old Sign Out entry.
            if ((UserInfo.realmSelection == null) || (UserInfo.realmSelection.Count == 0))
                return;
            // _realmList is reused across calls, so it is cleared first to avoid duplicate names.
            // RealmCollection then gets a fresh copy.
            if (_realmList != null && _realmList.Count > 0)
                _realmList.Clear();
            for (int i = 0; i < UserInfo.realmSelection.Count; i++)
            {
                _realmList.Add(UserInfo.realmSelection[i].CompanyNameWithStatus);
                // Read on each pass of the loop. If it returns null, Equals throws.
                string currentrealmid = UserInfo.GetRealmId();

                if (currentrealmid.Equals(UserInfo.realmSelection[i].realm, StringComparison.CurrentCultureIgnoreCase))
                {
                    // No break here, so with duplicate realm ids the last match wins.
                    SelectedId = i;
                }
            }

            // Sign Out is always the last entry. Its index equals realmSelection.Count, so 3
            // companies put Sign Out at 3. OnSwitchCompanies and UpdateSignOutInSwitchCompany rely
            // on this position.
            string signoutText = LocaleResources.Strings["StrToolbarSwitchCompanySignOut"];
            _realmList.Add(signoutText);
            RealmCollection = new ObservableCollection<string>(_realmList);
            // A silent refresh only re-raises SelectedId so the current choice shows. It does not
            // re-announce the list.
            if (!silent_refresh)
                OnPropertyChanged("RealmCollection");
            else
                OnPropertyChanged("SelectedId");
        }

        // Command to execute switch company button click event
        private ICommand _switchcompanies;
        public ICommand SwitchCompaniesCommand
        {
            get
            {
                if (_switchcompanies == null)
                    _switchcompanies = new RelayCommand(i => OnSwitchCompanies(), null);
                return _switchcompanies;
            }
        }

        /// <summary> 
        /// Handle the switch compnay button click event 
        /// </summary>
        private void OnSwitchCompanies()
        {
            // If the user selects the company which is already active do nothing and return
            if (SelectedId < UserInfo.realmSelection.Count)
            {
                // Choosing the company already active is a no-op. When SelectedId is the Sign Out
                // index, this check is skipped.
                if (UserInfo.GetRealmId().Equals(UserInfo.realmSelection[SelectedId].realm, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
            }
            
            try
            {
                // The silent path sends the menu update and clears the flag, with no window close
                // and no switch. Indexing here throws when SelectedId is the Sign Out index. The
                // catch below handles that exception.
                if (silent_refresh)
                {
                    silent_refresh = false;
                    MenuUpdateMessage msg = new MenuUpdateMessage("CompanySelectionChange", UserInfo.realmSelection[SelectedId].realm);
                    MessageProvider.Notify(msg);
                    return;
                }
                // If it is "Sign Out" (last menu item)
                if (UserInfo.realmSelection != null && SelectedId == UserInfo.realmSelection.Count)
                {
                    // Sign Out is signalled by closing the main window with SignOut.
                    CloseMainWindowMessage messageData = new CloseMainWindowMessage {MessageData = CloseMainWindowMessage.EventMessage.SignOut};
                    MessageProvider.Notify(messageData);
                }
                else
                {
                    // A switch is only requested when there is more than one company to switch
                    // between. The actual switch arrives later as SwitchCompanyNowMessage.
                    if (UserInfo.realmSelection != null && UserInfo.realmSelection.Count > 1)
                    {
                        MessageProvider.Notify(new CanSwitchCompanyMessage());
                    } 
                }
            }
            catch (Exception ex)
            {
                // Any failure is passed to the shared handler instead of escaping the command.
                ExceptionHandlerViewModel.HandleViewModelException(ex, "ToolbarViewModel");
            }
        }

        // Command to execute Remove Favorites select event 
        private ICommand _removeFavoritesCommand;
        public ICommand RemoveFavoritesCommand
        {
            get
            {
                if (_removeFavoritesCommand == null)
                    _removeFavoritesCommand = new RelayCommand(i => OnRemoveFavoritesEntry(i), null);
                return _removeFavoritesCommand;
            }
        }

        /// <summary>
        /// Event fired when the remove button is clicked. Removes the favorites item from the observable collection.
        /// </summary>
        /// <param name="param">Favorites view model</param>
        private void OnRemoveFavoritesEntry(object param)
        {
            FavoritesViewModel favoritesVM = param as FavoritesViewModel;

            // The menu is told about the removal before the item is removed from storage and from
            // the collection.
            DynamicMenuMessage msg = new DynamicMenuMessage(favoritesVM, DynamicMenuMessage.Action.DELETE, DynamicMenuMessage.Type.FAVORITES);
            MessageProvider.Notify(msg);

            favoritesVM.Remove();
            // This raises CollectionChanged with Remove, which clears the solid star.
            FavoritesCollection.Remove(favoritesVM);

            // Needed to disable the Remove button 
            OnPropertyChanged("FavoritesCollection");
        }

        // Boolean property flag to determine if menu is enabled
        private bool _toolbarEnabled;
        public bool ToolBarEnabled
        {
            get
            {
                return _toolbarEnabled;
            }
            set
            {
                if (_toolbarEnabled != value)
                {
                    _toolbarEnabled = value;
                    OnPropertyChanged("ToolBarEnabled");
                }
            }
        }

        // Command to execute ShowSaveAsPopup event
        private ICommand _showSaveAsPopupCommand;
        public ICommand ShowSaveAsPopupCommand
        {
            get
            {
                if (_showSaveAsPopupCommand == null)
                    _showSaveAsPopupCommand = new RelayCommand(i => OnShowSaveAsPopupCommand(), null);
                return _showSaveAsPopupCommand;
            }
        }

        /// <summary>
        /// OnShowSaveAsPopupCommand
        /// </summary>
        private void OnShowSaveAsPopupCommand()
        {
            MessageProvider.Notify(new ShowSaveAsPopupMessage());
        }

        // Command to execute NavigateURL event
        private ICommand _navigateURLCommand;
        public ICommand NavigateURLCommand
        {
            get
            {
                if (_navigateURLCommand == null)
                    _navigateURLCommand = new RelayCommand(i => OnNavigateURLCommand(i), null);
                return _navigateURLCommand;
            }
        }

        /// <summary>
        /// OnNavigateURLCommand
        /// </summary>
        private void OnNavigateURLCommand(object param)
        {
            FavoritesViewModel favoritesVM = param as FavoritesViewModel;
            NavigateUrlMessage navigateMessage = new NavigateUrlMessage();
            navigateMessage.Message = favoritesVM.Url;
            MessageProvider.Notify(navigateMessage);
        }

        /// <summary>
        /// Method to save a favorites item.
        /// </summary>
        /// <param name="url">URL string used as a unique identifier</param>
        /// <param name="title">Title to save the URL as throughout the UI</param>
        public void SaveAs(String url, String title)
        {
            if ( String.IsNullOrEmpty(title) )
            {
                return;
            }

            // Check to see if we have a current collection, used to determine if this is a Save As or Edit action
            FavoritesViewModel currentFavoritesVMInStore = FavoritesCollection?.FirstOrDefault(favorite => favorite.Url == url);
            FavoritesModel favoritesModel;
            if ( currentFavoritesVMInStore == null )
            {
                // Not stored yet, use the given title for Save As
                favoritesModel = new FavoritesModel() { Url = url, Title = title };
                SaveAsText = LocaleResources.Strings["StrToolbarFavoritesSaveAs"];
            }
            else
            {
                // Setup the rename textbox with the current item's title
                favoritesModel = new FavoritesModel() { Url = url, Title = currentFavoritesVMInStore.FavoritesTitle };
                SaveAsText = LocaleResources.Strings["StrToolbarFavoritesRename"];
            }

            // The FavoritesViewModel setter ignores null. This always passes a new instance, so
            // the popup's item is replaced.
            FavoritesViewModel = new FavoritesViewModel(_factory, favoritesModel);
            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_TOOLBAR, QBDAnalyticsEvent.ACTION_SAVE_NEW_FAVORITE_CLICK);
        }

        /// <summary>
        /// Method to save the Favorite to store and sync database or update it
        /// </summary>
        /// <param name="url">Page Url</param>
        /// <param name="title">Page title</param>
        public void SaveFavorites(String url, String title)
        {
            // Check to see if we have a current collection 
            FavoritesViewModel currentFavoritesVMInStore = FavoritesCollection?.FirstOrDefault(favorite => favorite.Url == url);
            // RealmId and UserName come from the current session, so the favorite is stored per
            // user and per company.
            FavoritesModel favoritesModel = new FavoritesModel() { Url = url,
                                                                   Title = title,
                                                                   RealmId = UserInfo.GetRealmId(),
                                                                   UserName = UserInfo.GetUserName() };
            DynamicMenuMessage.Action dynamicMenuAction = DynamicMenuMessage.Action.ADD;
            if (currentFavoritesVMInStore == null)
            {
                // Empty collection, add a new favorites item
                FavoritesViewModel = new FavoritesViewModel(_factory, favoritesModel);
                // A new item is saved before it is added. Adding it raises CollectionChanged,
                // which lights the star.
                FavoritesViewModel.Save();
                FavoritesCollection?.Add(FavoritesViewModel);
            }
            else
            {
                // Found current item, update it's values
                FavoritesViewModel = currentFavoritesVMInStore;
                // Updating an existing item keeps the same instance in the collection and sends
                // Action.UPDATE to the menu instead of ADD.
                currentFavoritesVMInStore.Update(favoritesModel);
                dynamicMenuAction = DynamicMenuMessage.Action.UPDATE;
            }

            DynamicMenuMessage msg = new DynamicMenuMessage(FavoritesViewModel, dynamicMenuAction, DynamicMenuMessage.Type.FAVORITES);
            MessageProvider.Notify(msg);
            TrackSaveNewFavorites(url);
        }

        // Track Save New Favorites
        private static void TrackSaveNewFavorites(string theUrl)
        {
            try
            {
                string urlName = string.Empty;
                Dictionary<string, object> dimValue = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(theUrl))
                {
                    // Only the last path segment is tracked. For example, ".../app/invoices" gives
                    // "invoices", and a url ending in "/" gives an empty name. With no "/" at all,
                    // LastIndexOf returns -1 and the whole url is kept.
                    urlName = theUrl.Substring(theUrl.LastIndexOf("/") + 1);
                    dimValue.Add(QBDAnalyticsEvent.SEGMENT_FAVORITE_URL, urlName);
                }
                // Tracking errors are caught, so a failed analytics call never fails the save.
                QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_FAVORITES, QBDAnalyticsEvent.ACTION_SAVE_NEW_FAVORITE, dimValue);
            }
            catch (Exception ex)
            {
                ExceptionHandlerViewModel.HandleViewModelException(ex, "ToolbarViewModel");
            }
        }

        private FavoritesViewModel _favoritesViewModel;
        public FavoritesViewModel FavoritesViewModel
        {
            get
            {
                return _favoritesViewModel;
            }
            set
            {
                // Null assignments are ignored, so this property keeps the last item once it has
                // been set.
                if (value != null)
                {
                    _favoritesViewModel = value;
                    OnPropertyChanged("FavoritesViewModel");
                }
            }
        }

        // Command to execute  edit button click event
        private ICommand _editButtonClickCommand;
        public ICommand EditButtonClickCommand
        {
            get
            {
                if (_editButtonClickCommand == null)
                    _editButtonClickCommand = new RelayCommand(param => OnEditButtonClickCommand(param), new Predicate<Object>(CanEnable));
                return _editButtonClickCommand;
            }
        }

        /// <summary>
        /// OnEditButtonClickCommand
        /// </summary>
        /// <param name="param">Used to make sure we are toggling edit mode on and off</param>
        private void OnEditButtonClickCommand(object param)
        {
            // Only a boxed bool counts. A null or non-bool parameter does nothing.
            bool? doAction = param as System.Nullable<bool>;

            if (!doAction.HasValue)
                return;

            // True means edit mode is turning on, so there is nothing to save. Only false, which
            // ends edit mode, commits the edits.
            if (doAction.Value == true && doAction.HasValue == true)
                return;

            // Save every favorites item with the "Dirty" flag set to true
            var dirties = FavoritesCollection.Where<FavoritesViewModel>(favorites => favorites.IsDirty);
            // Dirty items are copied to a list first, so the menu gets exactly those that were
            // updated.
            List<FavoritesViewModel> dirtyVM = new List<FavoritesViewModel>();
            foreach (FavoritesViewModel favorites in dirties)
            {
                dirtyVM.Add(favorites);
                favorites.Update();
            }

            // Update Dynamic Menu with the updated items
            DynamicMenuMessage msg = new DynamicMenuMessage(dirtyVM, DynamicMenuMessage.Action.UPDATE, DynamicMenuMessage.Type.FAVORITESLIST);
            MessageProvider.Notify(msg);
        }

        /// <summary>
        /// Manage the ICommand button, to know if it should be enabled or disabled
        /// </summary>
        /// <param name="param">Object</param>
        /// <returns>True of False</returns>
        private bool CanEnable(object param)
        {
            if (FavoritesCollection == null)
            {
                return false;
            }

            if (FavoritesCollection.Count == 0)
            {
                // Raising IsCountZero here keeps the Remove button's state current while WPF polls
                // CanExecute.
                OnPropertyChanged("IsCountZero");
                return false;
            }

            // The Edit command is disabled while any favorite has validation errors.
            return !FavoritesCollection.Any(favorites => favorites.HasErrors);
        }

        // Holds the text value of the save as textbox
        private string _saveAsText = String.Empty;
        public string SaveAsText
        {
            get
            {
                return _saveAsText;
            }
            set
            {
                // This setter always raises the change, even when the value is the same.
                _saveAsText = value;
                OnPropertyChanged("SaveAsText");
            }
        }

        private bool _showSolidStar = false;
        public bool ShowSolidStar
        {
            get
            {
                return _showSolidStar;
            }
            set
            {
                if (_showSolidStar != value)
                {
                    _showSolidStar = value;
                    OnPropertyChanged("ShowSolidStar");
                }
            }
        }

        private void ShowSolidStarHandler(ShowSolidStarMessage msg)
        {
            if (FavoritesCollection == null)
                return;
            string url = msg.Message as string;
            // The star is solid when the given page url is already bookmarked. A non-string
            // message yields a null url, which matches only favorites with a null Url.
            ShowSolidStar = FavoritesCollection.Any(favorites => favorites.Url == url);
        }

        /// <summary>
        /// Property used to manage the [Remove] button when in edit mode
        /// </summary>
        public bool IsCountZero
        {
            get
            {
                if (FavoritesCollection == null)
                    return true;

                return FavoritesCollection.Count == 0;
            }
        }

        private void SwitchCompanyNowHandler(SwitchCompanyNowMessage msg)
        {
            // Populate the ClientSelection for emitting the user switch event
            List<string> ClientSelection = new List<string>();
            // The base URI and realm are taken in this order for CloseMainWindowMessage.
            // SelectedId must be a company index here, since the Sign Out index would throw.
            ClientSelection.Add(UserInfo.realmSelection[SelectedId].baseUri);
            ClientSelection.Add(UserInfo.realmSelection[SelectedId].realm);

            // Update the menu and toolbar
            MenuUpdateMessage msgRefresh = new MenuUpdateMessage("CompanySelectionChange", UserInfo.realmSelection[SelectedId].realm);
            MessageProvider.Notify(msgRefresh);

            // Update new Favorites associated with the newly selected company
            if (FavoritesService != null)
            {
                // Query the service for the user's new realm's favorites
                IList<FavoritesModel> favoritesModel = FavoritesService.GetFavorites(UserInfo.GetUserName(), UserInfo.realmSelection[SelectedId].realm);
                List<FavoritesViewModel> favViewModels = favoritesModel.Select(favoriteModel => new FavoritesViewModel(_factory, favoriteModel)).ToList();

                // Update the collection
                FavoritesCollection = new ObservableCollection<FavoritesViewModel>(favViewModels);
                FavoritesCollection.CollectionChanged += OnFavoritesCollectionChanged;

                DynamicMenuMessage msgObj = new DynamicMenuMessage(favViewModels, DynamicMenuMessage.Action.ADD, DynamicMenuMessage.Type.FAVORITESLIST);
                MessageProvider.Notify(msgObj);
                OnPropertyChanged("FavoritesCollection");
            }

            // Close the main window to trigger into a SwitchCompany operation
            CloseMainWindowMessage closeMainWindowMessage = new CloseMainWindowMessage(ClientSelection);
            // Closing the main window with CompanySwitch is what performs the switch. It is sent
            // last, after menus and favorites are updated.
            closeMainWindowMessage.MessageData = CloseMainWindowMessage.EventMessage.CompanySwitch;
            MessageProvider.Notify(closeMainWindowMessage);
        }
        
        public Visibility FeedbackButtonVisibility
        {
            get
            {
                try
                {
                    // Each SKU listed in the "HideFeedbackButtonSkuList" setting hides the button
                    // for companies with that SKU. An empty list leaves it visible.
                    List<string> skuList = URLConfig.GetList("HideFeedbackButtonSkuList").ToList();

                    if (skuList == null || skuList.Count == 0)
                    {
                        // Default visibility
                        return Visibility.Visible;
                    }

                    if (skuList.Contains(CurrentCompanyInfo.SkuMnemonic))
                    {
                        return Visibility.Collapsed;
                    }

                    return Visibility.Visible;
                }
                catch(Exception ex)
                {
                    ExceptionHandlerViewModel.HandleViewModelException(ex, "ToolbarViewModel");
                    // If the setting cannot be read, the button stays visible.
                    return Visibility.Visible;
                }
            }
        }

        #region Locale

        // Handles the notification of a locale change
        private void LocaleChangeHandler(LocaleChangeMessage msg)
        {
            Stopwatch sw = TimeLog.StartWatch(); 

            // Toolbar locale strings
            OnPropertyChanged("StrToolbarFavoritesCancel");
            OnPropertyChanged("StrToolbarFavoritesEdit");
            OnPropertyChanged("StrToolbarFavoritesHeader");
            OnPropertyChanged("StrToolbarFavoritesRename");
            OnPropertyChanged("StrToolbarFavoritesSave");
            OnPropertyChanged("StrToolbarFavoritesSaveAs");
            OnPropertyChanged("StrToolbarSwitchCompanySignOut");
            OnPropertyChanged("StrToolbarTooltipBack");
            OnPropertyChanged("StrToolbarTooltipFeedback");
            OnPropertyChanged("StrToolbarTooltipForward");
            OnPropertyChanged("StrToolbarTooltipRefresh");
            OnPropertyChanged("FeedbackButtonVisibility");

            // The full favorites list is re-sent to the menu so its entries are rebuilt under the
            // new locale.
            UpdateFavoritesCollection();
            UpdateSignOutInSwitchCompany();
            
            TimeLog.StopAndLogWatch(sw, "ToolbarViewModel.LocaleChangeHandler");
        }

        private void UpdateSignOutInSwitchCompany()
        {
            if (RealmCollection != null && RealmCollection.Count > 0)
            {
                string signoutText = LocaleResources.Strings["StrToolbarSwitchCompanySignOut"];
                // Only the last entry is replaced, since that is where OnToolbarUserControlLoaded
                // put Sign Out. The company names are left as they are.
                RealmCollection[RealmCollection.Count - 1] = signoutText;
                OnPropertyChanged("RealmCollection");
            }
        }

        private void UpdateFavoritesCollection()
        {
            if (FavoritesCollection != null)
            {
                List<FavoritesViewModel> favoritesCollectionNow = FavoritesCollection.ToList();
                DynamicMenuMessage msg = new DynamicMenuMessage(favoritesCollectionNow, DynamicMenuMessage.Action.ADD, DynamicMenuMessage.Type.FAVORITESLIST);
                MessageProvider.Notify(msg);
            }
        }

        public string StrToolbarFavoritesCancel
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesCancel"]; }
        }

        public string StrToolbarFavoritesEdit
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesEdit"]; }
        }

        public string StrToolbarFavoritesHeader
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesHeader"]; }
        }

        public string StrToolbarFavoritesRename
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesRename"]; }
        }

        public string StrToolbarFavoritesSave
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesSave"]; }
        }

        public string StrToolbarFavoritesSaveAs
        {
            get { return LocaleResources.Strings["StrToolbarFavoritesSaveAs"]; }
        }

        public string StrToolbarSwitchCompanySignOut
        {
            get { return LocaleResources.Strings["StrToolbarSwitchCompanySignOut"]; }
        }

        public string StrToolbarTooltipBack
        {
            get { return LocaleResources.Strings["StrToolbarTooltipBack"]; } 
        }

        public string StrToolbarTooltipFeedback
        {
            get { return LocaleResources.Strings["StrToolbarTooltipFeedback"]; } 
        }

        public string StrToolbarTooltipForward
        {
            get { return LocaleResources.Strings["StrToolbarTooltipForward"]; }
        }

        public string StrToolbarTooltipRefresh
        {
            get { return LocaleResources.Strings["StrToolbarTooltipRefresh"]; }
        }

        #endregion
    }
}
