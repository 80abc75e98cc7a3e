/*
 * Implements CEF life-span callbacks for the browser that the QBCefBrowser passed to the
 * constructor owns. The constructor reads three URL fragments from URLConfig, with built-in
 * defaults, and OnBeforePopup uses them to send matching http/https popups to the external browser
 * instead of opening them. While sign-up is active, any other popup URL goes to
 * QBOFTUWindowController.HandleUrlRequest, and a true result cancels the popup. After creation,
 * popup windows get a small window icon, and non-popup browsers are handed to the core through
 * OnCreated.
 */
using Xilium.CefGlue;
using System;
using System.IO;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using System.Windows;
using System.Drawing;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.Common.Utility;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    class QBCefWebLifeSpanHandler : CefLifeSpanHandler
    {
        private readonly QBCefBrowser _core;
        private ILogService logService = new FileLogService(typeof(QBCefWebLifeSpanHandler));
        private string QBOUserVoiceUrl = "feedback.example/forums/";
        private string QBOPrivacyURL = "privacy.example/privacy/";
        private string QBOHelpURL = "https://help.example/";

        public QBCefWebLifeSpanHandler(QBCefBrowser core)
        {
            _core = core;            
            if (URLConfig.isKeyPresent("QBO_USERVOICE_URL"))
            {
                QBOUserVoiceUrl = URLConfig.GetUrl("QBO_USERVOICE_URL");
            }
            if (URLConfig.isKeyPresent("privacy_url"))
            {
                QBOPrivacyURL = URLConfig.GetUrl("privacy_url");
            }
            if (URLConfig.isKeyPresent("help_url"))
            {
                QBOHelpURL = URLConfig.GetUrl("help_url");
            }
        }

        /// <summary>
        /// Returning true cancels the popup in CEF. Negative coordinates are clamped first, so a
        /// requested X of -20 opens at 0.
        /// </summary>
        protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            if (windowInfo.X < 0)
            {
                windowInfo.X = 0;
            }

            if (windowInfo.Y < 0)
            {
                windowInfo.Y = 0;
            }

            if (targetUrl != null)
            {
                if (IsWebUrl(targetUrl) && (targetUrl.Contains(QBOUserVoiceUrl) || targetUrl.Contains(QBOPrivacyURL) || targetUrl.Contains(QBOHelpURL)))
                {
                    if (!UtilityMethods.OpenUrlInExternalBrowser(targetUrl))
                    {
                        logService.Error("QBCefWebLifeSpanHandler::OnBeforePopup, Unable to open in external browser.");
                    }
                    return true;
                }
            }

            if (QBOFTUWindowController.IsSignUpActive)
            {
                bool directOAuthUrl = false;
                bool processRequestUrl = false;

                // The two out values are not used here; only the returned bool decides whether the
                // popup is cancelled.
                if (QBOFTUWindowController.HandleUrlRequest(targetUrl, out directOAuthUrl, out processRequestUrl))
                {
                    return true;
                }
            }

            // No rule applied, so the popup falls back to the base handling.
            return base.OnBeforePopup(browser, frame, targetUrl, targetFrameName,
                                                  popupFeatures, windowInfo, ref client, settings, ref noJavascriptAccess);
        }

        protected override void OnAfterCreated(CefBrowser browser)
        {
            // The icon is set when either the owning core is flagged as a popup or CEF reports
            // this browser as one.
            if (_core.IsPopup || browser.IsPopup)
            {
                var handle = browser.GetHost().GetWindowHandle();

                // The icon comes from an embedded WPF resource addressed by a pack URI.
                System.IO.Stream icoStream = System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/QBView;component/Images/qb_icon.ico")).Stream;
                if (icoStream == null)
                {
                    logService.Error("QBCefWebLifeSpanHandler::OnAfterCreated(), The qb icon embedded in resources is not able to stream");
                }
                else
                {
                    Icon logo = new Icon(icoStream);

                    // These are the Win32 message and parameter for setting a window's small
                    // title-bar icon.
                    var WM_SETICON = 0x0080;
                    var ICON_SMALL = 0;
                    NativeMethods.SendMessage(handle, WM_SETICON, ICON_SMALL, logo.Handle);
                    logo.Dispose();
                }
            }
            base.OnAfterCreated(browser);
            // Only the main browser, never a popup, is reported back to the core.
            if (!browser.IsPopup)
                _core.OnCreated(browser);
        }

        /// <summary>
        /// Returning false lets CEF go on with closing the browser.
        /// </summary>
        protected override bool DoClose(CefBrowser browser)
        {
            return false;
        }

        /// <summary>
        /// True only for an absolute URI with scheme http or https. For example, "mailto:a" and the
        /// relative "forums/" both give false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        protected override void OnBeforeClose(CefBrowser browser)
        {

        }
    }
}
