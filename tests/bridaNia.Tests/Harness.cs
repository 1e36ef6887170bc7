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

        // A phone starts the app in a new process; here the app's static state is set back to its first values.
        static readonly Dictionary<System.Reflection.FieldInfo, object> firstValues = new[] { typeof(Constants), typeof(StaticData) }
            .SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));

        /// <summary>Starts (or restarts) the app on the phone, keeping its data folder.</summary>
        public Phone Start(string platform = "Android", params (string, string)[] settings)
        {
            Phone?.Dispose();
            foreach (var (field, value) in firstValues) field.SetValue(null, value);
            var options = new PhoneOptions { Platform = platform, DataDirectory = DataDirectory, SettleSeconds = 20 };
            options.Settings["ApiUrl"] = Url + "/api/v2";
            options.Azurite = Azurite.Url;
            foreach (var (name, value) in settings) options.Settings[name] = value;
            return Phone = Phone.Start(() => new App(), options);
        }

        /// <summary>Registers an account holder through the backend, as the registration pages do.</summary>
        public void Register(string email, string password, string region = "UK", string role = "Patient")
        {
            var body = "{\"email\":\"" + email + "\",\"pwd\":\"" + password + "\",\"name\":\"Pat\",\"surname\":\"Ient\",\"region\":\"" + region + "\",\"primaryRole\":{\"role\":\"" + role + "\"}}";
            Http.PostAsync("/api/v2/User", new StringContent(body, System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        /// <summary>Logs in on the open login page of either platform.</summary>
        public string LogIn(string email, string password) =>
            Do("tap LOGIN", "type entryLoginEmail " + email, "type entryLoginPassword " + password, "tap btnLoginUser");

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
