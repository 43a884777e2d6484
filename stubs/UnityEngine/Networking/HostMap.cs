// Part of the engine stand-in (the host's side of ../shared/servers.md): every call of the project that leaves the
// process goes through this map. A host (or host:port) that the code names is sent to a base URL on this machine
// (path and query kept, https taken as http); a host that is neither mapped nor this machine is never contacted.
// The map is the environment variable UNITY_HOSTS ("host=url" entries, separated by ';' or new lines), else the
// default map kept in stubs/Servers/hosts.map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

namespace UnityEngine.Networking
{
    public static class HostMap
    {
        static Dictionary<string, string> map;

        public static string DefaultSpec {
            get {
                using (var s = typeof(HostMap).Assembly.GetManifestResourceStream("hosts.map"))
                using (var r = new StreamReader(s)) return r.ReadToEnd();
            }
        }

        // Replaces the map (null: UNITY_HOSTS, else the default map).
        public static void Set(string spec) {
            var m = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in (spec ?? Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? DefaultSpec).Split(';', '\n')) {
                var entry = line.Trim();
                int eq = entry.IndexOf('=');
                if (entry.Length == 0 || entry.StartsWith("#") || eq < 0) continue;
                m[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim().TrimEnd('/');
            }
            map = m;
        }

        // The URL to send a request for `uri` to, or null when it may not be sent.
        public static Uri Route(Uri uri) {
            if (uri.IsFile) return uri;
            if (map == null) Set(null);
            string target;
            if (map.TryGetValue(uri.Host + ":" + uri.Port, out target) || map.TryGetValue(uri.Host, out target))
                return new Uri(target + uri.PathAndQuery);
            return IsThisMachine(uri.Host) ? uri : null;
        }

        // The address of a UDP or TCP peer (host and port) to use instead, or null when it may not be reached.
        public static IPEndPoint Route(string host, int port) {
            var u = Route(new Uri("tcp://" + host + ":" + port + "/"));
            if (u == null) return null;
            var ip = u.IsLoopback ? IPAddress.Loopback : Dns.GetHostAddresses(u.Host)[0];
            return new IPEndPoint(ip, u.Port);
        }

        // Reachability of a host: a mapped host answers when its server accepts a connection; this machine is pinged.
        public static bool Ping(string host, int timeoutMs) {
            var u = Route(new Uri("http://" + host + "/"));
            if (u == null) return false;
            try {
                if (u.Host != host) {
                    // a blocking connect: waiting on an asynchronous one would hold a pool thread that its completion needs
                    using (var c = new TcpClient()) { c.Connect(u.Host, u.Port); return c.Connected; }
                }
                using (var p = new System.Net.NetworkInformation.Ping()) return p.Send(host, timeoutMs).Status == IPStatus.Success;
            } catch (Exception) {
                return false;
            }
        }

        public static bool IsThisMachine(string host) {
            IPAddress ip;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)) return true;
            return IPAddress.TryParse(host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip);
        }
    }
}
