extern alias server;
using System.Net;
using System.Net.Sockets;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bridaNia.Tests
{
    /// <summary>The backend replacement on a free port and the app on the phone stand-in, as README's start joins them.</summary>
    public sealed class Harness : IDisposable
    {
        public readonly string Url;
        public readonly HttpClient Http;
        readonly Microsoft.AspNetCore.Builder.WebApplication backend;
        public Phone Phone;

        public Harness()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            backend = server::Server.BackendServer.Build(Url);
            backend.StartAsync().Wait();
            Http = new HttpClient { BaseAddress = new Uri(Url) };
        }

        public string DataDirectory { get; } = Directory.CreateTempSubdirectory("bridaNia-test").FullName;

        /// <summary>Starts (or restarts) the app on the phone, keeping its data folder.</summary>
        public Phone Start(string platform = "Android", params (string, string)[] settings)
        {
            Phone?.Dispose();
            var options = new PhoneOptions { Platform = platform, DataDirectory = DataDirectory, SettleSeconds = 20 };
            options.Settings["ApiUrl"] = Url + "/api/v2";
            options.Azurite = Azurite.Url;
            foreach (var (name, value) in settings) options.Settings[name] = value;
            return Phone = Phone.Start(() => new App(), options);
        }

        public string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands) screen = Phone.Do(command);
            return screen;
        }

        public void Dispose()
        {
            Phone?.Dispose();
            backend.StopAsync().Wait();
            Http.Dispose();
        }
    }
}
