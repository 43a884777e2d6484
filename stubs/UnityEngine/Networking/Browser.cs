// Stand-in for the system's web browser, to which Application.OpenURL hands a URL. It prints the URL (a mailto: or
// share link is only printed). A page of a host in the host map is loaded (its redirects followed); when the page sends
// the browser on to an address of another scheme (an app's redirect URI, as sign-in pages do), that address opens the
// app as the OS would: Application.deepLinkActivated on the frame thread. Hosts not in the map are not contacted.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class Browser
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

        public static void Open(string url) {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https")) return;
            if (HostMap.Route(uri) == null) return;
            Task.Run(() => load(uri));
        }

        static async Task load(Uri uri) {
            try {
                for (int hops = 0; hops < 10; hops++) {
                    var target = HostMap.Route(uri);
                    if (target == null) { Console.WriteLine("[browser] not reachable: " + uri); return; }
                    using (var resp = await client.GetAsync(target)) {
                        var location = resp.Headers.Location;
                        int status = (int)resp.StatusCode;
                        if (status < 300 || status >= 400 || location == null) {
                            Console.WriteLine("[browser] " + status + " " + uri);
                            return;
                        }
                        var next = location.IsAbsoluteUri ? location : new Uri(uri, location);
                        if (next.Scheme != "http" && next.Scheme != "https") {
                            string link = location.IsAbsoluteUri ? location.OriginalString : next.ToString();
                            Console.WriteLine("[browser] opens the app with " + link);
                            Engine.Post(() => Application.openDeepLink(link));
                            return;
                        }
                        uri = next;
                    }
                }
            } catch (Exception e) {
                Console.WriteLine("[browser] " + uri + ": " + (e.InnerException ?? e).Message);
            }
        }
    }
}
