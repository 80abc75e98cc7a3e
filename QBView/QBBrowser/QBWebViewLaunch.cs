/*
 * Hosts a CEF browser inside a WPF window: the window's native handle becomes the parent of a
 * child browser window, which is created with default settings to load the given URL and use the
 * stored message provider.
 */
using System.Windows.Interop;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue;
using Intuit.FenriVex.QBOWinClient.QBView.View;
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBView.QBBrowser
{
	public class QBWebViewLaunch
	{
		public IMessageProvider _messageProvider { get; set; }

		public QBWebViewLaunch(IMessageProvider messageProvider)
		{
			_messageProvider = messageProvider;
		}

		public void OpenWebView(WebViewWindow window, string url)
		{
			QBCefBrowser qbCefBrowser = null;

			// The handle is zero until the window's native source exists.
			var handle = new WindowInteropHelper(window).Handle;
			var cefWindowInfo = CefWindowInfo.Create();
			cefWindowInfo.SetAsChild(handle, new CefRectangle
			{
				X = 0,
				Y = 0,
				Width = 0,
				Height = 0
			});

			var cefBrowserSettings = new CefBrowserSettings();

			qbCefBrowser = new QBCefBrowser(this, cefBrowserSettings, url, _messageProvider, false);
			qbCefBrowser.Create(cefWindowInfo);
		}
	}
}
