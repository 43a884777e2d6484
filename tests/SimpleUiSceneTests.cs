// The library's test scenes that need a server (TimeoutTest, RestTests, InternetConnectionHelperTests)
// run against the stand-in server program through the host map, to their success path.
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JalmeRia.Tests;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class SimpleUiSceneTests : EngineTest
{
    [Fact]
    public void timeoutRestAndInternetCheckScenes_reachTheirServersThroughTheHostMap() {
        var errors = new ConcurrentQueue<string>();
        Application.LogCallback onLog = (msg, stack, type) => { if (type == LogType.Error) errors.Enqueue(msg); };
        Application.logMessageReceived += onLog;
        var last = new HttpListener(); // the last site of the REST chain, to see that the chain got there
        int port;
        using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
            s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            port = ((IPEndPoint)s.LocalEndPoint).Port;
        }
        last.Prefixes.Add("http://127.0.0.1:" + port + "/");
        last.Start();
        var lastPath = new ConcurrentQueue<string>();
        System.Threading.Tasks.Task.Run(() => {
            try {
                var ctx = last.GetContext();
                lastPath.Enqueue(ctx.Request.Url.AbsolutePath);
                ctx.Response.StatusCode = 200;
                ctx.Response.Close();
            } catch (System.Exception) { }
        });
        try {
            using (var servers = startServers()) {
                HostMap.Set(HostMap.DefaultSpec.Replace("http://localhost:5080", servers.Urls.First().TrimEnd('/'))
                    + "\nwww.twitter.com=http://127.0.0.1:" + port + "/twitter");

                // The 512 MB download is cut off by its 1 s limit: SendV2's abort and the request's own timeout race.
                new GameObject("TimeoutTest").AddComponent<TimeoutTest>();
                Assert.True(Engine.RunUntil(() => errors.Any(e => e.Contains("Request")), 300));
                Assert.Contains(errors.First(e => e.Contains("Request")), new[] { "Request aborted", "Request timeout" });

                new GameObject("RestTests").AddComponent<RestTests>();
                Assert.True(Engine.RunUntil(() => lastPath.Count == 1, 300));
                Assert.Equal("/twitter/", lastPath.Single());

                new GameObject("InternetConnectionHelperTests").AddComponent<InternetConnectionHelperTests>();
                Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<Text>().Any(t => t.text == "Request to connectivity-check.example has onSucc=True"), 300));
            }
        } finally {
            Application.logMessageReceived -= onLog;
            last.Stop();
        }
    }
}
