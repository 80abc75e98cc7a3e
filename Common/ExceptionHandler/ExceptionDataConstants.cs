namespace Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler
{
    public static class ExceptionDataConstants
    {
        /// <summary>
        /// What the caller should do about a handled exception.
        /// </summary>
        public enum ExceptionAction
        {
            UNKNOWNERROR,
            CONNECTIVITYISSUE
        }

        /// <summary>
        /// The part of the client an exception is reported for.
        /// </summary>
        public enum ExceptionReportingModule
        {
            QBView,
            VIEWMODEL,
            Model,
            QBCommands,
            AnalyticsModule,
            MSPA,
            HydrationWindow,
            QB_WIN_CLIENT,
            QBOWinsubproc
        }

        public struct ExceptionDetails
        {
            public ExceptionAction action;
        }
    }
}
