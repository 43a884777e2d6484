// Stand-in server program for the servers and devices the app talks to (../shared/servers.md): one ASP.NET Core
// minimal API, each server in its own file under its host's path prefix (the prefixes of hosts.map).
// Start: dotnet run --project stubs/Servers -- --urls http://localhost:5080 --data <folder> [server options]
// Tests start it in-process on a free port (Start) and point the host map at it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class ServerProgram
    {
        public static void Main(string[] args) { Build(args).Run(); }

        public static WebApplication Build(string[] args) {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            string data = Path.GetFullPath(builder.Configuration["data"] ?? "server-data");
            Directory.CreateDirectory(data);
            Connectivity.Map(app, data, args);
            CameraDevice.Map(app, data, args);
            Backend.Map(app, data, args);
            WebSites.Map(app, data, args);
            Dropbox.Map(app, data, args);
            GoogleDrive.Map(app, data, args);
            Updates.Map(app, data, args);
            Portal.Map(app, data, args);
            SiteStreamToken.Map(app, data, args);
            ReqRes.Map(app, data, args);
            Downloads.Map(app, data, args);
            EuHost.Map(app, data, args);
            return app;
        }

        // Starts the program on a free port of this machine; returns it and its base URL.
        public static WebApplication Start(string data, out string baseUrl, params string[] args) {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            baseUrl = "http://localhost:" + port;
            var app = Build(new[] { "--urls", baseUrl, "--data", data }.Concat(args).ToArray());
            app.StartAsync().Wait();
            return app;
        }
    }

    // The codes and tokens that a sign-in server (Dropbox, Google) issued, one "kind token" a line in a file of its state.
    sealed class IssuedTokens
    {
        readonly string file;
        readonly object gate = new object();

        public IssuedTokens(string file) { this.file = file; }

        public string Issue(string kind) {
            string t = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
            lock (gate) File.AppendAllLines(file, new[] { kind + " " + t });
            return t;
        }

        public bool Known(string kind, string t) {
            if (string.IsNullOrEmpty(t)) return false;
            lock (gate) return File.Exists(file) && File.ReadLines(file).Contains(kind + " " + t);
        }
    }
}
