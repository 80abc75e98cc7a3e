using System;
using System.Security.Cryptography;
using System.Text;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// The code a crash report is filed under at the crash site: one code per crash location.
    /// </summary>
    public class CrashCode
    {
        /// <summary>
        /// Eight hex digits of the MD5 of "file name:line". The folder is left out, so the code
        /// does not depend on where the build ran.
        /// </summary>
        public string Generate(string fileName, string lineNumber)
        {
            string name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(name + ":" + lineNumber));
                return BitConverter.ToString(hash, 0, 4).Replace("-", string.Empty);
            }
        }
    }
}
