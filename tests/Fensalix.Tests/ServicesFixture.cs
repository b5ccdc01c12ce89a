/*
 * Starts a local HTTP server on a free loopback port, serving files from the data folder beside
 * the test binaries, and points the Google and Zune clients at it through environment variables.
 * xUnit builds one instance for all test classes in the Services collection and disposes it after
 * them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Fensalix.Google;
using FensalixServices;
using Xunit;

namespace Fensalix.Tests
{
    /// <summary>
    /// The services stand-in on a free port, with the settings pointing the clients at it.
    /// </summary>
    public class ServicesFixture : IDisposable
    {
        readonly Server _server;

        public ServicesFixture()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("FENSALIX_GOOGLE_URL", Url);
            Environment.SetEnvironmentVariable("FENSALIX_ZUNE_URL", Url);
            // The variables are set before the server starts.
            _server = Server.Start(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
        }

        public string Url { get; private set; }

        public static async Task<ClientLoginResult> SignIn(GoogleService service)
        {
            return await service.GetAuthTokenAsync("user@example.com", "secret");
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    [CollectionDefinition("Services")]
    public class ServicesCollection : ICollectionFixture<ServicesFixture> { }
}
