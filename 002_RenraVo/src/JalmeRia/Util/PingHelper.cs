/*
 * Reachability check: pings the host (of the URL, if a URL is given) through the engine's host map on a thread of its own
 * (pool threads busy with other work don't hold it back) and reports success and duration in seconds on the main thread.
 * No reply within the timeout counts as failed.
 */
using System;
using System.Diagnostics;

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
            new System.Threading.Thread(() => {
                var watch = Stopwatch.StartNew();
                bool success = false;
                try {
                    success = UnityEngine.Networking.HostMap.Ping(host, (int)(timeoutInSec * 1000));
                } catch (Exception) {
                    success = false;
                }
                float durationInSec = (float)watch.Elapsed.TotalSeconds;
                MainThread.InvokeAsync(() => onResult(success, durationInSec));
            }) { IsBackground = true }.Start();
        }
    }
}
