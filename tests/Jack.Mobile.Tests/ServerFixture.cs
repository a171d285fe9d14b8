using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DRAROLIO.Jack.Mobile;
using DRAROLIO.Jack.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// Starts the server replacement in-process on a free loopback port, points the app's API
    /// address at it and gives the app a fresh personal folder (SQLite cache and token).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Aplent = "JACK01";

        readonly WebApplication app;

        public ServerFixture()
        {
            var home = Path.Combine(Path.GetTempPath(), "jack-tests-" + Guid.NewGuid().ToString("N"));
            // .NET gives the Personal folder as $HOME/Documents, and only when it exists.
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Url = "http://127.0.0.1:" + port;
            RestRequestHandler.ApiUrl = Url;
            app = JackServer.Start(Url);
        }

        public string Url { get; }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            RestRequestHandler.AuthToken = null;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
