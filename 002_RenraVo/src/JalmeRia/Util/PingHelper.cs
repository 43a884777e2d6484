/*
 * Reachability check: pings the host (of the URL, if a URL is given) through the engine's host map on a background task and
 * reports success and duration in seconds on the main thread. No reply within the timeout counts as failed.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace JalmeRia.Util
{
    public static class PingHelper
    {
        public static void ping(string hostOrUrl, Action<bool, float> onResult, float timeoutInSec = 1.5f)
        {
            string host = hostOrUrl;
            Uri uri;
            if (hostOrUrl.Contains("://") && Uri.TryCreate(hostOrUrl, UriKind.Absolute, out uri)) {
                host = uri.Host;
            }
            Task.Run(() => {
                var watch = Stopwatch.StartNew();
                bool success = false;
                try {
                    success = UnityEngine.Networking.HostMap.Ping(host, (int)(timeoutInSec * 1000));
                } catch (Exception) {
                    success = false;
                }
                float durationInSec = (float)watch.Elapsed.TotalSeconds;
                MainThread.InvokeAsync(() => onResult(success, durationInSec));
            });
        }
    }
}
