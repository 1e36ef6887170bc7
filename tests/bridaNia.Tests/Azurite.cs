using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace bridaNia.Tests
{
    /// <summary>Azurite's blob service (stubs/Azurite, installed there with npm ci) in memory on a free port, started once per
    /// test run and stopped when the run ends; Url is null when it isn't installed.</summary>
    public static class Azurite
    {
        static readonly Lazy<string> url = new Lazy<string>(Start);
        static Process azurite;
        public static string Url => url.Value;

        static string Start()
        {
            var dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "bridaNia.sln"))) dir = Path.GetDirectoryName(dir);
            var blob = Path.Combine(dir ?? "", "stubs/Azurite/node_modules/.bin/azurite-blob");
            if (!File.Exists(blob)) return null;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Azurite runs until this test run's end closes the pipe to the shell's input, however the run ends.
            azurite = Process.Start(new ProcessStartInfo("sh", new[] { "-c", "\"$0\" \"$@\" & cat >/dev/null; kill -9 $!", blob,
                "--inMemoryPersistence", "--skipApiVersionCheck", "--silent", "--blobHost", "127.0.0.1", "--blobPort", port.ToString() })
                { RedirectStandardInput = true, RedirectStandardOutput = true });
            string line;
            while ((line = azurite.StandardOutput.ReadLine()) != null && !line.Contains("successfully listens")) { }
            if (line == null) throw new InvalidOperationException("Azurite did not start");
            Task.Run(azurite.StandardOutput.ReadToEnd);
            return "http://127.0.0.1:" + port;
        }
    }
}
