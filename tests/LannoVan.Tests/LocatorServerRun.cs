/*
 * Launches the locator server process once for the whole test run and hands out the base URL that
 * the server prints on its first line of output.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LannoVan.Tests
{
    /// <summary>
    /// The stand-in locator server, started once for the test run on a free local port.
    /// </summary>
    static class LocatorServerRun
    {
        /// <summary>
        /// By default Lazy&lt;T&gt; runs Start only once, even when several tests ask for the URL
        /// at the same time.
        /// </summary>
        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        static string Start()
        {
            var path = Path.Combine(AndroidHostRun.RepositoryRoot, "stubs", "LocatorServer", "bin", AndroidHostRun.Configuration, "net10.0", "LocatorServer.dll");
            // Port 0 leaves the choice of port to the server, so the URL has to be read back from
            // its output.
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{path}\" 0")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Kill(true) also ends any child processes when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill(true);
            var line = process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The locator server did not start.");
            return line.Substring("listening on ".Length);
        }
    }
}
