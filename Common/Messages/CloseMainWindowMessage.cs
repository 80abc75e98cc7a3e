namespace Intuit.FenriVex.QBOWinClient.Common.Messages
{
    /// <summary>
    /// Asks the window manager to close the main shell. MessageData says why; for CompanySwitch,
    /// Message is a List&lt;string&gt; holding the base URL of the target realm and its realm id.
    /// </summary>
    public class CloseMainWindowMessage
    {
        public enum EventMessage
        {
            CloseAppCompletely,
            SignOut,
            CompanySwitch,
            RESTART_CONTROLLER,
            FromRealmSelectionScreen
        }

        public CloseMainWindowMessage()
        {
        }

        public CloseMainWindowMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }

        public EventMessage MessageData { get; set; }
    }
}
