using System;
using System.Runtime.InteropServices;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Field order must match the Win32 RECT layout of left, top, right, bottom, because
    /// GetWindowRect fills it by reference.
    /// </summary>
    public class Generic
    {
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;            
        }
    }

    /// <summary>
    /// Class to wrap NativeMethods from the Win32 API.
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// Generates the Dump File.
        /// Calls into the windows native call to generate the minidump of the process that is crashed or crashing.
        /// </summary>
        /// <param name="hProcess">The process handle.</param>
        /// <param name="ProcessId">The process id.</param>
        /// <param name="hFile">The handle of the dump file.</param>
        /// <param name="DumpType">Type of the dump - Normal or Diagnostic</param>
        /// <param name="ExceptionParam">The exception param - null to preserve exception code else some other info</param>
        /// <param name="UserStreamParam">The user stream param.null to avoid any additional streams</param>
        /// <param name="CallackParam">The callack param.optional App - specific callbacks if needed null to use Default callbacks</param>
        /// <returns></returns>
        [DllImport("dbghelp.dll")]
        public static extern bool MiniDumpWriteDump(
                                        IntPtr hProcess,
                                        int ProcessId,
                                        IntPtr hFile, 
                                        uint DumpType,
                                        IntPtr ExceptionParam, 
                                        IntPtr UserStreamParam, 
                                        IntPtr CallackParam);

        /// <summary>
        /// Returns zero when no window has focus; GetWindowRect then fails.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Win32 returns a nonzero BOOL on success; it is declared here as uint.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowRect(IntPtr hWnd, ref Generic.Rect rect);
    }

    /// <summary>
    /// Proxy for Native Methods to avoid the direct call into NativeMethods class. Maintaining Future Scope
    /// </summary>
    public static class ProxyToNative
    {
        /// <summary>
        /// Drops the native boolean result, so callers cannot detect a failed dump.
        /// </summary>
        public static void MiniDumpWriteDump(IntPtr hProcess,
                                              int ProcessId,
                                              IntPtr hFile, 
                                              uint DumpType,
                                              IntPtr ExceptionParam, 
                                              IntPtr UserStreamParam, 
                                              IntPtr CallackParam)
        { 
           // Making Call to Native
           NativeMethods.MiniDumpWriteDump(hProcess, ProcessId, hFile, DumpType, ExceptionParam, UserStreamParam, CallackParam);           
        }

        /// <summary>
        /// Plain pass-through with no added checks.
        /// </summary>
        public static IntPtr GetForegroundWindow()
        {
            return NativeMethods.GetForegroundWindow();
        }

        /// <summary>
        /// Passes the struct by reference so the native call can fill it.
        /// </summary>
        public static uint GetWindowRect(IntPtr hWnd, ref Generic.Rect rect)
        {
            return NativeMethods.GetWindowRect(hWnd, ref rect);
        }
    }
}
