/*
 * Static helpers over the shared QBCommandCentral collections: they turn menu-item models into key
 * bindings, build redirect URLs, answer menu-text and redirect lookups, track which menu commands
 * are disabled, map a page URL back to a command id, and poll the keyboard. Every method reads or
 * changes the same singleton state, so results depend on the menu-item dictionary having been
 * filled before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using System.Windows.Input;
using Intuit.FenriVex.BizLogic.Authentication;
using System.Configuration;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public static class QBCommandUtils
    {
        public static void AddQBCommandHotKeys(QBMenuItemCommandModel qbcHotKeys, ICommand genericQBCommand)
        {
            try
            {
                if (qbcHotKeys == null)
                    return;
                KeyBinding keyBinding;

                // An empty modifier makes a plain key binding. QBKey is parsed case-sensitively
                // while the modifier ignores case, so QBKey "N" with modifier "control" gives
                // Ctrl+N. A bad name throws inside Enum.Parse, is logged below, and no binding is
                // added.
                if (string.IsNullOrEmpty(qbcHotKeys.QBModifierKey))
                {
                    keyBinding = new KeyBinding()
                          {
                              Command = genericQBCommand,
                              CommandParameter = qbcHotKeys.QBCommandId,
                              Key = (Key)Enum.Parse(typeof(Key), qbcHotKeys.QBKey)  
                          };

                }
                else
                {
                    keyBinding = new KeyBinding()
                    {
                        Command = genericQBCommand,
                        CommandParameter = qbcHotKeys.QBCommandId,
                        Key = (Key)Enum.Parse(typeof(Key), qbcHotKeys.QBKey),
                        Modifiers = (ModifierKeys)Enum.Parse(typeof(ModifierKeys), qbcHotKeys.QBModifierKey, true)
                    };
                }

                QBCommandCentral.Instance.IBCollectionHotKeys.Add(keyBinding);

            }
            catch (Exception ex)
            {
                ExceptionHandlerQBCommands.HandleQBCommandsException(ex, "QBCommandUtils");
            }
        }

        #region methods to be called from Menu (MenuItems.xaml from MinimalUI)

        public static string GetRedirectUrl(string action)
        {
            try
            {
                string currentCompUri = UserInfo.GetBaseUriWithoutClusterInfo();
                string defaultRedirectUrl = ToString(ConfigurationManager.AppSettings["QboDefaultRedirectUrl"]);
                if (QBCommandCentral.Instance.DictQBMenuItemCommands.ContainsKey(action))
                {
                    return currentCompUri + QBCommandCentral.Instance.DictQBMenuItemCommands[action].QBRedirectUrl;
                }

                // The result is the base URI followed directly by the relative path, with no
                // separator inserted; if the QboDefaultRedirectUrl setting is absent, ToString
                // gives null and the concatenation yields the bare base URI.
                return currentCompUri + defaultRedirectUrl;
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBCommands.HandleQBCommandsException(ex, "QBCommandUtils");
                // On any failure the error is logged and the caller receives null instead of a
                // URL.
                return null;
            }

        }
        /// <summary>
        /// True only for ids with a menu-item entry whose redirect URL is non-empty;
        /// RedirectQBCommandHandler relies on this so the entry is known to exist before it reads
        /// it.
        /// </summary>
        public static bool IsRedirectQBCommand(string commandId)
        {
            if (QBCommandCentral.Instance.DictQBMenuItemCommands.ContainsKey(commandId))
            {
                if (!String.IsNullOrEmpty(QBCommandCentral.Instance.DictQBMenuItemCommands[commandId].QBRedirectUrl))
                {
                    return true;
                }
            }
            return false;
        }
        public static string GetMenuItemText(string action)
        {
            if (QBCommandCentral.Instance.DictQBMenuItemCommands.ContainsKey(action))
            {
                return QBCommandCentral.Instance.DictQBMenuItemCommands[action].QBMenuText;
            }

            return null;
        }
        #endregion

        #region Mouse Control Methods (to be called from MinimalUI)
        /// <summary>
        /// Polls the current state of every Key value except None and stops at the first key found
        /// down; returns false when no key is held.
        /// </summary>
        public static bool IsAnyKeyPressed()
        {

            Array key_codes = System.Enum.GetValues(typeof(System.Windows.Input.Key));
            bool anyKetPressed = false;

            foreach (object key_code in key_codes)
            {
                Key thekey = (Key)key_code;

                if (thekey == Key.None)
                    continue;

                if (Keyboard.IsKeyDown((Key)key_code))
                {
                    anyKetPressed = true;
                    break;
                }
            }
            return anyKetPressed;
        }
        #endregion

        /// <summary>
        /// Handle check enabled of Menu Items 
        /// </summary>
        public static bool IsDisabledCommand(string commandId)
        {
            return QBCommandCentral.Instance.ListDisabledMenuItemCommands.Contains(commandId);
        }

        /// <summary>
        /// newState false disables the command by adding its id to the disabled list, true
        /// re-enables it by removing the id; the result is true only when the list changed, so
        /// disabling an already-disabled item returns false.
        /// </summary>
        public static bool UpdateDisabledMenuCommandList(string mnuName, bool newState)
        {

            bool returnValue = false;
            string mnuCmdId = string.Empty;
            // Matches the first menu item, in dictionary enumeration order, whose QBMenuName
            // equals mnuName case-sensitively; a name with no match leaves mnuCmdId empty and
            // nothing changes.
            foreach (string key in QBCommandCentral.Instance.DictQBMenuItemCommands.Keys)
            {
                if (QBCommandCentral.Instance.DictQBMenuItemCommands[key].QBMenuName.Equals(mnuName))
                {
                    mnuCmdId = key;
                    break;
                }
            }

            if (mnuCmdId != string.Empty)
            {
                if (!newState)
                {
                    if (!QBCommandCentral.Instance.ListDisabledMenuItemCommands.Contains(mnuCmdId))
                    {
                        QBCommandCentral.Instance.ListDisabledMenuItemCommands.Add(mnuCmdId);
                        returnValue = true;
                    }
                }
                else
                {
                    if (QBCommandCentral.Instance.ListDisabledMenuItemCommands.Contains(mnuCmdId))
                    {
                        QBCommandCentral.Instance.ListDisabledMenuItemCommands.Remove(mnuCmdId);
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Returns the first command id whose non-empty redirect URL occurs anywhere inside theUrl,
        /// or empty when theUrl is empty or nothing matches; being a substring test, a short path
        /// contained in a longer one can match whichever enumerates first.
        /// </summary>
        public static string GetCommandFromUrl(string theUrl)
        {
            if (String.IsNullOrEmpty(theUrl))
            {
                return String.Empty;
            }
            string theRedirectUrl = String.Empty;

            foreach (string key in QBCommandCentral.Instance.DictQBMenuItemCommands.Keys)
            {
                theRedirectUrl = QBCommandCentral.Instance.DictQBMenuItemCommands[key].QBRedirectUrl;
                if (!String.IsNullOrEmpty(theRedirectUrl) && (theUrl.Contains(theRedirectUrl)))
                {
                    return key;
                }
            }
            return String.Empty;
        }

        private static string ToString(object obj)
        {
            if (obj != null)
                return obj.ToString();
            return null;
        }
    }
}
