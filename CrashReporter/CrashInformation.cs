using System;
using System.IO;
using System.Diagnostics;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Serializable informations.
    /// </summary>
    public abstract class Information
    {
        /// <summary>
        /// Generate the corresponding information objects.
        /// </summary>
        /// <returns>Serializable data.</returns>
        public abstract Data Generate();
    }

    /// <summary>
    /// Creates the Crash Dump.
    /// </summary>
    public class CrashInformation : Information
    {
        /// <summary>
        /// The target dump file path; any existing file there is truncated.
        /// </summary>
        private string FilePath { get; set; }
        private DumpTypeFlag DumpType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrashInformation"/> class.
        /// </summary>
        /// <param name="dumpType">Type of the dump.</param>
        /// <param name="filePath">The file path.</param>
        public CrashInformation(DumpTypeFlag dumpType, string filePath)
        {
            this.FilePath = filePath;
            this.DumpType = dumpType;
        }

        /// <summary>
        /// Generate this instance.
        /// </summary>
        /// <returns></returns>
        public override Data Generate()
        {
            // Generate the CrashDump.
            try
            {
                // The stream must stay open while the native call writes to its raw handle; the
                // using block keeps the handle alive until the write is done.
                using (FileStream fs = new FileStream(this.FilePath, FileMode.Create))
                {
                    using (Process currentProcess = Process.GetCurrentProcess())
                    {
                        // The boolean result is dropped, so a failed dump leaves an empty file
                        // with no error reported.
                        ProxyToNative.MiniDumpWriteDump(currentProcess.Handle, currentProcess.Id, fs.SafeFileHandle.DangerousGetHandle(), (uint)this.DumpType, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
            catch (Exception)
            {
                //Failed to create the Crash Report.
            }

            // Return null.
            return null;
        }
    }
}
