/*
 * Deletes the QBWinClient and QBWinClientUpdate folders under the install path given as the single
 * command-line argument, logging each step to a trace file. Each deletion runs in its own try
 * block, so a failure on the first folder is logged and the second is still attempted.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace QBWinCleaner
{
    class Program
    {
        static void Main(string[] args)
        {

            // The relative file name puts the log in the process's current working directory, not
            // necessarily beside the executable.
            var writer = new TextWriterTraceListener("QBWinCleaner.log");
            writer.TraceOutputOptions = TraceOptions.DateTime;
            Trace.Listeners.Add(writer);
            // Flushing after every write keeps the log complete even if the process ends abruptly.
            Trace.AutoFlush = true;

            // The listener is registered before this check, so a wrong argument count is still
            // logged before exiting with nothing deleted.
            if (args.Length != 1)
            {
                Trace.TraceError(String.Format("Invalid arguments - Length: {0}", args.Length));
                return;
            }

            string installPath = args[0];
            Trace.TraceInformation(String.Format("Input Path: {0}", installPath));

            String qbwinFolder = Path.Combine(installPath, "QBWinClient");
            Trace.TraceInformation(String.Format("QBWinClient folder Path: {0}", qbwinFolder));

            try
            {
                if (Directory.Exists(qbwinFolder))
                {
                    Trace.TraceInformation(String.Format("Deleting: {0}", qbwinFolder));
                    // Recursive deletion is required; without it, a non-empty folder throws
                    // instead of being removed.
                    Directory.Delete(qbwinFolder, true);
                    Trace.TraceInformation(String.Format("Deleted: {0}", qbwinFolder));
                }
                else
                {
                    Trace.TraceInformation(String.Format("Path doesn't exist: {0}", qbwinFolder));
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and execution continues to the update
                // folder.
                Trace.TraceError(String.Format("Exception: {0}", ex.Message));
            }

            String qbwinUpdate = Path.Combine(installPath, "QBWinClientUpdate");
            Trace.TraceInformation(String.Format("QBWinClientUpdate folder Path: {0}", qbwinUpdate));

            try
            {
                if (Directory.Exists(qbwinUpdate))
                {
                    Trace.TraceInformation(String.Format("Deleting: {0}", qbwinUpdate));
                    Directory.Delete(qbwinUpdate, true);
                    Trace.TraceInformation(String.Format("Deleted: {0}", qbwinUpdate));
                }
                else
                {
                    Trace.TraceInformation(String.Format("Path doesn't exist: {0}", qbwinUpdate));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(String.Format("Exception: {0}", ex.Message));
            }
        }
    }
}
