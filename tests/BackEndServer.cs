using System;
using System.Diagnostics;
using System.IO;

namespace EVLAVAN.HR.Tests
{
    /// <summary>
    /// Runs the back-end stand-in (stubs/BackEnd) on the port that the tests' App.config names, with its
    /// inbox reading the given resume file.
    /// </summary>
    internal sealed class BackEndServer : IDisposable
    {
        internal const int Port = 8932;
        private readonly Process process;

        internal BackEndServer(string resumeFile = null)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackEnd.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + (resumeFile == null ? "" : " \"" + resumeFile + "\"")) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
        }

        internal static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
