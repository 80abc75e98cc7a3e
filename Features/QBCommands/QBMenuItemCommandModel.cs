/*
 * Describes one configurable menu command: menu name, optional hot key, command id, optional
 * redirect path, display text and an auto-refresh flag, all stored as strings.
 */
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class QBMenuItemCommandModel
    {
        private string _QBMenuName;
        public string QBMenuName
        {
            get { return _QBMenuName; }
            set { _QBMenuName = value; }
        }
        /// <summary>
        /// An empty value makes QBCommandUtils.AddQBCommandHotKeys bind the key alone.
        /// </summary>
        private string _QBModifierKey;
        public string QBModifierKey
        {
            get { return _QBModifierKey; }
            set { _QBModifierKey = value; }
        }
        private string _QBKey;
        public string QBKey
        {
            get { return _QBKey; }
            set { _QBKey = value; }
        }
        private string _QBCommandId;
        public string QBCommandId
        {
            get { return _QBCommandId; }
            set { _QBCommandId = value; }
        }
        /// <summary>
        /// Appended to the base URI by GetRedirectUrl; an empty value means the command is not
        /// treated as a redirect.
        /// </summary>
        private string _QBRedirectUrl;
        public string QBRedirectUrl
        {
            get { return _QBRedirectUrl; }
            set { _QBRedirectUrl = value; }
        }
        private string _QBMenuText;
        public string QBMenuText
        {
            get { return _QBMenuText; }
            set { _QBMenuText = value; }
        }
        /// <summary>
        /// RedirectQBCommandHandler treats only the exact string "1" as marking a detached report
        /// window.
        /// </summary>
        private string _autoRefreshRequired;
        public string AutoRefreshRequired
        {
            get { return _autoRefreshRequired; }
            set { _autoRefreshRequired = value; }
        }
    }
}
