/*
 * Declares a one-method contract through which an implementing application is handed a list of
 * argument strings and answers with a boolean.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using System.Net.NetworkInformation;
using Intuit.FenriVex.QBOWinClient.Model;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// What a true or false result signals is left to each implementer.
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
