/*
 * Helpers for tests that need a fresh folder or must run a built executable as a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace QBOWinClient.Tests
{
    static class TestUtil
    {
        public static string NewTempDir()
        {
            // The N-format GUID gives a new, empty folder on each call.
            string dir = Path.Combine(Path.GetTempPath(), "qbtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs a .NET exe of the build (under mono when the tests run under Mono) and returns its exit code.
        public static int RunExe(string exePath, string arguments, string workingDirectory, int timeoutMs = 60000)
        {
            // Under Mono the exe is passed, quoted, as mono's first argument, so a path with
            // spaces stays one argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(mono ? "mono" : exePath, mono ? "\"" + exePath + "\" " + arguments : arguments)
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
            };
            using (var p = Process.Start(psi))
            {
                // On timeout the process is killed and a TimeoutException carrying the exe path is
                // thrown.
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exePath); }
                return p.ExitCode;
            }
        }
    }
}
