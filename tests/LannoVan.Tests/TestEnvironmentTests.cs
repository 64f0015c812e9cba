using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LannoVan.Core;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>
    /// The tests that run the app's code in this process. The device state takes its home folder
    /// and settings when it is first touched, so the collection sets them before its first test,
    /// whatever the order: a temporary home and a user in London with the locator server running.
    /// </summary>
    [CollectionDefinition("App in this process", DisableParallelization = true)]
    public class AppInThisProcess : ICollectionFixture<AppInThisProcess.Settings>
    {
        public sealed class Settings : IDisposable
        {
            readonly Dictionary<string, string> previous;

            public Settings()
            {
                Values["HOME"] = Directory.CreateTempSubdirectory("lannovan-home-").FullName;
                previous = Values.Keys.ToDictionary(name => name, Environment.GetEnvironmentVariable);
                foreach (var setting in Values)
                {
                    Environment.SetEnvironmentVariable(setting.Key, setting.Value);
                }
            }

            public Dictionary<string, string> Values { get; } = AndroidHostRun.At("51.5074,-0.1278");

            public void Dispose()
            {
                foreach (var setting in previous)
                {
                    Environment.SetEnvironmentVariable(setting.Key, setting.Value);
                }
            }
        }
    }

    /// <summary>
    /// The internal test build: the app's own static flag is set before the app starts, so this
    /// test runs the Android host in the test process, in the collection's settings.
    /// </summary>
    [Collection("App in this process")]
    public class TestEnvironmentTests
    {
        readonly AppInThisProcess.Settings settings;

        public TestEnvironmentTests(AppInThisProcess.Settings settings)
        {
            this.settings = settings;
        }

        [Fact]
        public void TheEnvironmentTabOpensTheTestEnvironmentPage()
        {
            var input = Console.In;
            var output = Console.Out;
            var screen = new StringWriter();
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
            }

            var text = screen.ToString();
            Assert.Contains("Internal testing v: 2.4.0", AndroidHostRun.ScreenAfter(text, "tap Menu and search filters"));
            var page = AndroidHostRun.LastScreen(text);
            Assert.Contains("== Environment Details", page);
            Assert.Contains("API Address:\n" + new Uri(settings.Values["LANNOVAN_API_URL"]).Host, page);
            Assert.Contains("https://website-test.northway.example/mobile-application/apps-advice-and-guidance", page);
        }
    }
}
