/*
 * Controls the main menu. It picks a menu builder from the MenuConfigType app setting, hands the
 * builder one shared relay command, and passes on the builder's menu and items, with empty
 * fallbacks. Helper methods find items by Name up to two levels below the top-level items, so they
 * can read a checked state, enable or disable items, or show or hide them. A toolbar message sets
 * a flag that decides both whether the command can execute and whether it runs. An executed
 * command goes to the command manager and is then tracked for analytics.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Configuration;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.Features.QBCommands;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.QBView.Factory;

namespace Intuit.FenriVex.QBOWinClient.QBView
{
    public class MenuManager
    {
        /// <summary>
        /// It is static, so the value read by the most recently constructed instance is shared by
        /// all of them; it stays empty when the setting is absent.
        /// </summary>
        private static string configType = string.Empty;
        private IMenuBuilder MenuBuilder;
        /// <summary>
        /// Starts false, so until an enable_toolbar message arrives, the generic command cannot
        /// execute, and HandleCommand drops commands unless UnitTestMode is set.
        /// </summary>
        private bool MenuEnabled;
        private ICommand _GenericQBCommand;

        ILogService logService = new FileLogService(typeof(MenuManager));

        public MenuManager(IMessageProvider msgProvider)
        {
            if (ConfigurationManager.AppSettings["MenuConfigType"] != null)
            {
                configType = ConfigurationManager.AppSettings["MenuConfigType"].ToString();
            }

            if (msgProvider != null)
            {
                // MenuHandler is the only code that changes MenuEnabled.
                msgProvider.Register<ToolbarMessage>(MenuHandler);
            }

            MenuBuilder = MenuBuilderFactory.GetMenuBuilder(configType);
            if (MenuBuilder != null)
            {
                // Reading GenericQBCommand here creates the single RelayCommand, so the builder
                // and every later caller share one instance.
                MenuBuilder.SetGenericCommand(GenericQBCommand);
            }
        }

        public Menu GetMainMenu()
        {
            // With no builder for the configured type the menu is empty, as with no menu file.
            return MenuBuilder?.GetMainMenu() ?? new Menu();

        }

        public List<MenuItem> GetMenuItems()
        {
            // A builder with no menu file gives null; callers get an empty list, so the main
            // window shows an empty menu.
            return MenuBuilder?.GetMenuItems() ?? new List<MenuItem>();
        }

        /// <summary>
        /// Sets a fixed background color and white text on the top-level items. Among each
        /// top-level item's direct children, only enabled MenuItems get black text; disabled items
        /// and other entries, such as separators, are left as they are.
        /// </summary>
        Menu ApplyStylesToMenu(Menu menu)
        {
            Color color = (Color)ColorConverter.ConvertFromString("#2d4968");
            SolidColorBrush blackBrush = new SolidColorBrush(Colors.Black);
            SolidColorBrush whiteBrush = new SolidColorBrush(Colors.White);
            menu.Background = new SolidColorBrush(color);
            foreach (MenuItem item in menu.Items)
            {
                item.Foreground = whiteBrush;
                foreach (object childItem in item.Items)
                {
                    // The match uses the exact runtime type name, so subclasses of MenuItem are
                    // skipped.
                    if ("MenuItem".Equals(childItem.GetType().Name) && ((MenuItem)childItem).IsEnabled)
                    {
                        ((MenuItem)childItem).Foreground = blackBrush;
                    }
                }
            }

            return menu;
        }

        /// <summary>
        /// Searches only the direct children of each top-level item and returns the checked state
        /// of the first child whose Name equals mName; a deeper item or no match gives false.
        /// </summary>
        public bool IsmenuItemChecked(List<MenuItem> menu, string mName)
        {
            foreach (MenuItem item in menu)
            {

                foreach (object childItem in item.Items)
                {
                    if ("MenuItem".Equals(childItem.GetType().Name) && ((MenuItem)childItem).Name.Equals(mName))
                    {
                        if (((MenuItem)childItem).IsChecked)
                        {
                            return true;
                        }
                        else
                            return false;

                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Changes children and grandchildren of the top-level items, never the top-level items
        /// themselves. Each change is recorded with QBCommandUtils.UpdateDisabledMenuCommandList;
        /// HandleQBCommandExecuted consults QBCommandUtils.IsDisabledCommand before it runs a
        /// command.
        /// </summary>
        public void ChangeMenuItemEnabledState(List<MenuItem> menu, List<string> mNames, bool enabledState)
        {

            int mCount = mNames.Count;
            int totalCount = 0;
            foreach (MenuItem item in menu)
            {
                foreach (object childItem in item.Items)
                {
                    // A matching child is changed, but its own children are not searched; the walk
                    // goes down one level only for a child that does not match.
                    if ("MenuItem".Equals(childItem.GetType().Name) && mNames.Contains(((MenuItem)childItem).Name))
                    {
                        ((MenuItem)childItem).IsEnabled = enabledState;
                        totalCount = totalCount + 1;
                        QBCommandUtils.UpdateDisabledMenuCommandList(((MenuItem)childItem).Name, enabledState);
                    }
                    else if ("MenuItem".Equals(childItem.GetType().Name) && ((MenuItem)childItem).HasItems)
                    {
                        foreach (object obj in ((MenuItem)childItem).Items)
                        {
                            if ("MenuItem".Equals(obj.GetType().Name) && mNames.Contains(((MenuItem)obj).Name))
                            {
                                ((MenuItem)obj).IsEnabled = enabledState;
                                totalCount = totalCount + 1;
                                QBCommandUtils.UpdateDisabledMenuCommandList(((MenuItem)obj).Name, enabledState);                            
                            }
                        }
                    }
                    // Stops once the number of changes equals the number of names. For example, if
                    // both of two names are found under the first top-level item, later top-level
                    // items are never visited.
                    if (totalCount == mCount)
                    {
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Uses the same walk as ChangeMenuItemEnabledState but sets Visibility, with Collapsed for
        /// hidden. A top-level item whose Name is listed is changed itself, and its children are
        /// not searched.
        /// </summary>
        public void ChangeMenuItemVisibilityStatus(List<MenuItem> menu, List<string> mNames, bool isVisible)
        {
            int mCount = mNames.Count;
            int totalCount = 0;
            foreach (MenuItem item in menu)
            {
                if (mNames.Contains(item.Name))
                {
                    if (isVisible)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    foreach (object childItem in item.Items)
                    {
                        if ("MenuItem".Equals(childItem.GetType().Name) && mNames.Contains(((MenuItem)childItem).Name))
                        {
                            if (isVisible)
                            {
                                ((MenuItem)childItem).Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ((MenuItem)childItem).Visibility = Visibility.Collapsed;
                            }
                            totalCount = totalCount + 1;
                        }
                        else if ("MenuItem".Equals(childItem.GetType().Name) && ((MenuItem)childItem).HasItems)
                        {
                            foreach (object obj in ((MenuItem)childItem).Items)
                            {
                                if ("MenuItem".Equals(obj.GetType().Name) && mNames.Contains(((MenuItem)obj).Name))
                                {
                                    if (isVisible)
                                    {
                                        ((MenuItem)obj).Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        ((MenuItem)obj).Visibility = Visibility.Collapsed;
                                    }
                                   
                                    totalCount = totalCount + 1;
                                }
                            }
                        }

                        // Only changes to children and grandchildren count here, and the count is
                        // checked after each child of a top-level item that does not match.
                        if (totalCount == mCount)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only these two message strings change MenuEnabled; any other toolbar message leaves it
        /// unchanged.
        /// </summary>
        private void MenuHandler(ToolbarMessage msg)
        {

            switch (msg.Message.ToString())
            {
                case "disable_toolbar":
                    MenuEnabled = false;
                    break;

                case "enable_toolbar":
                    MenuEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// It is checked after the enabled test, so it drops commands even when MenuEnabled or
        /// UnitTestMode would let them through.
        /// </summary>
        internal static bool IgnoreShortcutRequests = false;
        ///<summary>
        /// Shipped Class Member.
        /// Member is added to ensure issues arising out of automation are scoped down to automation alone.
        ///</summary>
        public static bool UnitTestMode = false;

        /// <summary>
        /// Created on first read and then cached. CanExecute reports MenuEnabled, and Execute
        /// passes the command parameter to HandleQBCommandExecuted.
        /// </summary>
        public ICommand GenericQBCommand
        {
            get
            {

                if (_GenericQBCommand == null)
                {
                    _GenericQBCommand = new RelayCommand(param => this.HandleQBCommandExecuted(param), param => this.GenericQBCommandCanExecute(param));
                }
                return _GenericQBCommand;
            }
        }

        public bool GenericQBCommandCanExecute(object obj)
        {
            return MenuEnabled;
        }

        public void HandleQBCommandExecuted(object obj)
        {
            // A command that QBCommandUtils reports as disabled, by its string id, is dropped
            // without a log entry; a null id skips this check and is logged by HandleCommand.
            if (obj != null && QBCommandUtils.IsDisabledCommand(obj.ToString()))
            {
                return;
            }
            else
            {
                HandleCommand(obj);
            }
        }
        
        /// <summary>
        /// The guards run in this order: null id, then the enabled state, then
        /// IgnoreShortcutRequests. Only a command that passes all three is executed and then
        /// tracked.
        /// </summary>
        public void HandleCommand(object obj)
        {
            if (null == obj)
            {
                logService.Error("MenuManager::HandleQBCommandExecuted(), Unable to process command, CmdId is null");
                return;
            }

            // Don't execute commands if toolbar is disabled
            // In case of UnitTest Mode, Menu Execute handlers(like SSPM) are to be tested
            if (!MenuEnabled && !UnitTestMode)
            {
                return;
            }

            if (IgnoreShortcutRequests)
            {
                return;
            }

            QBCommandManager.Instance.ExecuteQBCommand(obj);
            // Tracking runs only after ExecuteQBCommand returns, so an exception thrown there
            // means no analytics event is sent.
            SendTrackingEvent(obj); 
}
        
        /// <summary>
        /// The action name is the item-selected constant and the menu item's text, joined by an
        /// underscore with the invariant culture. The category becomes shortcut instead of menu
        /// item when QBCommandUtils reports a key pressed.
        /// </summary>
        void SendTrackingEvent(object obj)
        {
            try
            {
                Dictionary<string, object> trackData = new Dictionary<string, object>();

                string actionname = string.Empty;
                actionname = string.Format(CultureInfo.InvariantCulture, "{0}_{1}",
                    QBDAnalyticsEvent.ACTION_ITEM_SELECTED, QBCommandUtils.GetMenuItemText(obj.ToString()));

                string category = QBDAnalyticsEvent.CATEGORY_MENU_ITEM;
                if (QBCommandUtils.IsAnyKeyPressed()) category = QBDAnalyticsEvent.CATEGORY_SHORTCUT;

                trackData.Add(QBDAnalyticsEvent.SEGMENT_CATEGORY_KEY, category);
                trackData.Add(QBDAnalyticsEvent.SEGMENT_ACTION_KEY, actionname);

                QBAnalyticsWebTracker.Instance.TrackEvent(category, actionname, trackData);
            }
            catch(Exception ex)
            {
                // Any failure while building or sending the event goes to the view exception
                // handler, so tracking cannot disturb the command that has already run.
                ExceptionHandlerQBView.HandleQBViewException(ex, "MenuManager");
            }
        }
    }
}
