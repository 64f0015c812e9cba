using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LannoVan.Tests
{
    /// <summary>
    /// Starts the app as a user does: the Android host runs MainActivity in a fresh process with
    /// its own empty home folder, takes the touch lines and returns what the screen showed.
    /// </summary>
    static class AndroidHostRun
    {
        public static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        public static readonly string RepositoryRoot = FindRoot();
        static readonly string HostPath = Path.Combine(RepositoryRoot, "stubs", "AndroidHost", "bin", Configuration, "net10.0", "AndroidHost.dll");

        /// <summary>The settings of a user at the given place with the locator server running.</summary>
        public static Dictionary<string, string> At(string location) => new Dictionary<string, string>
        {
            ["LANNOVAN_DEVICE_LOCATION"] = location,
            ["LANNOVAN_API_URL"] = LocatorServerRun.Url,
            ["LANNOVAN_GOOGLE_API_URL"] = LocatorServerRun.Url + "/maps/"
        };

        /// <summary>The touch that goes through the disclosure and tutorial at a first start.</summary>
        public static readonly string[] ThroughStartUp = { "tap Use my location", "tap Skip", "tap Yes" };

        /// <summary>A first start through to the map, then this touch.</summary>
        public static string[] AtTheMap(params string[] touch) => ThroughStartUp.Concat(touch).ToArray();

        public static string Start(IEnumerable<string> touch, IDictionary<string, string> settings = null, string home = null)
        {
            home = home ?? Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            var start = new ProcessStartInfo("dotnet", $"\"{HostPath}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["HOME"] = home;
            // No run reaches an outside address: both services point at a closed local port
            // unless the test gives its own.
            start.Environment["LANNOVAN_API_URL"] = "http://127.0.0.1:9";
            start.Environment["LANNOVAN_GOOGLE_API_URL"] = "http://127.0.0.1:9/maps/";
            start.Environment.Remove("LANNOVAN_DEVICE_LOCATION");
            start.Environment.Remove("LANNOVAN_LOCATION_PERMISSION");
            start.Environment.Remove("LANNOVAN_SCREEN_READER");
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                start.Environment[setting.Key] = setting.Value;
            }

            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                foreach (var line in touch)
                {
                    process.StandardInput.WriteLine(line);
                }
                process.StandardInput.Close();
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                    throw new TimeoutException("The app did not finish: " + output.Result);
                }
                return output.Result;
            }
        }

        /// <summary>The screen printed after the last step.</summary>
        public static string LastScreen(string output) => output.Substring(Math.Max(0, output.LastIndexOf("\n> ", StringComparison.Ordinal)));

        static string FindRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "LannoVan.sln")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }

        /// <summary>The screen printed after the first step with this line.</summary>
        public static string ScreenAfter(string output, string step)
        {
            var start = output.IndexOf("> " + step + "\n", StringComparison.Ordinal);
            var end = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }
    }
}
