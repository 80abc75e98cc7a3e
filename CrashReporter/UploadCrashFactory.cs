using System;
using Intuit.FenriVex.CrashReporter.UploadCrash;
namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Hands out one shared uploader; creating it is not thread-safe.
    /// </summary>
    public class UploadCrashFactory
    {
        // This Class acts like a singleton to get the method to upload crash to diagnostic server.        
        private static UploadCrashtoVOCSite _objVOC;        

        /// <summary>
        /// Gets the upload crash to VOC.
        /// </summary>
        /// <returns>Object to upload crash to Diagnostic Server.</returns>
        public static UploadCrashtoVOCSite GetUploadCrashToVOC()
        {
            if (_objVOC == null)
            {
                _objVOC = new UploadCrashtoVOCSite();
            }

            return _objVOC;
        }
    }
}
