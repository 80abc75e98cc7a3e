using System;
using System.Threading.Tasks;

namespace Intuit.FenriVex.QBOWinClient.Common.Utility
{
    public static class AsyncHelpers
    {
        /// <summary>
        /// Runs the async method on the thread pool and blocks until it ends; its exception comes
        /// back wrapped in an AggregateException.
        /// </summary>
        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).Wait();
        }
    }
}
