/*
 * Runs a CEF sub-process by wrapping the command-line arguments, supplying a QBCefApp for
 * render-process callbacks and returning CefRuntime.ExecuteProcess's exit code. Disposal holds no
 * resources.
 */
using System;
using Xilium.CefGlue;

namespace QBOWinsubproc
{
    class CefSubProcApp : System.IDisposable
    {
        public int Run(string[] args)
        {
            CefMainArgs mainArgs = new CefMainArgs(args);
            QBCefApp app = new QBCefApp();
            return CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
            
        }

        ~CefSubProcApp()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
