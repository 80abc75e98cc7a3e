using System;
using System.Net;
using System.Threading.Tasks;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Xunit;

namespace QBOWinClient.Tests
{
    public class CommonTests
    {
        // Cache writers make a new StringLock per call; the lock must still hold across them.
        [Fact]
        public void StringLock_SameKeyFromAnotherInstance_WaitsForTheRelease()
        {
            IDisposable first = new StringLock().AcquireLock("cachefile");
            Task second = Task.Run(() => new StringLock().AcquireLock("cachefile").Dispose());

            Assert.False(second.Wait(300));
            first.Dispose();
            Assert.True(second.Wait(5000));
        }

        // A network failure during hydration must come back as a connectivity issue.
        [Fact]
        public void HandleException_NetworkFailure_GivesConnectivityIssue()
        {
            ExceptionDataConstants.ExceptionDetails details;
            ExceptionHandlerBase.HandleException(new AggregateException(new WebException("unreachable")), "CommonTests",
                ExceptionDataConstants.ExceptionReportingModule.HydrationWindow, out details);

            Assert.Equal(ExceptionDataConstants.ExceptionAction.CONNECTIVITYISSUE, details.action);
        }
    }
}
