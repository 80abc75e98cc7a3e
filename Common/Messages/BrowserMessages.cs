using System.IO;

namespace Intuit.FenriVex.QBOWinClient.Common.Messages
{
    /// <summary>
    /// A request for the browser side, named by MessageName. Message holds the sending browser
    /// (or the canHandleAction dictionary), MessageData the text that goes with the name.
    /// </summary>
    public class BrowserProcessMessage
    {
        public BrowserProcessMessage()
        {
        }

        public BrowserProcessMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }

        public string MessageName { get; set; }

        public string MessageData { get; set; }

        public bool IsNewPage { get; set; }
    }

    /// <summary>
    /// Opens the URL in Message in a child window (or in the shell).
    /// </summary>
    public class ShowChildWindowMessage
    {
        public object Message { get; set; }

        public bool isIntuitNativeCall;

        public bool isReportDetachedWindow;

        public string WindowTitle { get; set; }
    }

    /// <summary>
    /// A loaded resource to be written to the web cache.
    /// </summary>
    public class QBWebCacheRequestMessage
    {
        public string CacheFileName { get; set; }

        public Stream CacheFileData { get; set; }
    }

    /// <summary>
    /// Message is the window handle of a pre-loaded advance window, or "switch_company_complete".
    /// </summary>
    public class AdvanceWindowMessage
    {
        public AdvanceWindowMessage()
        {
        }

        public AdvanceWindowMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }

        public bool isLoadBrowserComplete;

        public bool DontUpdateRealmInfoSelectionInDB { get; set; }
    }

    /// <summary>
    /// Message is a bool: whether a hydration is running.
    /// </summary>
    public class HydrationOngoingMessage
    {
        public HydrationOngoingMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    public class DisposeHydrationWindowMessage
    {
    }

    /// <summary>
    /// Message is the analytics URL to load in the hidden web view.
    /// </summary>
    public class ShowWebAnalyticsMessage
    {
        public ShowWebAnalyticsMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    /// <summary>
    /// Message names the light box to open, e.g. "qbo_create_customer".
    /// </summary>
    public class ShowLightBoxMessage
    {
        public object Message { get; set; }
    }

    /// <summary>
    /// Message names the page action, "help" or "feedback".
    /// </summary>
    public class GlobalActionMessage
    {
        public object Message { get; set; }
    }

    /// <summary>
    /// Message is the URL of the page just visited.
    /// </summary>
    public class ShowSolidStarMessage
    {
        public ShowSolidStarMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    /// <summary>
    /// Message is the URL to load in the shell.
    /// </summary>
    public class NavigateUrlMessage
    {
        public object Message { get; set; }
    }
}
