/*
 * Holds the process-wide command state shared by the command classes: native handlers keyed by
 * command id (filled by QBCommandManager.Register), menu-item models keyed by command id (read by
 * QBCommandUtils and RedirectQBCommandHandler), the ids of disabled menu commands, and the hot-key
 * bindings built by QBCommandUtils.AddQBCommandHotKeys. The collections are created once in the
 * private constructor and exposed only through getters, so callers change them in place but cannot
 * replace them.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public sealed class QBCommandCentral
    {
        private static QBCommandCentral instance = null;
        private static readonly object padlock = new object();

        private Dictionary<string, IQBCommandHandler> _DictQBNativeCommands;
        public Dictionary<string, IQBCommandHandler> DictQBNativeCommands
        {
            get
            {
                return _DictQBNativeCommands;
            }
        }
        private Dictionary<string, QBMenuItemCommandModel> _DictQBMenuItemCommands;     
        public Dictionary<string, QBMenuItemCommandModel> DictQBMenuItemCommands
        {
            get
            {
                return _DictQBMenuItemCommands;
            }
        }
        private List<string> _ListDisabledMenuItemCommands;
        public List<string> ListDisabledMenuItemCommands
        {
            get
            {
                return _ListDisabledMenuItemCommands;
            }
        }
        private InputBindingCollection _IBCollectionHotKeys;
        public InputBindingCollection IBCollectionHotKeys
        {
            get
            {
                return _IBCollectionHotKeys;

            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        private QBCommandCentral()
        {
            _DictQBNativeCommands = new Dictionary<string, IQBCommandHandler>();
            _DictQBMenuItemCommands = new Dictionary<string, QBMenuItemCommandModel>();
            _ListDisabledMenuItemCommands = new List<string>();
            _IBCollectionHotKeys = new InputBindingCollection();
        }

        public static QBCommandCentral Instance
        {
            get
            {
                // Every access takes the lock, so two threads asking at once still get a single
                // instance; the collections themselves are not guarded by this lock.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new QBCommandCentral();
                    }
                    return instance;
                }
            }
        }
    }
}
