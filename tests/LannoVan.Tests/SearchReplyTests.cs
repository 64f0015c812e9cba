using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>What the user sees for each kind of reply from the locator API.</summary>
    public class SearchReplyTests
    {
        /// <summary>Runs the app to its first search against a server that gives this reply.</summary>
        static string FirstSearchWith(int status, string body)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var http = new HttpListener())
            {
                http.Prefixes.Add($"http://127.0.0.1:{port}/");
                http.Start();
                _ = Task.Run(async () =>
                {
                    while (http.IsListening)
                    {
                        var context = await http.GetContextAsync();
                        var reply = context.Request.Url.AbsolutePath.EndsWith("RetrieveInstitutionNames") ? "[]" : body;
                        context.Response.StatusCode = status;
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
                return AndroidHostRun.LastScreen(AndroidHostRun.Start(AndroidHostRun.ThroughStartUp, new Dictionary<string, string>
                {
                    ["LANNOVAN_DEVICE_LOCATION"] = "51.5074,-0.1278",
                    ["LANNOVAN_API_URL"] = $"http://127.0.0.1:{port}"
                }));
            }
        }

        [Fact]
        public void AnEmptyResultSaysNoLocationsWereFound()
        {
            Assert.Contains("No cash access locations found near this location.", FirstSearchWith(200, "{\"SearchResults\":[]}"));
        }

        [Fact]
        public void AnUnknownTypeInTheReplyFailsTheSearch()
        {
            var screen = FirstSearchWith(200, "{\"SearchResults\":[{\"Type\":\"Kiosk\",\"Id\":\"K1\",\"Latitude\":51.5,\"Longitude\":-0.12}]}");

            Assert.Contains("Could not search for ATMs.", screen);
        }

        [Fact]
        public void AServerErrorReadsAsNoConnection()
        {
            Assert.Contains("no internet connection available", FirstSearchWith(500, "{}"));
        }
    }
}
