/*
 * Acts as the main window's view model: it turns window and menu commands into messages on
 * MessageProvider and reacts to toolbar, menu-update and company-switch messages sent by other
 * parts of the client. It owns the main menu, a list of WPF MenuItems given through SetMenuItems
 * and shown through MainMenu. HandleDynamicMenuRequest adds, updates and removes favorite and
 * company entries inside that tree while holding a static lock. A static dictionary maps each
 * dynamic entry's Uid to the message that made it, so a click can be traced back to a URL or a
 * realm id. A static flag links a company switch started from the menu to the
 * CompanySelectionChange and CompanySelectionChanged messages that follow it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using System.Windows.Threading;


namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    /// <summary>
    /// All menu state below is static, so every instance of this view model shares one menu list,
    /// one Uid dictionary, one id counter and one switch flag.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, Interfaces.IViewModel
    {
        /// <summary>
        /// Last id handed out to a favorite entry; it starts at -1 so the first entry gets 0 and
        /// the Uid "Favourite:0". LoadAllFavorites sets it back to -1.
        /// </summary>
        private static Int32 dynamicMenuId = -1;
        /// <summary>
        /// Keys are entry Uids such as "Favourite:3"; values are the DynamicMenuMessage that
        /// created the entry. After a full favorites load, every key points to the same list
        /// message.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, object> dynamicMenuDictionary = new System.Collections.Generic.Dictionary<string, object>();
        /// <summary>
        /// Top-level menu items. This is null until SetMenuItems runs, and the add, update and
        /// remove methods do nothing while it is null.
        /// </summary>
        private static List<MenuItem> _menuItemList = null;
        /// <summary>
        /// Set when a company switch starts from the menu and cleared when CompanySelectionChanged
        /// arrives. While it is set, CompanySelectionChange messages leave the menu check marks
        /// alone.
        /// </summary>
        private static bool isSwitchCompanyInitiatedFromMenu = false;
        /// <summary>
        /// Serializes menu edits from HandleDynamicMenuRequest and SetMenuItems with click handling
        /// in OnDynamicMenuItemClick.
        /// </summary>
        private static readonly object _menulockInstance = new object();

        private ICommand _closewindow;
        private ICommand _closeProductInfoWindow;
        private ICommand _MainWindowLoaded;

        #region constructor
        public MainWindowViewModel(IQBFactory factory):base(factory)
        {
            // Handlers are registered here, so messages sent before construction are not seen by
            // this instance.
            MessageProvider.Register<MenuUpdateMessage>(MenuUpdateHandler);
            // The menu stays disabled until a ToolbarMessage with "enable_toolbar" arrives.
            this.MenuEnabled = false;
            MessageProvider.Register<ToolbarMessage>(MenuHandler);
            MessageProvider.Register<SwitchCompanyFromMenuNowMessage>(SwitchCompanyFromMenuNowHandler);
            IsDirty = true;
            IsWindowFullyLoaded = false;
        }

        #region MVVM-ify ToolBar
        private void MenuHandler(ToolbarMessage msg)
        {
            // Only "disable_toolbar" and "enable_toolbar" change anything; any other toolbar
            // message text is ignored here.
            switch (msg.Message.ToString())
            {
            case "disable_toolbar":
                this.MenuEnabled = false;
                break;
            case "enable_toolbar":
                this.MenuEnabled = true;
                break;
            }
        }
        #endregion

        public string SelectedCompanyRealmID
        {
            get
            {
                return BizLogic.Authentication.UserInfo.GetRealmId();
            }
        }

        public string SelectedCompanyBaseUri
        {
            get
            {
                // Keeps only the digits of the base URI and wraps them; for example, a base URI of
                // "abc12de3" gives "[W123]".
                string baseuri = Regex.Replace(BizLogic.Authentication.UserInfo.GetBaseUri(), @"[^0-9]+", "");
                return "[W" + baseuri + "]";
            }
        }
        #endregion

        #region MVVM-ify Product Information Window
        public ICommand CloseProductInfoWindow
        {
            // The command is created on first read and then reused, so bindings always get the
            // same instance. The other commands follow the same pattern.
            get { return _closeProductInfoWindow ?? (_closeProductInfoWindow = new RelayCommand(i => OnCloseProductInfoWindow(), null)); }
        }
        private void OnCloseProductInfoWindow()
        {
            // The window name in the message selects which window the receiver closes.
            CloseWindowMessage productInformationWindowmessage = new CloseWindowMessage("ProductInformation");
            MessageProvider.Notify<CloseWindowMessage>(productInformationWindowmessage);
        }
        #endregion

        #region MVVM-ify MainWindow
        private ILogService logService = new FileLogService(typeof(MainWindowViewModel));
        private string generalMessage = "Fenrivex Windows Client - Message";
        public string GeneralMessage
        {
            get
            {
                return generalMessage;
            }
            set
            {
                // Raises a change notice only when the text really changes.
                if (generalMessage != value)
                {
                    generalMessage = value;
                    this.OnPropertyChanged("GeneralMessage");
                }
            }
        }

        #region Load Main Window
        public ICommand MainWindowLoaded
        {
            get { return _MainWindowLoaded ?? (_MainWindowLoaded = new RelayCommand(i => OnMainWindowLoaded(), null)); }
        }

        /// <summary>
        /// Reacts to company selection changes reported elsewhere, keeping the check mark in the
        /// Switch Company submenu in step with them.
        /// </summary>
        private void MenuUpdateHandler(MenuUpdateMessage msg)
        {
            switch(msg.Message.ToString())
            {
            case "CompanySelectionChange":
                // For a switch started from the menu, SwitchCompanyFromMenuNowHandler has already
                // moved the check mark, so it is not moved again here.
                if (!isSwitchCompanyInitiatedFromMenu)
                {
                    // Invoke runs on the UI thread and blocks until it finishes. MenuItem objects
                    // belong to the UI thread and cannot be changed from another one.
                    Application.Current.Dispatcher.Invoke(new Action(() => UpdateCurrentCompanySelectionInMenu(msg.value)));
                }
                break;

            case "CompanySelectionChanged":
                    // Ends a menu-started switch: the flag is cleared and the toolbar is asked to
                    // refresh on the UI thread.
                    if (isSwitchCompanyInitiatedFromMenu)
                    {
                        isSwitchCompanyInitiatedFromMenu = false;
                        Application.Current.Dispatcher.Invoke(new Action(() => { ToolbarMessage Datamsg = new ToolbarMessage("refresh_toolbar"); MessageProvider.Notify<ToolbarMessage>(Datamsg); }));
                    }
                    break;
            }

        }

        private void OnMainWindowLoaded()
        {
            // Announces that the main window has loaded; the receivers decide what to do next.
            MainWindowLoaded msg = new MainWindowLoaded();
            MessageProvider.Notify<MainWindowLoaded>(msg);
        }
        #endregion

        #region Close Main Window
        public ICommand CloseWindow
        {
            get { return _closewindow ?? (_closewindow = new RelayCommand(i => OnCloseMainWindow(), null)); }
        }

        private void OnCloseMainWindow()
        {
            CloseMainWindowMessage closewindowMsg = new CloseMainWindowMessage();
            // CloseAppCompletely tells the receiver to shut the application down, as opposed to
            // the CompanySwitch and RESTART_CONTROLLER closes further down.
            closewindowMsg.MessageData = CloseMainWindowMessage.EventMessage.CloseAppCompletely;
            MessageProvider.Notify<CloseMainWindowMessage>(closewindowMsg);
        }
        #endregion

        #region Menu Enabled/Disable
        private bool _menuEnabled;
        public bool MenuEnabled
        {
            get
            {
                return _menuEnabled;
            }
            set
            {
                // Change notices are raised only for real changes, so repeated enable or disable
                // messages do not fire bindings again.
                if (_menuEnabled != value)
                {
                    _menuEnabled = value;
                    this.OnPropertyChanged("MenuEnabled");
                }
            }
        }
        #endregion

        #region Interop between C++ and C# for Main Menu 
        /// <summary>
        /// The bound collection. The menu methods replace it with a new collection built from
        /// _menuItemList after each change, so the view rebinds to the updated tree.
        /// </summary>
        private ObservableCollection<MenuItem> _MainMenu = new ObservableCollection<MenuItem>();
        public ObservableCollection<MenuItem> MainMenu
        {
            get { return _MainMenu; }
            set
            {
                _MainMenu = value;
                this.OnPropertyChanged("MainMenu");
            }
        }

        private ICommand _dynamicMenuItemCommand;

        public ICommand DynamicMenuItemCommand
        {
            // Every dynamic entry sets itself as its CommandParameter, so the clicked MenuItem is
            // what reaches OnDynamicMenuItemClick.
            get { return _dynamicMenuItemCommand ?? (_dynamicMenuItemCommand = new RelayCommand(i => OnDynamicMenuItemClick(i), null)); }
        }

        private void OnDynamicMenuItemClick(object param)
        {
            // A parameter that is not a MenuItem gives null, and then neither branch below runs.
            System.Windows.Controls.MenuItem menuItem = param as System.Windows.Controls.MenuItem;         
            lock (_menulockInstance)
            {
                // Clicks are ignored until SetMenuItems has supplied a menu.
                if (_menuItemList != null)
                {
                    if ((menuItem != null) && (dynamicMenuDictionary.ContainsKey(menuItem.Uid)))
                    {
                        // The Uid leads back to the message that created the entry; that message's
                        // type decides how to find the URL.
                        DynamicMenuMessage menuMessage = dynamicMenuDictionary[menuItem.Uid] as DynamicMenuMessage;
                        if (menuMessage.type == DynamicMenuMessage.Type.FAVORITES)
                        {
                            string url = (menuMessage.Message as FavoritesViewModel).Url;
                            SendLoadUrlNotification(url);
						}
						else if (menuMessage.type == DynamicMenuMessage.Type.FAVORITESLIST)
						{
							// After a full load, each favorite maps to the whole list message, so
							// the clicked entry is found by matching its Uid against "Favourite:"
							// plus each item's ID.
							List<FavoritesViewModel> favoritesViewModelList = menuMessage.Message as List<FavoritesViewModel>;
							for (int favoriteIndex = 0; favoriteIndex < favoritesViewModelList.Count; ++favoriteIndex)
							{
								// For example, a click on Uid "Favourite:2" matches the list item
								// whose ID is 2, and that item's URL is loaded.
								if (("Favourite:" + favoritesViewModelList[favoriteIndex].ID).Equals(menuItem.Uid))
								{
                                    string url = favoritesViewModelList[favoriteIndex].Url;
                                    SendLoadUrlNotification(url);
									break;
								}
							}
						}
                    }
                    else if ((menuItem != null) && (menuItem.Uid.StartsWith("RealmID:")))
                    {
                        // Removes the prefix; "RealmID:12345" gives "12345".
                        string targetedRealmID = menuItem.Uid.Remove(0, "RealmID:".Length);
                        // Clicking the company that is already current does nothing.
                        if (!BizLogic.Authentication.UserInfo.GetRealmId().Equals(targetedRealmID))
                        {
                            // The switch is only requested here. The actual switch runs in
                            // SwitchCompanyFromMenuNowHandler if a SwitchCompanyFromMenuNowMessage
                            // comes back.
                            MessageProvider.Notify<CanSwitchCompanyFromMenuMessage>(new CanSwitchCompanyFromMenuMessage(param));             
                        }
                    }
                }
            }
        }

        private void SendLoadUrlNotification(string url)
        {
            // The browser side reads MessageName "LoadUrl" and takes the URL from MessageData.
            BrowserProcessMessage e = new BrowserProcessMessage();
            e.MessageName = "LoadUrl";
            e.MessageData = url;
            MessageProvider.Notify<BrowserProcessMessage>(e);
        }
        #endregion
               
        /// <summary>
        /// Moves the check mark to the entry whose Uid is "RealmID:" plus the given realm id. The loop stops
        /// after two changes (one uncheck and one check), or when the checked entry is already the
        /// right one. With an empty id the current entry is only unchecked.
        /// </summary>
        private void UpdateCurrentCompanySelectionInMenu(string selectedRealmID)
        {
            // The Switch Company submenu sits under the File menu.
            MenuItem companyListMenu = GetParentMenuItem("mnuFile>mnuSwitchCompany");
            // With no menu file the menu is empty and there is no company list to mark.
            if (companyListMenu == null) return;
            // To indicate if menu check/uncheck is done
            bool isChecked = false;

            // Example: entries A (checked), B and C, target B. A is unchecked and isChecked
            // becomes true. B is then checked, and since isChecked is already set, the loop stops
            // without looking at C.
            for (int i = 0; i < companyListMenu.Items.Count; i++)
            {
                // Separators and other non-MenuItem children are skipped.
                if (companyListMenu.Items[i] != null && companyListMenu.Items[i].GetType().Name.Equals("MenuItem"))
                {
                    MenuItem companyMenu = (MenuItem)companyListMenu.Items[i];

                    if (companyMenu.IsChecked)
                    {
                        // The right entry is already checked, so nothing needs to change.
                        if (companyMenu.Uid.Equals("RealmID:" + selectedRealmID))
                        {
                            break;
                        }
                        else
                        {
                            // Uncheck previous item
                            companyMenu.IsChecked = false;
                            // A second change ends the work, because the new entry was checked
                            // earlier in the list.
                            if (isChecked)
                            {
                                break;
                            }
                            else
                            {
                                isChecked = true;
                            }

                            // With no target there is nothing to check, so one uncheck is the
                            // whole job.
                            if (string.IsNullOrEmpty(selectedRealmID))
                            {
                                break;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(selectedRealmID) && companyMenu.Uid.Equals("RealmID:" + selectedRealmID))
                    {
                        // Check selected item
                        companyMenu.IsChecked = true;
                        // Stops here if the old entry was already unchecked earlier in the list;
                        // otherwise the loop goes on to find and uncheck it.
                        if (isChecked)
                        {
                            break;
                        }
                        else
                        {
                            isChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before any dynamic menu request or click does anything, since those all
        /// need _menuItemList.
        /// </summary>
        public void SetMenuItems(List<MenuItem> menuList)
        {
            lock (_menulockInstance)
            {
                _menuItemList = menuList;
                // The view gets a new collection over the given list. Later edits change the
                // MenuItems inside this list and then rebuild MainMenu.
                this.MainMenu = new ObservableCollection<MenuItem>(_menuItemList);
                this.OnPropertyChanged("MainMenu");
            }
        }

        /// <summary>
        /// Method returns the list of all dynamic menu items i.e. Favorites, Company and Help->Sample Apps menu items
        /// </summary>
        /// <returns>List of MenuItem</returns>
        public List<MenuItem> GetMenuItems()
        {
            // Returns the shared list itself, not a copy, so changes made by the caller affect the
            // menu directly.
            return _menuItemList;
        }

        #region DynamicMenuCUD
        /// <summary>
        ///  Method to add a new dynamic menu item
        /// </summary>
        /// <param name="inputMsg"> dynamic menu message</param>
        internal void AddNewMenuItems(object inputMsg)
        {
            // Called from HandleDynamicMenuRequest, which already holds the menu lock.
            if (_menuItemList != null)
            {
                // Finds the parent menu from the message type. The method returns null for an
                // unknown type or a missing menu, and then nothing is added.
                MenuItem dynamicMenu = GetParentMenuItemByDynamicMenuType(inputMsg);
                if(dynamicMenu==null)
                {
                    return;
                }
                switch (((DynamicMenuMessage)inputMsg).type)
                {
                    case DynamicMenuMessage.Type.FAVORITESLIST:
                        // Replaces all favorite entries with the list carried by the message.
                        LoadAllFavorites(inputMsg, dynamicMenu);
                        MainMenu = new ObservableCollection<MenuItem>(_menuItemList);
                        this.OnPropertyChanged("MainMenu");
                        break;
                        
                    case DynamicMenuMessage.Type.COMPANY:
                        // Appends one entry per realm. Entries already present under the submenu
                        // are not removed here.
                        UpdateCompanyListMenu(inputMsg, dynamicMenu);
                        MainMenu = new ObservableCollection<MenuItem>(_menuItemList);
                        this.OnPropertyChanged("MainMenu");
                        break;

                    default:
                        // Used for single additions such as one FAVORITES message.
                        MenuItem newMenuItem = CreateNewDynamicMenuItem(inputMsg);
                        if (newMenuItem != null)
                        {
                            // The separator goes in before the new entry, so the first favorite
                            // appears below it.
                            AddOrRemoveSeperatorForDynamicMenu(((DynamicMenuMessage)inputMsg).type, dynamicMenu, true);

                            if (dynamicMenu != null)
                            {
                                dynamicMenu.Items.Add(newMenuItem);
                            }

                            MainMenu = new ObservableCollection<MenuItem>(_menuItemList);
                            this.OnPropertyChanged("MainMenu");
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Treats the Favorites menu as two fixed entries followed by an optional separator at
        /// index 2. Only FAVORITES messages change it.
        /// </summary>
        private static void AddOrRemoveSeperatorForDynamicMenu(DynamicMenuMessage.Type type, MenuItem parentMenu, bool addSeperator)
        {
            // Two children means no separator yet, so adding the first favorite appends one.
            if (parentMenu.Items.Count == 2 && type == DynamicMenuMessage.Type.FAVORITES)
            {
                if (addSeperator)
                {
                    parentMenu.Items.Add(new Separator());
                }
            }
            // Three children means the separator is the only thing after the fixed entries, so
            // removing the last favorite drops it.
            if (parentMenu.Items.Count == 3 && type == DynamicMenuMessage.Type.FAVORITES)
            {
                if (!addSeperator)
                {
                    parentMenu.Items.RemoveAt(2);
                }
            }

        }

		private void LoadAllFavorites(object inputMsg, MenuItem parentMenu)
		{
			// A full load starts numbering again, so ids and dictionary keys run from 0 again.
			dynamicMenuDictionary.Clear();
			dynamicMenuId = -1;
			List<MenuItem> menuItemList = new List<MenuItem>();
			// Matching entries are collected first and removed afterwards, so no removal happens
			// while the loop is still walking Items.
			for (int i = 0; i < parentMenu.Items.Count; ++i)
			{
				if (parentMenu.Items[i].GetType().Name.Equals("MenuItem") && ((MenuItem)parentMenu.Items[i]).Uid.StartsWith("Favourite:"))
				{
					menuItemList.Add((MenuItem)parentMenu.Items[i]);
				}
			}

			for (int j = 0; j < menuItemList.Count; ++j)
			{
				parentMenu.Items.Remove(menuItemList[j]);
            }
            // The message body must be a List<FavoritesViewModel>.
            List<FavoritesViewModel> favoritesViewModelList = ((DynamicMenuMessage)inputMsg).Message as List<FavoritesViewModel>;
			// Same rule as AddOrRemoveSeperatorForDynamicMenu: the separator at index 2 is there
			// only while favorites exist.
			if (favoritesViewModelList.Count > 0 && parentMenu.Items.Count == 2)
			{
				parentMenu.Items.Add(new Separator());
			}
			else if (favoritesViewModelList.Count == 0 && parentMenu.Items.Count == 3)
			{
				parentMenu.Items.RemoveAt(2);
			}

			for (int i = 0; i < favoritesViewModelList.Count; ++i)
			{
				FavoritesViewModel favoritesViewModel = favoritesViewModelList[i];
				MenuItem newMenuItem = new MenuItem();
				string menuName = favoritesViewModel.FavoritesTitle;
				// Example: three favorites get the Uids "Favourite:0", "Favourite:1" and
				// "Favourite:2".
				dynamicMenuId++;
				newMenuItem.Uid = "Favourite:" + dynamicMenuId;
				// The id is written back to the model, so later UPDATE and DELETE messages can
				// rebuild the same Uid.
				favoritesViewModel.ID = dynamicMenuId;
				// In WPF headers a single underscore marks an access key, so each one is doubled
				// to show a literal underscore.
				newMenuItem.Header = menuName.Replace("_", "__");
				newMenuItem.Name = GetMenuEntryName(menuName);
				newMenuItem.Command = DynamicMenuItemCommand;
				newMenuItem.CommandParameter = newMenuItem;
				// Every entry maps to the same list message, which OnDynamicMenuItemClick depends
				// on.
				dynamicMenuDictionary.Add(newMenuItem.Uid, inputMsg);
				newMenuItem.Visibility = Visibility.Visible;
				if (parentMenu != null)
				{
					parentMenu.Items.Add(newMenuItem);
				}
			}
		}

        private void UpdateCompanyListMenu(object inputMsg, MenuItem parentMenu)
        {
            // A body that is not a list of realm details adds nothing.
            List<BizLogic.Authentication.UserInfo.RealmDetail> realmDetailList = ((DynamicMenuMessage)inputMsg).Message as List<BizLogic.Authentication.UserInfo.RealmDetail>;
            if (realmDetailList != null)
            {
                for (int index = 0; index < realmDetailList.Count; ++index)
                {
                    BizLogic.Authentication.UserInfo.RealmDetail realmDetail = realmDetailList[index];
                    MenuItem newMenuItem = new MenuItem();
                    // The "RealmID:" prefix is what the click handler and
                    // UpdateCurrentCompanySelectionInMenu look for.
                    newMenuItem.Uid = "RealmID:" + realmDetail.realm;
                    newMenuItem.Header = realmDetail.CompanyNameWithStatus.Replace("_", "__");
                    newMenuItem.Command = DynamicMenuItemCommand;
                    newMenuItem.CommandParameter = newMenuItem;
                    // The realm that is current when the list is built starts out checked.
                    if (BizLogic.Authentication.UserInfo.GetRealmId().Equals(realmDetail.realm))
                    {
                        newMenuItem.IsChecked = true;
                    }

                    newMenuItem.Visibility = Visibility.Visible;
                    if (parentMenu != null)
                    {
                        parentMenu.Items.Add(newMenuItem);
                    }
                }
            }

        }

        /// <summary>
        ///  Method to delete a dynamic menu Item
        /// </summary>
        /// <param name="inputMsg"> dynamic menu message</param>
        internal void RemoveMenuItem(object inputMsg)
        {
            string parentMenuName = string.Empty;
            string menuIdentifierForDynamicMenu = string.Empty;
            string nameMenuEntry = string.Empty;

            if (_menuItemList != null)
            {

                // Only FAVORITES builds an entry key here; COMPANY and HELP only choose a parent
                // menu.
                if (((DynamicMenuMessage)inputMsg).type == DynamicMenuMessage.Type.FAVORITES)
                {
                    parentMenuName = "mnuFavorites";
                    FavoritesViewModel favouriteMessage = ((DynamicMenuMessage)inputMsg).Message as FavoritesViewModel;
                    menuIdentifierForDynamicMenu = "Favourite:" + favouriteMessage.ID;
                }
                else if (((DynamicMenuMessage)inputMsg).type == DynamicMenuMessage.Type.COMPANY)
                {
                    parentMenuName = "mnuFile>mnuSwitchCompany";
                }
                else if (((DynamicMenuMessage)inputMsg).type == DynamicMenuMessage.Type.HELP)
                {
                    parentMenuName = "mnuWindow";
                }

                MenuItem parentMenu = null;
                if (!string.IsNullOrEmpty(parentMenuName))
                {
                    parentMenu = GetParentMenuItem(parentMenuName);
                }

                // If the parent menu is named but not found, the error is logged and nothing is
                // removed.
                if (!string.IsNullOrEmpty(parentMenuName) && parentMenu == null)
                {
                    logService.Error("MainWindowViewModel::RemoveMenuItem(), Unable to find parent menu with name" + parentMenuName);
                    return;
                }

                MenuItem removeMenuEntry = null;
                List<MenuItem> menuList = _menuItemList;

                // Only entries this class created and recorded in the dictionary can be removed.
                if (dynamicMenuDictionary.ContainsKey(menuIdentifierForDynamicMenu))
                {
                    if (string.IsNullOrEmpty(parentMenuName))
                    {
                        // static menu
                        removeMenuEntry = DoesMenuItemExist(nameMenuEntry, menuList, false);
                        if (removeMenuEntry != null)
                        {
                            _menuItemList.Remove(removeMenuEntry);
                        }
                    }
                    else
                    {
                        // The entry is looked up among the parent's direct children by Uid.
                        removeMenuEntry = GetDynamicMenuItem(menuIdentifierForDynamicMenu, parentMenu);
                        if (removeMenuEntry != null)
                        {
                            parentMenu.Items.Remove(removeMenuEntry);
                            // If the removed favorite was the last one, the separator goes too.
                            AddOrRemoveSeperatorForDynamicMenu(((DynamicMenuMessage)inputMsg).type, parentMenu, false);
                        }
                    }
                    // The dictionary entry is dropped even when no matching MenuItem was found.
                    dynamicMenuDictionary.Remove(menuIdentifierForDynamicMenu);
                }

                // When nothing was removed, MainMenu is not rebuilt.
                if (removeMenuEntry == null)
                {
                    logService.Error("MainWindowViewModel::RemoveMenuItem(), Unable to find menu item: " + nameMenuEntry);
                    return;
                }

                MainMenu = new ObservableCollection<MenuItem>(_menuItemList);
                this.OnPropertyChanged("MainMenu");
            }
        }

        /// <summary>
        ///  Method to update a dynamic menu item
        /// </summary>
        /// <param name="inputMsg"> dynamic menu message</param>
        internal void UpdateMenuItem(object inputMsg)
        {
            string menuIdentifierForDynamicMenu = string.Empty;

            string nameMenuEntry = string.Empty;

            if (_menuItemList != null)
            {
                MenuItem parentMenu = GetParentMenuItemByDynamicMenuType(inputMsg);
                if (parentMenu == null)
                {
                    return;
                }

                bool success = false;
                // A single favorite is renamed by finding the Uid built from its ID.
                if (((DynamicMenuMessage)inputMsg).type == DynamicMenuMessage.Type.FAVORITES)
                {
                    FavoritesViewModel favouriteMessage = ((inputMsg) as DynamicMenuMessage).Message as FavoritesViewModel;
                    menuIdentifierForDynamicMenu = "Favourite:" + favouriteMessage.ID;
                    nameMenuEntry = favouriteMessage.FavoritesTitle;
                    success = UpdateMenuEntry(parentMenu, menuIdentifierForDynamicMenu, nameMenuEntry);
                }
                else if (((DynamicMenuMessage)inputMsg).type == DynamicMenuMessage.Type.FAVORITESLIST)
                {
                    List<FavoritesViewModel> favoriteList = (((DynamicMenuMessage)inputMsg).Message as List<FavoritesViewModel>);
                    for (int i = 0; i < favoriteList.Count; i++)
                    {
                        menuIdentifierForDynamicMenu = "Favourite:" + favoriteList[i].ID;
                        nameMenuEntry = favoriteList[i].FavoritesTitle;
                        // Using |= means success is true if at least one entry in the list was
                        // renamed.
                        success |= UpdateMenuEntry(parentMenu, menuIdentifierForDynamicMenu, nameMenuEntry);
                    }
                }
                // MainMenu is rebuilt only when some header changed.
                if (success)
                {
                    MainMenu = new ObservableCollection<MenuItem>(_menuItemList);
                    this.OnPropertyChanged("MainMenu");
                }
            }
        }

        private MenuItem GetParentMenuItemByDynamicMenuType(object inputMsg)
        {
            MenuItem parentMenu = null;
            string parentMenuName = string.Empty;
            // COMPANY maps to the Switch Company submenu, both favorite types map to Favorites,
            // and HELP maps to the menu named "mnuWindow".
            switch (((DynamicMenuMessage)inputMsg).type)
            {
                case DynamicMenuMessage.Type.COMPANY:
                    parentMenuName = "mnuFile>mnuSwitchCompany";
                    break;

                case DynamicMenuMessage.Type.FAVORITES:
                case DynamicMenuMessage.Type.FAVORITESLIST:
                    parentMenuName = "mnuFavorites";
                    break;

                case DynamicMenuMessage.Type.HELP:
                    parentMenuName = "mnuWindow";
                    break;

                default:
                    logService.Error("MainWindowViewModel::GetParentMenuItemByDynamicMenuType(), Unknown Message Type" + ((DynamicMenuMessage)inputMsg).type);
                    break;

            }


            if (!string.IsNullOrEmpty(parentMenuName))
            {
                parentMenu = GetParentMenuItem(parentMenuName);
            }

            // A known type whose menu is missing is logged; an unknown type was already logged
            // above and also gives null.
            if (!string.IsNullOrEmpty(parentMenuName) && parentMenu == null)
            {
                logService.Error("MainWindowViewModel::GetParentMenuItemByDynamicMenuType(), Unable to find parent menu with name" + parentMenuName);
                return null;
            }

            return parentMenu;

        }

        private bool UpdateMenuEntry(MenuItem parentMenu, string dynamicMenuId, string nameMenuEntry)
        {
            bool success = true;
            MenuItem updateMenuEntry = null;

            // The entry must be recorded in the dictionary and also present as a direct child of
            // the parent.
            if (dynamicMenuDictionary.ContainsKey(dynamicMenuId))
            {
                if (parentMenu != null)
                {
                    ItemCollection originalCollection = parentMenu.Items;
                    // Separators become null slots in this list, and DoesMenuItemExistWithKey
                    // skips them.
                    List<MenuItem> menuItemList = GetMenuItemListFromCollection(originalCollection);
                    updateMenuEntry = DoesMenuItemExistWithKey(dynamicMenuId, menuItemList);
                    if (updateMenuEntry != null)
                    {
                        // Underscores are doubled as in LoadAllFavorites, so the new title shows
                        // literally.
                        updateMenuEntry.Header = nameMenuEntry.Replace("_", "__");
                    }
                }
            }

            if (updateMenuEntry == null)
            {
                success = false;
                logService.Error("MainWindowViewModel::UpdateMenuEntry(), Unable to find menu item: " + nameMenuEntry);
            }

            return success;
        }

        internal static List<MenuItem> GetMenuItemListFromCollection(ItemCollection collection)
        {
            // The array has the same length as the collection, so each MenuItem keeps its index
            // and other children stay null.
            MenuItem[] menuItemList = new MenuItem[collection.Count];
            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i] != null && collection[i].GetType().Name.Equals("MenuItem"))
                {
                    menuItemList[i] = (MenuItem)collection[i];
                }
            }
            return new List<MenuItem>(menuItemList);
        }

        private MenuItem CreateNewDynamicMenuItem(object inputMsg)
        {
            string menuName = string.Empty;
            MenuItem newMenuItem = new MenuItem();
            // The counter goes up for every call, whatever the message type.
            dynamicMenuId++;

            // Only FAVORITES messages set a Uid and title from the message, and the new id is
            // written back to the model.
            if (((DynamicMenuMessage)inputMsg).type == DynamicMenuMessage.Type.FAVORITES)
            {
                FavoritesViewModel favouriteMessage = ((inputMsg) as DynamicMenuMessage).Message as FavoritesViewModel;
                menuName = favouriteMessage.FavoritesTitle;
                newMenuItem.Uid = "Favourite:" + dynamicMenuId;
                favouriteMessage.ID = dynamicMenuId;
            }

            newMenuItem.Header = menuName.Replace("_", "__");
            newMenuItem.Name = GetMenuEntryName(menuName);
            newMenuItem.Command = DynamicMenuItemCommand;
            newMenuItem.CommandParameter = newMenuItem;
            // Dictionary.Add throws if the Uid is already a key. The rising counter keeps favorite
            // Uids distinct.
            dynamicMenuDictionary.Add(newMenuItem.Uid, inputMsg);
            newMenuItem.Visibility = Visibility.Visible;
            return newMenuItem;
        }

        private static string GetMenuEntryName(string newMenuEntry)
        {
            // Example: " My_Fav Page! " becomes "mnuMy_Fav Page!", then "mnuMy_FavPage" after the
            // regex, then "mnuMyFavPage" once underscores are removed.
            string menuItemName = "mnu" + newMenuEntry.Trim();
            menuItemName = Regex.Replace(menuItemName, @"[^A-Za-z0-9_]+", "");
            menuItemName = menuItemName.Replace("_", (string.Empty));
            return menuItemName;
        }


        private MenuItem GetParentMenuItem(string parentMenuName)
        {
            // A ">" path walks down one level per segment; a plain name is looked up only among
            // the top-level items.
            if (parentMenuName.Contains(">"))
            {
                string[] subMenuItems = parentMenuName.Split(new char[] { '>' });
                //check the 1st top level menu
                List<MenuItem> menuList = new List<MenuItem>();
                // The top level is copied into its own list, so clearing menuList for deeper
                // levels leaves _menuItemList untouched.
                for (int i = 0; i < _menuItemList.Count; i++)
				{
                    // Get the 1st menu sub items
                    menuList.Add(_menuItemList[i]);
                }

                // Example: "mnuFile>mnuSwitchCompany" finds mnuFile at the top level, moves to its
                // MenuItem children, and returns mnuSwitchCompany from there.
                for (int j = 0; j < subMenuItems.Length; j++)
                {
                    MenuItem subMenuItemExist = DoesMenuItemExist(subMenuItems[j], menuList, false);

                    // A missing segment is logged as fatal. If the last segment is never matched,
                    // the method returns null after the loop.
                    if (subMenuItemExist == null)
					{
                        logService.Fatal("MainWindowViewModel::GetParentMenuItem - MenuItem expected to be present itemName=" + subMenuItems[j]);
					}
                    else if (j + 1 == subMenuItems.Length)
					{
                        return subMenuItemExist;
					}
                    else // (j+1 != subMenuItems.Length)
					{
                        // Moves down one level: from here on, only the found item's MenuItem
                        // children are searched.
                        menuList.Clear();

                        // Get the next level menu items
                        for (int k = 0; k < subMenuItemExist.Items.Count; k++)
                        {
                            if (subMenuItemExist.Items[k] != null && subMenuItemExist.Items[k].GetType().Name.Equals("MenuItem"))
                            {
                                menuList.Add((MenuItem)subMenuItemExist.Items[k]);
                            }
                        }
					}
                }// End of for(int j = 0;j< subMenuItems.Length;j++)

                return null;
            }
            else
            {
                // This branch expects SetMenuItems to have run, since it reads _menuItemList.
                return DoesMenuItemExist(parentMenuName, _menuItemList, false);
            }
        }

        private static MenuItem DoesMenuItemExist(string menuName, List<MenuItem> menuItemList, bool checkRecursively)
        {
            MenuItem foundMenuItem = null;
            foreach (MenuItem menu in menuItemList)
            {
                // Matching is by Name, not Uid. Every call in this class passes false, so only the
                // given list is searched.
                if (menu != null && menu.Name.Equals(menuName))
                {
                    foundMenuItem = menu;
                    break;
                }
                else if (checkRecursively && menu != null && menu.Items != null && menu.Items.Count > 0)
                {
                    // With recursion on, separators become null slots, and those are skipped by
                    // the null check above.
                    MenuItem[] subMenuItems = new MenuItem[menu.Items.Count];

                    for (int i = 0; i < menu.Items.Count; i++)
                    {
                        if (menu.Items[i] != null && menu.Items[i].GetType().Name.Equals("MenuItem"))
                        {
                            subMenuItems[i] = (MenuItem)menu.Items[i];
                        }
                    }
                    List<MenuItem> subMenuItemList = new List<MenuItem>(subMenuItems);
                    foundMenuItem = DoesMenuItemExist(menuName, subMenuItemList, checkRecursively);
                    if (foundMenuItem != null)
                    {
                        break;
                    }
                }
            }
            return foundMenuItem;
        }

        private static MenuItem DoesMenuItemExistWithKey(string menuId, List<MenuItem> menuItemList)
        {
            MenuItem foundMenuItem = null;
            foreach (MenuItem menu in menuItemList)
            {
                // Matching is by Uid, the key used in dynamicMenuDictionary.
                if (menu != null && menu.Uid.Equals(menuId))
                {
                    foundMenuItem = menu;
                    break;
                }
            }
            return foundMenuItem;
        }

        private static MenuItem GetDynamicMenuItem(string dynamicMenuId, MenuItem parentMenu)
        {
            if ((parentMenu.Items != null) && (parentMenu.Items.Count > 0))
            {
                for (int subItemIndex = 0; subItemIndex < parentMenu.Items.Count; subItemIndex++)
                {
                    if (parentMenu.Items[subItemIndex] != null && parentMenu.Items[subItemIndex].GetType().Name.Equals("MenuItem"))
                    {
                        // Only direct children are checked; entries in deeper submenus are not
                        // found.
                        if (((MenuItem)parentMenu.Items[subItemIndex]).Uid == dynamicMenuId)
                        {
                            return (MenuItem)parentMenu.Items[subItemIndex];
                        }
                    }

                }
            }
            return null;
        }
        #endregion

        #region CP Browse Nondicial
        /// <summary>
        /// Handles Dynamic Menu Request(Add,Update,Delete)
        /// </summary>
        /// <param name="msg">Dynamic Menu Message</param>
        public void HandleDynamicMenuRequest(DynamicMenuMessage msg)
        {
            // A null message is ignored.
            if (msg != null)
            {
                // The lock keeps menu edits from overlapping with each other, with SetMenuItems
                // and with click handling.
                lock (_menulockInstance)
                {
                    // Perform Menu Operation Based on Action type
                    switch (msg.action)
                    {
                        case DynamicMenuMessage.Action.ADD:
                            // Only additions are timed, and the log entry is tagged with the
                            // message type.
                            Stopwatch stopWatch = TimeLog.StartWatch(); // start time
                            AddNewMenuItems(msg);
                            TimeLog.StopAndLogWatch(stopWatch, "MainWindowViewModel.HandleDynamicMenuRequest::" + msg.type); // end time
                            break;
                        case DynamicMenuMessage.Action.DELETE:
                            this.RemoveMenuItem(msg);
                            break;
                        case DynamicMenuMessage.Action.UPDATE:
                            this.UpdateMenuItem(msg);
                            break;
                        default:
                            // An action outside ADD, DELETE and UPDATE is logged, and the menu is
                            // left unchanged.
                            logService.Error(String.Format("MainWindowViewModel::HandleDynamicMenuRequest(), Unknown Message Type: {0}", msg.type));
                            break;
                    }
                }
            }
        }
        #endregion

        #region CP Browse
        #region Switch company
        /// <summary>
        /// Runs a company switch started from the Switch Company submenu; the message body must be
        /// the clicked MenuItem.
        /// </summary>
        private void SwitchCompanyFromMenuNowHandler(SwitchCompanyFromMenuNowMessage msg)
        {
            // Set first, so the CompanySelectionChange that follows does not move the check mark
            // again.
            isSwitchCompanyInitiatedFromMenu = true;
            MenuItem menuItem = msg.Message as MenuItem;
            // Turns the clicked entry's Uid, such as "RealmID:12345", back into "12345".
            string targetedRealmID = menuItem.Uid.Remove(0, "RealmID:".Length);
            UpdateCurrentCompanySelectionInMenu(targetedRealmID);
            // The clicked entry is checked directly as well, in case the update loop did not reach
            // it.
            menuItem.IsChecked = true;

            List<string> companyDetails = new List<string>();
            // The receiver gets the list in this order: the realm's base URL first, then the realm
            // id.
            companyDetails.Add(BizLogic.Authentication.UserInfo.GetRealmBaseUrl(targetedRealmID));
            companyDetails.Add(targetedRealmID);

            CloseMainWindowMessage closewindowMsg = new CloseMainWindowMessage(companyDetails);
            closewindowMsg.MessageData = CloseMainWindowMessage.EventMessage.CompanySwitch;
            // The main window is closed with CompanySwitch, so the receiver can reopen it for the
            // chosen company.
            MessageProvider.Notify<CloseMainWindowMessage>(closewindowMsg);
        }
        #endregion
        #endregion

        private ICommand _restartCommand;
        public ICommand RestartCommand
        {
            get { return _restartCommand ?? (_restartCommand = new RelayCommand(i => OnRestart(), null)); }
        }

        private void OnRestart()
        {
            CloseMainWindowMessage closewindowMsg = new CloseMainWindowMessage();
            // RESTART_CONTROLLER asks the receiver to restart rather than exit or switch
            // companies.
            closewindowMsg.MessageData = CloseMainWindowMessage.EventMessage.RESTART_CONTROLLER;
            MessageProvider.Notify<CloseMainWindowMessage>(closewindowMsg);
        }
        #endregion
    }
}
