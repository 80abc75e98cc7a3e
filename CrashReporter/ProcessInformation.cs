/*
 * Snapshots the running process for the crash report: name, handle count, command line, start
 * time, CPU time, loaded modules and threads, all as strings in a ProcessData record. Failures are
 * swallowed, so the caller still gets a record, possibly part filled.
 */
using System;
using System.Diagnostics;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    // Process Information
    internal class ProcessInformation : Information
    {
        /// <summary>
        /// The method to generate the process information.
        /// </summary>
        /// <returns>The process information like Start Up Info, Arguements passed while starting the process, 
        /// the total processor time, etc.</returns>
        public override Data Generate()
        {
            ProcessData procData = new ProcessData();
            try
            {
                Process curProcess = Process.GetCurrentProcess();
                procData.HandleCount = curProcess.HandleCount.ToString();
                procData.ProcessName = curProcess.ProcessName;
                // This is the whole command line, executable path included.
                procData.StartUpInfo = Environment.CommandLine;
                procData.StartTime = curProcess.StartTime.ToString();
                procData.TotalProcessorTime = curProcess.TotalProcessorTime.ToString();

                string mdulNames = string.Empty;
                foreach (ProcessModule module in curProcess.Modules)
                {
                    // Each module adds name[version] and a comma, e.g. "a.dll[1.0],b.dll[2.0],",
                    // trailing comma kept.
                    mdulNames += module.ModuleName + "[" + module.FileVersionInfo.FileVersion + "],";
                }

                procData.Modules = mdulNames;

                string threadNames = string.Empty;
                foreach (ProcessThread thread in curProcess.Threads)
                {
                    // Threads follow the same form, e.g. "1234[Running],".
                    threadNames += thread.Id.ToString() + "[" + thread.ThreadState.ToString() + "],";
                }

                procData.Threads = threadNames;
            }
            catch (Exception)
            {
            }

            return procData;
        }
    }
}
