using System;
using Xilium.CefGlue;

namespace QBOWinsubproc
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // The same executable serves every CEF child process type; Run dispatches on the
            // command-line arguments and returns that process's exit code.
            using (CefSubProcApp subproc = new CefSubProcApp())
            {
                // do not put any code/message-box here, this is a child process!                
                // this will start the whole application
                return subproc.Run(args);
            }   
        }  
    }
}
