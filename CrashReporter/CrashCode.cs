using Intuit.FenriVex.QBOWinClient.Common.Utility;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// The code a crash report is filed under at the crash site: one code per crash location.
    /// </summary>
    public class CrashCode
    {
        /// <summary>
        /// Eight upper-case hex digits of the checksum of "file name:line". The folder is left
        /// out, so the code does not depend on where the build ran.
        /// </summary>
        public string Generate(string fileName, string lineNumber)
        {
            string name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            return Checksum.GetChecksum(name + ":" + lineNumber).Substring(0, 8).ToUpperInvariant();
        }
    }
}
