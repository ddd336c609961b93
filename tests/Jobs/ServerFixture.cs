using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Content;

namespace Tests.Jobs
{
    /// <summary>
    /// The server stand-in (stubs/Server, built with the solution) as a child process on a free port:
    /// <c>using var server = await TestServer.Start("--compute-ms", "200");</c>, then point the app at
    /// <see cref="Address"/> ("127.0.0.1:PORT", no scheme), e.g. with
    /// <c>JobHost.BootFresh(new HostOptions { LaunchIntent = server.SettingsIntent() })</c>. Disposing kills it.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        readonly Process _process;
        readonly System.Collections.Concurrent.ConcurrentQueue<string> _output = new System.Collections.Concurrent.ConcurrentQueue<string>();

        TestServer(Process process, int port)
        {
            _process = process;
            Port = port;
        }

        public int Port { get; }
        /// <summary>The requests answered so far, one line each: "GET /path?query -> status".</summary>
        public string[] Requests => _output.Where(line => line.Contains(" -> ")).ToArray();
        public string Address => "127.0.0.1:" + Port;
        public string Url => $"http://{Address}/";

        /// <summary>A .dmsettings file for this server (user demo/demo123, Standard mode, no TLS), as the
        /// VIEW intent Android starts the app with when that file is opened with it.</summary>
        public Intent SettingsIntent()
        {
            var file = Path.Combine(Path.GetTempPath(), $"dm-server-{Port}.dmsettings");
            File.WriteAllText(file, "<settings xmlns=\"http://www.pelmerel.de/2014/deltamaster/mobile-settings\"><webService server=\"" + Address
                + "\" secureConnection=\"false\" checkServerCertificate=\"false\" authenticationMode=\"Standard\" userName=\"demo\" password=\"demo123\"/></settings>");
            return new Intent(Intent.ActionView).SetData(global::Android.Net.Uri.Parse("file://" + file));
        }

        public static async Task<TestServer> Start(params string[] extraArgs)
        {
            var dll = ServerDll();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            // "--port", N among the arguments chooses the port, e.g. to start it again where the app expects it.
            var port = extraArgs.SkipWhile(arg => arg != "--port").Skip(1).Select(int.Parse).FirstOrDefault(FreePort());
            foreach (var arg in new[] { dll, "--port", port.ToString() })
                start.ArgumentList.Add(arg);
            foreach (var arg in extraArgs)
                start.ArgumentList.Add(arg);
            var server = new TestServer(Process.Start(start), port);
            server._process.OutputDataReceived += (_, e) => { if (e.Data != null) server._output.Enqueue(e.Data); };
            server._process.ErrorDataReceived += (_, _) => { };
            server._process.BeginOutputReadLine();
            server._process.BeginErrorReadLine();

            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            for (var waited = TimeSpan.Zero; waited < TimeSpan.FromSeconds(30); waited += TimeSpan.FromMilliseconds(100))
            {
                if (server._process.HasExited)
                    break;
                try
                {
                    // It is up once GetApiVersion answers: 200, or 401 with --sso (no token is sent).
                    if ((await http.GetAsync(server.Url + "Services/MobileService.asmx/GetApiVersion")).StatusCode is HttpStatusCode.OK or HttpStatusCode.Unauthorized)
                        return server;
                }
                catch (Exception e) when (e is HttpRequestException or TaskCanceledException) { }
                await Task.Delay(100);
            }
            server.Dispose();
            throw new InvalidOperationException($"The server stand-in ({dll}) did not answer on port {port}.");
        }

        /// <summary>The sample the server reads by default; pass a changed copy with "--data", FILE.</summary>
        public static string Sample => Path.Combine(Path.GetDirectoryName(ServerDll()), "sample.json");

        /// <summary>A port on which nothing listens (just released by the system).</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>stubs/Server/bin/CONFIG/net10.0/Server.dll beside this test assembly's tests/bin/CONFIG/net10.0.</summary>
        static string ServerDll()
        {
            var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var path = Path.Combine(outDir.Parent.Parent.Parent.Parent.FullName, "stubs", "Server", "bin", outDir.Parent.Name, outDir.Name, "Server.dll");
            return File.Exists(path) ? path : throw new FileNotFoundException("Build the solution first: the server stand-in is missing.", path);
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill(true);
                    _process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
