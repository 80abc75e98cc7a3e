using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Intuit.FenriVex.QBOWinClient.Common.Logging
{
    /// <summary>
    /// Appends to the client's log file, Log\QBWinclient.log under the user app data folder
    /// (%APPDATA%\Intuit\QBWinClient), which the crash reporter copies into its report. Every
    /// instance and every process of the client writes to that one file.
    /// </summary>
    public class FileLogService : ILogService
    {
        private static readonly object fileLock = new object();
        private static readonly int processId = Process.GetCurrentProcess().Id;
        private readonly string typeName;

        public FileLogService(Type type)
        {
            typeName = type.FullName;
        }

        private static string LogFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Intuit", "QBWinClient", "Log", "QBWinclient.log");
            }
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Fatal(string message)
        {
            Write("FATAL", message);
        }

        private void Write(string level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}:{2}] {3} {4} - {5}{6}",
                DateTime.Now, processId, System.Threading.Thread.CurrentThread.ManagedThreadId,
                level, typeName, message, Environment.NewLine);
            byte[] bytes = Encoding.UTF8.GetBytes(line);

            // A failed write is dropped: logging never breaks the caller.
            try
            {
                lock (fileLock)
                {
                    string path = LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
