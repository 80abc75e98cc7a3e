namespace Intuit.FenriVex.QBOWinClient.Common.Messages
{
    /// <summary>
    /// Adds, removes or updates menu items built at run time. Message is one favorite (FAVORITES),
    /// a list of favorites (FAVORITESLIST) or the list of realms (COMPANY).
    /// </summary>
    public class DynamicMenuMessage
    {
        public enum Action
        {
            ADD,
            DELETE,
            UPDATE
        }

        public enum Type
        {
            FAVORITES,
            FAVORITESLIST,
            COMPANY,
            HELP
        }

        public DynamicMenuMessage(object message, Action action, Type type)
        {
            Message = message;
            this.action = action;
            this.type = type;
        }

        public object Message { get; set; }

        public Action action;

        public Type type;
    }

    /// <summary>
    /// A trowser action. With menuAction left at NONE, Message names the action for the page
    /// ("qbo_print", "qbo_save_new", ...); otherwise the Print/Save menu items are enabled,
    /// disabled, or set one by one from the Dictionary&lt;string, bool&gt; in Message (UPDATE).
    /// </summary>
    public class QBOTrowserActionMessage
    {
        public enum MenuAction
        {
            NONE = -1,
            ENABLE,
            DISABLE,
            UPDATE
        }

        public object Message { get; set; }

        public MenuAction menuAction = MenuAction.NONE;
    }

    /// <summary>
    /// Message is the toolbar request, e.g. "disable_toolbar", "enable_refresh".
    /// </summary>
    public class ToolbarMessage
    {
        public ToolbarMessage()
        {
        }

        public ToolbarMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    public class ToolbarBackButtonClickedMessage
    {
    }

    public class ToolbarForwardButtonClickedMessage
    {
    }

    public class RefreshButtonClickedMessage
    {
    }
}
