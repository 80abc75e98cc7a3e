namespace Intuit.FenriVex.QBOWinClient.Common.Messages
{
    public class ShowLoginWindowMessage
    {
    }

    /// <summary>
    /// Message holds the sign-in cookies; MessageData, when set, names a login window request.
    /// </summary>
    public class LoginMessage
    {
        public LoginMessage()
        {
        }

        public LoginMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }

        public string MessageData { get; set; }
    }

    /// <summary>
    /// MessageData, when set, is the resource key of a sign-in error.
    /// </summary>
    public class SignInMessage
    {
        public SignInMessage()
        {
        }

        public SignInMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }

        public string MessageData { get; set; }
    }

    /// <summary>
    /// Message is QBDMessages.MSGS.Cancel when the user cancelled the login.
    /// </summary>
    public class CloseLoginWindowMessage
    {
        public CloseLoginWindowMessage()
        {
        }

        public CloseLoginWindowMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    public class CloseWebViewMessage
    {
    }

    public class CloseSignupWindowMessage
    {
        public object Message { get; set; }
    }

    public class MainWindowLoaded
    {
    }

    public class CloseMainWindowIfRequiredMessage
    {
    }

    public class ResetCloseMainWindowFlagsMessage
    {
    }

    /// <summary>
    /// A banner on the main shell. GeneralMessage is a resource key; ShowBrowser false hides the
    /// browser, true re-hydrates it after the network came back.
    /// </summary>
    public class ShowGeneralMessageOnMainShell
    {
        public object Message { get; set; }

        public bool isMsgVisible;

        public string GeneralMessage { get; set; }

        public bool ShowBrowser { get; set; }
    }

    public class ActivateSingleInstanceAppMessage
    {
    }

    public class ShowAboutDialogMessage
    {
    }

    /// <summary>
    /// Message is QBDMessages.MSGS.CloseAboutQBDialogBox to close the About dialog.
    /// </summary>
    public class AboutQBDialogWindowMessage
    {
        public AboutQBDialogWindowMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    /// <summary>
    /// Message names the window to close, e.g. "ProductInformation".
    /// </summary>
    public class CloseWindowMessage
    {
        public CloseWindowMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    /// <summary>
    /// Message is a bool: whether the installed update is critical.
    /// </summary>
    public class NewUpdateInstalledMessage
    {
        public NewUpdateInstalledMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    /// <summary>
    /// Message is "restartnow" or "restartlater".
    /// </summary>
    public class CloseUpdatesDialogMessage
    {
        public CloseUpdatesDialogMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    public class RestartNowMessage
    {
    }

    public class RestartLaterMessage
    {
    }
}
