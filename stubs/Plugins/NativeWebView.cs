// Stand-in for the native web view behind UcWebView.WebView (the platform's browser engine in a view): it loads the page
// through the host map (redirects followed; hosts not in the map are not contacted) and hands the cookies the pages set
// to the app as the native side does ("name=value; name2=value2"), on the frame thread. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public static class NativeWebView
{
    static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

    public static void load(Uri url, Action<string> onCookies) {
        if (url.Scheme != "http" && url.Scheme != "https") return;
        Task.Run(async () => {
            var cookies = new List<string>();
            var uri = url;
            try {
                for (int hops = 0; hops < 10 && uri != null; hops++) {
                    var target = HostMap.Route(uri);
                    if (target == null) { Console.WriteLine("[web view] not reachable: " + uri); return; }
                    using (var resp = await client.GetAsync(target)) {
                        IEnumerable<string> set;
                        if (resp.Headers.TryGetValues("Set-Cookie", out set)) cookies.AddRange(set.Select(c => c.Split(';')[0].Trim()));
                        Console.WriteLine("[web view] " + (int)resp.StatusCode + " " + uri);
                        var location = resp.Headers.Location;
                        uri = (int)resp.StatusCode >= 300 && (int)resp.StatusCode < 400 && location != null ? new Uri(uri, location) : null;
                    }
                }
            } catch (Exception e) {
                Console.WriteLine("[web view] " + uri + ": " + (e.InnerException ?? e).Message);
            }
            if (cookies.Count > 0) Engine.Post(() => onCookies(string.Join("; ", cookies)));
        });
    }
}
