namespace Intuit.FenriVex.QBOWinClient.Common.Messages
{
    /// <summary>
    /// A company switch asked for by the page: RealmId is the target realm, SwitchURL the page to
    /// open in it.
    /// </summary>
    public class SwitchCompanyMessage
    {
        public SwitchCompanyMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }

        public string RealmId { get; set; }

        public string SwitchURL { get; set; }
    }

    public class CanSwitchCompanyMessage
    {
    }

    public class SwitchCompanyNowMessage
    {
    }

    /// <summary>
    /// Message is the Switch Company menu item that was clicked.
    /// </summary>
    public class CanSwitchCompanyFromMenuMessage
    {
        public CanSwitchCompanyFromMenuMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    /// <summary>
    /// Message is the Switch Company menu item that was clicked.
    /// </summary>
    public class SwitchCompanyFromMenuNowMessage
    {
        public SwitchCompanyFromMenuNowMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    public class LocaleChangeMessage
    {
    }

    /// <summary>
    /// Message names the menu change ("CompanySelectionChange", "CompanySelectionChanged"), value
    /// is the realm id.
    /// </summary>
    public class MenuUpdateMessage
    {
        public MenuUpdateMessage(object message, string value)
        {
            Message = message;
            this.value = value;
        }

        public object Message { get; set; }

        public string value;
    }
}
