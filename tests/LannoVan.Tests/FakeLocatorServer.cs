using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LannoVan.Tests
{
    /// <summary>
    /// A locator API on a free local port whose replies the test chooses, for the replies the
    /// stand-in server never gives.
    /// </summary>
    sealed class FakeLocatorServer : IDisposable
    {
        readonly HttpListener http = new HttpListener();

        /// <param name="reply">The status and body for a request's path.</param>
        public FakeLocatorServer(Func<string, (int Status, string Body)> reply)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            http.Prefixes.Add(Url + "/");
            http.Start();
            _ = Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    var context = await http.GetContextAsync();
                    var (status, body) = reply(context.Request.Url.AbsolutePath);
                    context.Response.StatusCode = status;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public void Dispose() => http.Close();
    }
}
