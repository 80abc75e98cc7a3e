using System.Diagnostics;
using Intuit.FenriVex.QBOWinClient.Common.Logging;

namespace Intuit.FenriVex.QBOWinClient.Common.Utility
{
    /// <summary>
    /// Times a piece of work into the log.
    /// </summary>
    public static class TimeLog
    {
        private static ILogService logService = new FileLogService(typeof(TimeLog));

        public static Stopwatch StartWatch()
        {
            return Stopwatch.StartNew();
        }

        /// <summary>
        /// Stops the watch and logs "name took N ms".
        /// </summary>
        public static void StopAndLogWatch(Stopwatch watch, string name)
        {
            watch.Stop();
            logService.Info(name + " took " + watch.ElapsedMilliseconds + " ms");
        }
    }
}
