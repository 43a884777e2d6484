/*
 * Reachability check: opens a TCP connection to the host (port of the URL, else 80) on a
 * background task and reports success and duration in seconds on the main thread. A connection
 * that is not up within the timeout counts as failed.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace JalmeRia.Util
{
    public static class PingHelper
    {
        public static void ping(string hostOrUrl, Action<bool, float> onResult, float timeoutInSec = 1.5f)
        {
            string host = hostOrUrl;
            int port = 80;
            Uri uri;
            if (hostOrUrl.Contains("://") && Uri.TryCreate(hostOrUrl, UriKind.Absolute, out uri)) {
                host = uri.Host;
                port = uri.Port > 0 ? uri.Port : 80;
            }
            Task.Run(() => {
                var watch = Stopwatch.StartNew();
                bool success = false;
                try {
                    using (var client = new TcpClient()) {
                        var connect = client.ConnectAsync(host, port);
                        success = connect.Wait(TimeSpan.FromSeconds(timeoutInSec)) && client.Connected;
                    }
                } catch (Exception) {
                    success = false;
                }
                float durationInSec = (float)watch.Elapsed.TotalSeconds;
                MainThread.InvokeAsync(() => onResult(success, durationInSec));
            });
        }
    }
}
