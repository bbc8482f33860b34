/*
 * Runs the API server replacement as a child dotnet process for the tests and points the static
 * client settings at it. The constructor finds a free loopback port, starts the server with that
 * port in its --urls, waits until a TCP connection to the port succeeds, and then calls UseServer.
 * Dispose kills the process. Through ApiServerCollection, xUnit makes one instance that every test
 * class in the "API server" collection shares.
 */
using LanreVex.CommonLibrary.WebAPI;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LanreVex.Tests
{
    /// <summary>
    /// Starts the LanreVex API server replacement (stubs/LanreVexApiServer) on a free port of 127.0.0.1,
    /// and points the client's settings at it.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        private readonly Process _process;

        public ApiServer()
        {
            // Binding to port 0 makes the system choose a free port. The listener is stopped at
            // once so the server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Url = new Uri($"http://127.0.0.1:{port}/");
            // The server must already be built in Debug for net10.0; this path does not build it.
            string server = Path.Combine(RepositoryRoot, "stubs", "LanreVexApiServer", "bin", "Debug", "net10.0", "LanreVexApiServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls {Url}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });

            // Polls every 100 ms for up to 300 tries, about 30 seconds. If the process exits, the
            // wait ends early and its error output goes into the exception message.
            for (int attempt = 0; !IsListening(port); attempt++)
            {
                if (attempt == 300 || _process.HasExited)
                {
                    throw new InvalidOperationException("The API server replacement did not start: " + _process.StandardError.ReadToEnd());
                }

                Thread.Sleep(100);
            }

            UseServer();
        }

        public static string RepositoryRoot
        {
            get
            {
                var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

                while (!File.Exists(Path.Combine(folder.FullName, "LanreVex.sln")))
                {
                    folder = folder.Parent;
                }

                return folder.FullName;
            }
        }

        public Uri Url { get; }

        /// <summary>
        /// Points the client at this server (a test may have pointed it elsewhere).
        /// </summary>
        public void UseServer()
        {
            ClientApi.Settings.ApiUrl = new Uri(Url, "api/");
            ClientApi.Settings.LanreVexSiteUrl = Url;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }

        private static bool IsListening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("API server")]
    public class ApiServerCollection : ICollectionFixture<ApiServer>
    {
    }
}
