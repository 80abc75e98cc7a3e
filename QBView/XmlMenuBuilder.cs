/*
 * Builds the application's WPF menu from a locale-specific encrypted XML file. Each read picks the
 * company locale and decrypts the matching file into a temp file under user app data; a
 * documents-folder copy wins over the installed one, and a missing non-en-us file falls back to
 * en-us. It then loads the file with DTD processing off. MenuItemGroup elements become top-level
 * items, their MenuItem children second-level items, and those children's MenuItemLevel1 children
 * third-level items, all bound to the command from SetGenericCommand. Nodes with a CommandId are
 * also registered in QBCommandCentral's shared dictionary and, when they have a key, as hotkeys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using static Intuit.FenriVex.QBOWinClient.Model.DllReference;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using System.Reflection;
using Intuit.FenriVex.BizLogic.Authentication;
using System.Configuration;
using Intuit.FenriVex.BizLogic.Security;
using Intuit.FenriVex.QBOWinClient.Features.QBCommands;

namespace Intuit.FenriVex.QBOWinClient.QBView
{
    public class XmlMenuBuilder : IMenuBuilder
    {
        /// <summary>
        /// Looked up anywhere in the document; each element with this tag becomes one top-level
        /// menu item.
        /// </summary>
        private const string QBMenuGroupName = "MenuItemGroup";

        /// <summary>
        /// MenuText and Name are attributes of each menu node, while MenuItem and MenuItemLevel1
        /// are the element names of the second and third levels.
        /// </summary>
        private const string XmlMenuItemText = "MenuText";
        private const string XmlMenuItemName = "Name";
        private const string XmlMenuItemNode = "MenuItem";
        private const string XmlLevel1MenuNode = "MenuItemLevel1";
        private static ILogService logService = new FileLogService(typeof(XmlMenuBuilder));
        /// <summary>
        /// Copied into every built MenuItem and into hotkey registration; null until
        /// SetGenericCommand runs, so items built before that have no command.
        /// </summary>
        private ICommand genericCommand;
        /// <summary>
        /// Holds the base file name from app settings after construction; each decryption pass
        /// overwrites it with the locale-specific name, e.g. Menu.xml becomes Menu.fr-ca.xml.
        /// </summary>
        private string MenuConfigFilePath;
        /// <summary>
        /// Last command model built by GetQBCommandMappingDetails; overwritten for every node that
        /// has a CommandId.
        /// </summary>
        private QBMenuItemCommandModel QbcHotKeys;

        /// <summary>
        /// Returns a read-only stream over the decrypted temp file, or null when no config name is
        /// set or no file could be produced. With readOnlyFromAppFolder true the documents-folder
        /// copy is skipped. The caller must close the stream.
        /// </summary>
        private FileStream GetMenuItemConfigurationFile(bool readOnlyFromAppFolder = false)
        {
            if (string.IsNullOrEmpty(this.MenuConfigFilePath))
            {
                logService.Error("XmlMenuBuilder::GetMenuItemConfigurationFile(), MenuConfigFilePath is null or empty.");
                return null;
            }

            string currentLocale = GetCurrentLocale();
            string decryptedMenuConfigFile = DecryptLocaleMenuFile(readOnlyFromAppFolder, currentLocale);
            // Decryption failures are only logged, so the existence of the temp file is the
            // success test here.
            if (!File.Exists(decryptedMenuConfigFile))
            {
                // Only non-en-us locales get a second try: fr-ca with no fr-ca file retries with
                // en-us, while a missing en-us file ends the search.
                if (IsNonEnUsCompanyFile(currentLocale))
                {
                    logService.Info("Locale specific Menus weren't found. Locale=" + currentLocale);
                    //We don't return with error here; we loop again with en-us instead
                    decryptedMenuConfigFile = DecryptLocaleMenuFile(readOnlyFromAppFolder, "en-us");
                    if (!File.Exists(decryptedMenuConfigFile))
                    {
                        logService.Error("Decrypted Menu File doesn't exist even after fallback loop (checking US menu files in public docs as well as app folder).");
                        return null;
                    }
                }
                else
                {
                    logService.Error("Decrypted Menu File doesn't exist for US menu files (in public docs as well as app folder).");
					logService.Debug("Missing file: " + decryptedMenuConfigFile);
                    return null;
                }
            }
            return new FileStream(decryptedMenuConfigFile, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Rebuilds the locale-specific name, decrypts that file to a temp path and returns the
        /// path whether or not decryption produced a file.
        /// </summary>
        private string DecryptLocaleMenuFile(bool readOnlyFromAppFolder, string currentLocale)
        {
            //Update menu config
            UpdateMenuConfigFilePathForLocale(currentLocale);

            string decryptedMenuConfigFile = Path.Combine(UtilityMethods.GetQBWinClientUserAppDataPath(), "temp" + MenuConfigFilePath);
            // Removing a stale copy first keeps a failed decryption from leaving an older file
            // that the caller's File.Exists check would accept.
            DeleteDecryptedMenuFileIfExists(decryptedMenuConfigFile);

            if (readOnlyFromAppFolder)
            {
                DecryptMenuFileFromInstalledFolder(decryptedMenuConfigFile);
            }
            else
            {
                DecryptMenuFileFromDocumentOrInstalledFolder(decryptedMenuConfigFile);
            }
            return decryptedMenuConfigFile;
        }

        private void DeleteDecryptedMenuFileIfExists(string decryptedMenuConfigFile)
        {
            if (File.Exists(decryptedMenuConfigFile))
            {
                File.Delete(decryptedMenuConfigFile);
            }
        }

        private void DecryptMenuFileFromInstalledFolder(string decryptedMenuConfigFile)
        {
            // Relative path, so it resolves against the process current directory, which is why
            // failures log that directory.
            string EncryptedMenuConfigFile = @"Menus\" + MenuConfigFilePath;

            // From publication BIN folder
            if (File.Exists(EncryptedMenuConfigFile))
            {
                // Exceptions are logged and swallowed; the absent output file tells the caller
                // that decryption failed.
                try
                {
                    EncryptionHelpers.ConstantDecryptUsingRfc2898DeriveBytes(EncryptedMenuConfigFile, decryptedMenuConfigFile);
                }
                catch (Exception e)
                {
                    logService.Debug("Issue with MenuFileFromInstalledFolder, file: " + EncryptedMenuConfigFile + ", exception:" + e.Message);
                    logService.Debug("Current Directory: " + Directory.GetCurrentDirectory());
                }
            }
        }

        /// <summary>
        /// A copy under the user's documents Menus folder overrides the installed one; if that copy
        /// is absent or fails to decrypt, the installed file is used instead.
        /// </summary>
        private void DecryptMenuFileFromDocumentOrInstalledFolder(string decryptedMenuConfigFile)
        {
            string overridableMenuFileInDocumentsFolder = Path.Combine(UtilityMethods.GetQBWinClientDocumentPath(), "Menus", MenuConfigFilePath);

            if (File.Exists(overridableMenuFileInDocumentsFolder))
            {
                try
                {
                    EncryptionHelpers.ConstantDecryptUsingRfc2898DeriveBytes(overridableMenuFileInDocumentsFolder, decryptedMenuConfigFile);
                }
                catch (Exception)
                {
                    DecryptMenuFileFromInstalledFolder(decryptedMenuConfigFile);
                }
            }
            else
            {
                DecryptMenuFileFromInstalledFolder(decryptedMenuConfigFile);
            }
        }

        /// <summary>
        /// Starts again from the app setting, not the current field, so a second call such as the
        /// en-us fallback does not stack locales: Menu.xml with fr-ca then en-us gives
        /// Menu.en-us.xml, not Menu.fr-ca.en-us.xml.
        /// </summary>
        private void UpdateMenuConfigFilePathForLocale(string currentLocale)
        {
            this.MenuConfigFilePath = ConfigurationManager.AppSettings["MenuConfigFilePath"].ToString();
            string extension = Path.GetExtension(this.MenuConfigFilePath);
            if (!string.IsNullOrEmpty(extension))
            {
                // Strips the extension and reinserts it after the locale: Menu.xml minus .xml
                // leaves Menu, which becomes Menu.fr-ca.xml.
                string oldConfigFileWithoutExtension = this.MenuConfigFilePath.Substring(0, this.MenuConfigFilePath.Length - extension.Length);
                this.MenuConfigFilePath = oldConfigFileWithoutExtension + "." + currentLocale + extension;
            }
            else
            {
                // Without an extension the name stays the bare base name, so no locale-specific
                // file is looked up.
                logService.Warn("XmlMenuBuilder:UpdateMenuConfigFilePathForLocale Extension null for MenuConfigFilePath=" + MenuConfigFilePath) ;
            }
            logService.Info("CurrentLocale=" + currentLocale + ", MenuConfigFilePath=" + MenuConfigFilePath);
        }

        /// <summary>
        /// Returns the company locale in lower case, e.g. FR-CA becomes fr-ca, and en-us when none
        /// is set.
        /// </summary>
        private static string GetCurrentLocale()
        {
            string currentCompanyLocale = UserInfo.GetCurrentCompanyLocale();
            if (string.IsNullOrEmpty(currentCompanyLocale))
            {
                currentCompanyLocale = "en-us";
            }
            return currentCompanyLocale.ToLower();
        }

        private bool IsNonEnUsCompanyFile(string locale)
        {
            // The locale is already lower case from GetCurrentLocale, so an exact comparison is
            // enough.
            return !locale.Equals("en-us".ToLower());
        }

        /// <summary>
        /// Only caches the configured base file name; nothing is read or decrypted until a menu is
        /// requested. A missing key leaves the field null, so later requests yield an empty Menu or
        /// null.
        /// </summary>
        public XmlMenuBuilder()
        {
            if (ConfigurationManager.AppSettings["MenuConfigFilePath"] != null)
            {
                this.MenuConfigFilePath = ConfigurationManager.AppSettings["MenuConfigFilePath"].ToString();
            }
            else
            {
                logService.Error("XmlMenuBuilder::XmlMenuBuilder(), MenuConfigFilePath key does not exist in config file.");
            }
        }

        /// <summary>
        /// Must be called before GetMainMenu or GetMenuItems, because the command is copied into
        /// items and hotkeys as they are built.
        /// </summary>
        public void SetGenericCommand(ICommand cmd)
        {
            this.genericCommand = cmd;
        }

        /// <summary>
        /// Re-reads and re-decrypts the file on every call and wraps the top-level items in a new
        /// Menu; when no file is found the Menu is empty rather than null.
        /// </summary>
        public Menu GetMainMenu()
        {
            Menu mnu = new Menu();
            List<MenuItem> itemsLevel0 = this.ParseMenuItemsFromConfig();
            if (itemsLevel0 != null)
            {
                foreach (MenuItem item in itemsLevel0)
                {
                    mnu.Items.Add(item);
                }
            }
            return mnu;
        }

        /// <summary>
        /// Unlike GetMainMenu, this returns null when no menu file is found.
        /// </summary>
        public List<MenuItem> GetMenuItems()
        {
            return this.ParseMenuItemsFromConfig();
        }

        /// <summary>
        /// Builds a three-level tree of groups, their MenuItem children and those children's
        /// MenuItemLevel1 children. A node with Visible set to 0 is skipped together with all its
        /// descendants. Any exception is reported and rethrown.
        /// </summary>
        private List<MenuItem> ParseMenuItemsFromConfig()
        {
            try
            {
                XmlNodeList menuGroup = GetMenuGroupNodeList();
                if (menuGroup == null)
                {
                    return null;
                }

                List<MenuItem> itemsLevel0 = new List<MenuItem>();
                List<MenuItem> itemsLevel1 = new List<MenuItem>();
                List<MenuItem> itemsLevel2 = new List<MenuItem>();

                // Each counter is the index of the last item added to its flat list, so it always
                // addresses the item just created. The counters are not reset per parent because
                // the lists are never cleared: after two groups with three items each,
                // secondLevelMenuChildItemIterator is 5.
                int firstLevelMenuChildIterator = -1;
                int secondLevelMenuChildItemIterator = -1;
                int thirdLevelMenuChildItemIterator = -1;

                foreach (XmlNode groupNode in menuGroup)
                {
                    if (IsMenuVisible(groupNode))
                    {
                        firstLevelMenuChildIterator = firstLevelMenuChildIterator + 1;
                        itemsLevel0.Add(GetMenuItemAndAttributes(groupNode));

                        foreach (XmlNode node in groupNode.ChildNodes)
                        {
                            // Other child elements, such as CommandId or ShortcutKey, carry
                            // settings and do not become menu items.
                            if (XmlMenuItemNode.Equals(node.Name) && IsMenuVisible(node))
                            {
                                secondLevelMenuChildItemIterator = secondLevelMenuChildItemIterator + 1;
                                itemsLevel1.Add(GetMenuItemAndAttributes(node));
                                itemsLevel0[firstLevelMenuChildIterator].Items.Add(itemsLevel1[secondLevelMenuChildItemIterator]);

                                // The separator goes into the group right after this item, and
                                // only when its AfterSeparator attribute is exactly 1; third-level
                                // items have no such option.
                                if ("1".Equals(GetNodeAttributeValue(node, "AfterSeparator")))
                                {
                                    itemsLevel0[firstLevelMenuChildIterator].Items.Add(new Separator());
                                }
                                // Command mapping is registered for second- and third-level nodes
                                // only, never for groups.
                                this.SetQBCommandMappingDictionary(node);

                                foreach (XmlNode level1MemberNode in node.ChildNodes)
                                {
                                    if (XmlLevel1MenuNode.Equals(level1MemberNode.Name) && IsMenuVisible(level1MemberNode))
                                    {
                                        thirdLevelMenuChildItemIterator = thirdLevelMenuChildItemIterator + 1;
                                        itemsLevel2.Add(GetMenuItemAndAttributes(level1MemberNode));
                                        itemsLevel1[secondLevelMenuChildItemIterator].Items.Add(itemsLevel2[thirdLevelMenuChildItemIterator]);
                                        
                                        this.SetQBCommandMappingDictionary(level1MemberNode);
                                    }
                                }
                            }
                        }
                    }
                }

                return itemsLevel0;
            }
            catch (Exception ex)
            {
#pragma warning disable S2221 // "Exception" should not be caught when not required by called methods
                ExceptionHandlerQBView.HandleQBViewException(ex, "XmlMenuBuilder");
#pragma warning restore S2221 // "Exception" should not be caught when not required by called methods
                // Rethrows after reporting, so callers of GetMainMenu and GetMenuItems see the
                // exception.
                throw;
            }
        }

        /// <summary>
        /// Returns the MenuItemGroup elements, or null when no decrypted file exists.
        /// </summary>
        private XmlNodeList GetMenuGroupNodeList()
        {
            XmlDocument doc = new XmlDocument();
            XmlNodeList menuGroup = null;
            FileStream file = null;
            XmlReaderSettings xrSettings = new XmlReaderSettings();
            // With DTD processing prohibited and no resolver, a document containing a DTD fails to
            // load and no external resources are fetched.
            xrSettings.DtdProcessing = DtdProcessing.Prohibit;
            xrSettings.XmlResolver = null;

           
            
                file = GetMenuItemConfigurationFile();
                if (file != null) {
                    XmlReader reader = XmlReader.Create(file, xrSettings);
                    try
                    {
                        doc.Load(reader);
                    }
                    catch (XmlException e)
                    {
                        //failed to load encrypted Menu.xml  in user' document folder try to load it from installed folder
                        ExceptionHandlerQBView.HandleQBViewException(e, "XmlMenuBuilder");
                        // On malformed XML the first stream is closed and the installed-folder
                        // copy is decrypted afresh; an XmlException from this second load is not
                        // caught here and reaches ParseMenuItemsFromConfig.
                        file.Close();
                        file = GetMenuItemConfigurationFile(readOnlyFromAppFolder: true);
                        if (file != null)
                        {
                            reader = XmlReader.Create(file, xrSettings);
                            doc.Load(reader);
                        }
                    }
                    if (file != null)
                    {
                        file.Close();
                    }

                    // GetElementsByTagName matches at any depth, so group elements need not be
                    // direct children of the root.
                    menuGroup = doc.GetElementsByTagName(XmlMenuBuilder.QBMenuGroupName);
                    File.Delete(UtilityMethods.GetQBWinClientUserAppDataPath() + "temp" + MenuConfigFilePath);
                }
           
            return menuGroup;
        }

        /// <summary>
        /// Maps one XML node to a MenuItem; every item shares the same command, and its CommandId
        /// text becomes the CommandParameter that tells entries apart.
        /// </summary>
        private MenuItem GetMenuItemAndAttributes(XmlNode node)
        {
            // The header keeps any underscore, which WPF treats as the access-key marker, e.g.
            // _File shows File with F as the access key.
            return new MenuItem
            {
                Header = GetNodeAttributeValue(node, XmlMenuItemText),
                Name = GetNodeAttributeValue(node, XmlMenuItemName),
                IsEnabled = IsMenuEnabled(node),
                InputGestureText = GetInputGestureForMenuItem(node),
                Command = this.genericCommand,
                CommandParameter = GetCommandParameter(node),
                IsCheckable = GetIsCheckableValue(node),
                IsChecked = GetIsCheckedValue(node)
            };
        }

        /// <summary>
        /// Only the exact text 1 makes an item checkable; a missing element or any other text gives
        /// false, and IsChecked follows the same rule.
        /// </summary>
        private static bool GetIsCheckableValue(XmlNode node)
        {
            var isCheckableValue = GetChildNodeValue(node, "IsCheckable");
            return isCheckableValue == "1" ? true : false;
        }

        private static bool GetIsCheckedValue(XmlNode node)
        {
            var isCheckedValue = GetChildNodeValue(node, "IsChecked");
            return isCheckedValue == "1" ? true : false;
        }

        private static string GetCommandParameter(XmlNode node)
        {
            return GetChildNodeValue(node, "CommandId");
        }

        /// <summary>
        /// Collects command settings from the node's children into a QBMenuItemCommandModel, also
        /// kept in QbcHotKeys. It returns null when the node has no CommandId, and nothing is then
        /// registered.
        /// </summary>
        private QBMenuItemCommandModel GetQBCommandMappingDetails(XmlNode node)
        {
            string getKey = string.Empty;
            string getModKey = string.Empty;
            string getCmdId = string.Empty;
            string getUrl = string.Empty;
            string getMenuText = string.Empty;
            string autoRefChecker = string.Empty;
            string getMenuName = string.Empty;

            // Iterates direct children only; when a child name repeats, the last one wins.
            foreach (XmlNode childNode in node)
            {
                if ("ShortcutKey".Equals(childNode.Name))
                {
                    getModKey = GetNodeAttributeValue(childNode, "Modifiers");
                    getKey = GetNodeAttributeValue(childNode, "Key");
                }
                else if ("RedirectUrl".Equals(childNode.Name))
                {
                    getUrl = childNode.InnerText;
                }
                else if ("CommandId".Equals(childNode.Name))
                {
                    getCmdId = childNode.InnerText;
                }
                else if (XmlMenuItemNode.Equals(childNode.Name))
                {
                    getMenuName = GetNodeAttributeValue(childNode, XmlMenuItemName);
                }
                else if ("AutoRefreshRequired".Equals(childNode.Name))
                {
                    autoRefChecker = childNode.InnerText;
                }
            }

            // getMenuName ends up as this node's own Name attribute, replacing any value taken
            // from a child MenuItem. MenuText loses its underscores, e.g. _File becomes File.
            if (node != null)
            {
                getMenuText = GetNodeAttributeValue(node, XmlMenuItemText);

                // Replace Underscore used for Decoration from Menu Text with Empry String
                if (!string.IsNullOrEmpty(getMenuText))
                {
                    getMenuText = getMenuText.Replace("_", "");
                }
                getMenuName = GetNodeAttributeValue(node, XmlMenuItemName);
            }

            if (string.IsNullOrEmpty(getCmdId))
            {
                return null;
            }

            this.QbcHotKeys = new QBMenuItemCommandModel
            {
                QBRedirectUrl = getUrl,
                QBCommandId = getCmdId,
                QBMenuText = getMenuText,
                QBMenuName = getMenuName,
                AutoRefreshRequired = autoRefChecker
            };

            // Hotkeys are registered only when a Key attribute exists, so modifiers alone are
            // ignored. Registration happens before the duplicate-id check in
            // SetQBCommandMappingDictionary.
            if (!string.IsNullOrEmpty(getKey))
            {
                this.QbcHotKeys.QBModifierKey = getModKey;
                this.QbcHotKeys.QBKey = getKey;

                QBCommandUtils.AddQBCommandHotKeys(QbcHotKeys,this.genericCommand);
            }

            return this.QbcHotKeys;
        }

        /// <summary>
        /// The first registration of a CommandId wins; later nodes with the same id, including
        /// those from a rebuilt menu, are not added to the shared dictionary.
        /// </summary>
        private void SetQBCommandMappingDictionary(XmlNode node)
        {
            QBMenuItemCommandModel qbCommands = this.GetQBCommandMappingDetails(node);

            if (qbCommands != null)
            {
                if (!QBCommandCentral.Instance.DictQBMenuItemCommands.ContainsKey(qbCommands.QBCommandId))
                {
                    QBCommandCentral.Instance.DictQBMenuItemCommands.Add(qbCommands.QBCommandId, qbCommands);
                }
            }
        }

        /// <summary>
        /// Builds the text shown beside a menu item: Modifiers Control,Shift with Key OemComma
        /// gives Ctrl+Shift+, through the two helpers below. It returns null when no Key is found.
        /// </summary>
        private static string GetInputGestureForMenuItem(XmlNode node)
        {
            string modifiers = GetChildNodeAttributeValue(node, "ShortcutKey", "Modifiers");
            string key = GetChildNodeAttributeValue(node, "ShortcutKey", "Key");

            // SystemShortcutKey is consulted only for MenuItem nodes, and only when ShortcutKey
            // supplies neither modifiers nor a key.
            if (string.IsNullOrEmpty(modifiers) && string.IsNullOrEmpty(key) && node.Name.Equals(XmlMenuItemNode) && node.HasChildNodes)
            {
                bool hasSystemShortcutKey = false;
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name.Equals("SystemShortcutKey"))
                    {
                        hasSystemShortcutKey = true;
                        break;
                    }
                }

                if (hasSystemShortcutKey)
                {
                    modifiers = GetChildNodeAttributeValue(node, "SystemShortcutKey", "Modifiers");
                    key = GetChildNodeAttributeValue(node, "SystemShortcutKey", "Key");
                }
            }

            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            modifiers = GetGestureValueForModifier(modifiers);
            key = GetGestureValueForKey(key);

            if (string.IsNullOrEmpty(modifiers))
            {
                return key;
            }

            // Comma-separated modifiers become plus-separated, e.g. Ctrl,Alt with Del gives
            // Ctrl+Alt+Del.
            return string.Format(CultureInfo.CurrentCulture, "{0}+{1}", modifiers.Replace(',', '+'), key);
        }

        /// <summary>
        /// Shortens modifier names by substring replacement; null or empty input passes through
        /// unchanged.
        /// </summary>
        private static string GetGestureValueForModifier(string modifiers)
        {
            if (string.IsNullOrEmpty(modifiers))
            {
                return modifiers;
            }

            modifiers = modifiers.Replace("Control", "Ctrl")
                .Replace("Windows", "Win");

            return modifiers;
        }

        /// <summary>
        /// Substring replacements are applied in order, so any occurrence is rewritten, not just a
        /// whole key name. Names not listed pass through, e.g. F5 stays F5.
        /// </summary>
        private static string GetGestureValueForKey(string key)
        {
            key = key.Replace("OemComma", ",")
                            .Replace("OemPlus", "=")
                            .Replace("OemMinus", "-")
                            .Replace("Escape", "Esc")
                            .Replace("D0", "0")
                            .Replace("Delete", "Del");

            return key;
        }

        /// <summary>
        /// A missing or blank Enabled element leaves the item enabled; 0 and 1 are taken literally,
        /// and any other text is treated as a reflected property path.
        /// </summary>
        private static bool IsMenuEnabled(XmlNode node)
        {
            // By default a menu item is considered enabled
            bool enabled = true;

            // Get the value of the child node "Enabled" in the input node
            string enabledValue = GetChildNodeValue(node, "Enabled");

            if (!string.IsNullOrWhiteSpace(enabledValue))
            {
                if ("0".Equals(enabledValue))
                {
                    enabled = false;
                }
                else if ("1".Equals(enabledValue))
                {
                    enabled = true;
                }
                else
                {
                    enabled = EvaluateMenuEnabledState(enabledValue);
                }
            }

            return enabled;
        }

        /// <summary>
        /// Evaluates a path such as MyNs.MyClass.MyProp by loading the assembly mapped to MyNs,
        /// finding type MyNs.MyClass and reading MyProp through reflection. Paths with fewer than
        /// two dots, unmapped namespaces, unknown types or unknown properties give false, as does
        /// any exception.
        /// </summary>
        private static bool EvaluateMenuEnabledState(string enabledConditional)
        {
            bool evaluatedEnablement = false;
            try
            {
                // Find last index of '.' which should be the last '.' before actual property name
                int lastIndexOfDot = enabledConditional.LastIndexOf('.');
                if (lastIndexOfDot > 0)
                {
                    string dllReference = GetDllRef(enabledConditional, lastIndexOfDot);
                    if (!string.IsNullOrEmpty(dllReference))
                    {
                        // The part before the last '.' is the type name
                        // The part after the last '.' is the property name
                        string typeName = enabledConditional.Substring(0, lastIndexOfDot);
                        string propertyName = enabledConditional.Substring(lastIndexOfDot + 1, enabledConditional.Length - lastIndexOfDot - 1);

                        // LoadFrom takes the file path that ReferencesDictionary holds for the
                        // namespace prefix.
                        Assembly a = Assembly.LoadFrom(dllReference);
                        Type t = a.GetType(typeName);

                        if (t != null)
                        {
                            PropertyInfo propertyInfo = t.GetProperty(propertyName);
                            if (propertyInfo != null)
                            {
                                object actualValue = propertyInfo.GetValue(propertyInfo, null);

                                // Convert.ToBoolean turns null into false and the string True into
                                // true; a value it cannot convert throws and lands in the catch
                                // below.
                                evaluatedEnablement = Convert.ToBoolean(actualValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logService.Warn("We couldn't evaluate the property=" +  enabledConditional + "; ExceptionInfo=" +  ex.Message);
#pragma warning disable S2221 // "Exception" should not be caught when not required by called methods
                ExceptionHandlerQBView.HandleQBViewException(ex, "XmlMenuBuilder");
#pragma warning restore S2221 // "Exception" should not be caught when not required by called methods

                // These exceptions should come from reflection incase something goes wrong
                // Setting evaluatedEnablement false as default
                evaluatedEnablement = false;
            }

            return evaluatedEnablement;
        }

        /// <summary>
        /// Returns the assembly path for a path's namespace part, or null when only one dot
        /// precedes the property or the namespace is not in ReferencesDictionary.
        /// </summary>
        private static string GetDllRef(string enabledConditional, int propertyIndex)
        {
            // Find the '.' before the type name; the part before it is looked up in ReferencesDictionary
            // For example, for MyNs.MyClass.MyProp the lookup key is MyNs
            string dllReference = null;

            // Searches backward from just before the property's dot, so for A.B.C.Prop the key is
            // A.B and only C is treated as the type's own segment.
            int secondIndexOfDot = enabledConditional.LastIndexOf('.', propertyIndex - 1);
            if (secondIndexOfDot > 0)
            {
                // Extract this second string and matched further in the ReferencesDictionary below
                string secondarySplit = enabledConditional.Substring(0, secondIndexOfDot);
                ReferencesDictionary.TryGetValue(secondarySplit, out dllReference);
            }
            return dllReference;
        }

        /// <summary>
        /// Only the exact text 0 in a Visible child hides a node; a missing element or any other
        /// value keeps it visible.
        /// </summary>
        private static bool IsMenuVisible(XmlNode node)
        {
            string visibilityValue = GetChildNodeValue(node, "Visible");
            if ("0".Equals(visibilityValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks at direct children only and returns the first match's InnerText, or null when
        /// there is none.
        /// </summary>
        private static string GetChildNodeValue(XmlNode node, string childNodeName)
        {
            foreach (XmlNode childNode in node)
            {
                if (childNodeName.Equals(childNode.Name))
                {
                    return childNode.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the attribute from the first direct child of that name that has it; children
        /// without it are skipped, and null means none had it.
        /// </summary>
        private static string GetChildNodeAttributeValue(XmlNode node, string childNodeName, string attribName)
        {
            foreach (XmlNode childNode in node)
            {
                if (childNodeName.Equals(childNode.Name))
                {
                    if (childNode.Attributes[attribName] != null)
                    {
                        return childNode.Attributes[attribName].Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null node or an absent attribute, so callers can test with
        /// string.IsNullOrEmpty.
        /// </summary>
        private static string GetNodeAttributeValue(XmlNode node, string attributeName)
        {
            if (node == null || node.Attributes[attributeName] == null)
            {
                return null;
            }

            return node.Attributes[attributeName].Value;
        }
    }
}
