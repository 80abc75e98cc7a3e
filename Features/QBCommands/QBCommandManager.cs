/*
 * Dispatches command ids: ExecuteQBCommand first tries a redirect, which succeeds only when the id
 * has a menu-item entry with a non-empty redirect URL, and otherwise runs the native handler
 * registered under the id. Ids that match neither go to the MenuRequestToBrowser handler along
 * with the original object. For example, an id with a redirect URL opens a child window even if a
 * native handler shares that id.
 */
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class QBCommandManager
    {

        private static QBCommandManager _instance;
        public static QBCommandManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new QBCommandManager();
                }
                return _instance;
            }
        }
        private QBCommandManager() { }


        public void Register(string commandId, IQBCommandHandler handler)
        {
            QBCommandCentral.Instance.DictQBNativeCommands.Add(commandId, handler);
        }
        public bool ExecuteQBCommand(object obj)
        {

            if (!HandleRedirectQBCommand(obj))
            {
                return HandleNativeQBCommand(obj);
            }
            return true;
        }

        private static bool HandleNativeQBCommand(object obj)
        {
            string commandId = ToString(obj);

            IQBCommandHandler handler;
            if (QBCommandCentral.Instance.DictQBNativeCommands.ContainsKey(commandId))
            {
                handler = QBCommandCentral.Instance.DictQBNativeCommands[commandId];
                return handler.Execute();
            }
            else
            {
                // This lookup needs the MenuRequestToBrowser handler to be registered;
                // QBCommandFactory registers it, and without it the indexer throws
                // KeyNotFoundException.
                handler = QBCommandCentral.Instance.DictQBNativeCommands["MenuRequestToBrowser"];
                return handler.Execute(obj);
            }
        }

        private static bool HandleRedirectQBCommand(object obj)
        {
            IQBCommandHandler handler = new RedirectQBCommandHandler(ToString(obj));
            return handler.Execute();
        }
        private static string ToString(object obj)
        {
            if (obj != null)
                return obj.ToString();
            return null;
        }





    }
}
