namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using Common.Constants;
    using Intuit.FenriVex.QBOWinClient.Common;
    using Intuit.FenriVex.QBOWinClient.Common.Logging;
    using Intuit.FenriVex.QBOWinClient.Common.Utility;
    using System;
    using System.Configuration;
    using Xilium.CefGlue;

    /// <summary>
    /// Command line switches are set here once for all CEF processes, and the browser process
    /// handler is handed out to CEF on request.
    /// </summary>
    public class QBCefApplication : CefApp
    {
        #region Private member variables
        /// <summary>
        /// The browser process handler
        /// </summary>
        private CefBrowserProcessHandler _browserProcessHandler = new QBCefBrowserProcessHandler();
        #endregion

        #region Override methods
        /// <summary>
        /// Getter for browser process handler
        /// </summary>
        /// <returns>CefBrowserProcessHandler instance</returns>
        protected override CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            // The same handler instance is returned on every call, so any state it keeps is shared
            // by all render processes it serves.
            return _browserProcessHandler;
        }

        /// <summary>
        /// Event fired prior to Command line processing
        /// </summary>
        /// <param name="processType">The type of the process.</param>
        /// <param name="commandLine">The command line.</param>
        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            // CEF can pass a null command line, and in that case no switches are added.
            if (commandLine != null)
            {
                commandLine.AppendSwitch("--force-renderer-accessibility");

                // The proxy is bypassed only when the setting is exactly "1"; a missing key, an
                // empty value or any other text keeps the system proxy.
                string value = ConfigurationManager.AppSettings["Proxy"];
                if (!string.IsNullOrEmpty(value) && value.Equals("1"))
                {
                    commandLine.AppendSwitch("no-proxy-server");
                }

                // Scaling switches are added only for the high DPI cases; any other DPI result
                // leaves scaling to CEF defaults.
                switch (UtilityMethods.GetSystemDPI())
                {
                    case UtilityMethods.SystemDPI.Percent125:
                    case UtilityMethods.SystemDPI.Percent150:
                    case UtilityMethods.SystemDPI.Percent200:
                        {
                            commandLine.AppendSwitch("--high-dpi-support");
                            commandLine.AppendSwitch("--force-device-scale-factor");
                            break;
                        }
                }
            }
        }
        #endregion
    }
}
