using System;
using System.IO;
using LannoVan.Core;
using Xunit;

namespace LannoVan.Tests
{
    [CollectionDefinition("App in this process", DisableParallelization = true)]
    public class AppInThisProcess
    {
    }

    /// <summary>
    /// The internal test build: the app's own static flag is set before the app starts, so this
    /// test runs the Android host in its own process.
    /// </summary>
    [Collection("App in this process")]
    public class TestEnvironmentTests
    {
        [Fact]
        public void TheEnvironmentTabOpensTheTestEnvironmentPage()
        {
            var home = Directory.CreateTempSubdirectory("lannovan-home-").FullName;
            var settings = AndroidHostRun.At("51.5074,-0.1278");
            var previous = Environment.GetEnvironmentVariable("HOME");
            var input = Console.In;
            var output = Console.Out;
            var screen = new StringWriter();
            Environment.SetEnvironmentVariable("HOME", home);
            foreach (var setting in settings)
            {
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            }
            App.IsInternalTestEnvironment = true;
            try
            {
                Console.SetIn(new StringReader(string.Join("\n", AndroidHostRun.ThroughStartUp) + "\ntap Menu and search filters\ntap Test environment\n"));
                Console.SetOut(screen);
                AndroidHost.Program.Main(new string[0]);
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
                Environment.SetEnvironmentVariable("HOME", previous);
            }

            var text = screen.ToString();
            Assert.Contains("Internal testing v: 2.4.0", AndroidHostRun.ScreenAfter(text, "tap Menu and search filters"));
            var page = AndroidHostRun.LastScreen(text);
            Assert.Contains("== Environment Details", page);
            Assert.Contains("API Address:\n" + new Uri(settings["LANNOVAN_API_URL"]).Host, page);
            Assert.Contains("https://website-test.northway.example/mobile-application/apps-advice-and-guidance", page);
        }
    }
}
