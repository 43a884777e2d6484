// The LAN multi-user session of the 360 player, the project server migration and the upload and
// download test scripts, through the app's own classes against the stand-in server program.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using RenraVo.Networking;
using Xunit;

public class ToolScriptTests : EngineTest
{
    [Fact]
    public void lan_hostSendsTheTimeScale_clientOfTheSessionAppliesItToItsAnimations() {
        // The HUD's network switch: this player becomes the session's host.
        ZenterioNetworkFactory.isHost = true;
        var hostSide = ZenterioNetworkFactory.instance(true);
        Engine.Frame();
        // A second player of the same session (as an HMD starts it) is a client, with an animation playing.
        ZenterioNetworkFactory.isHost = false;
        var viewer = new GameObject("secondPlayer");
        viewer.AddComponent<ZenterioNetworkFactory>();
        var flow = new GoTweenFlow(new GoTweenCollectionConfig().setIterations(-1).setId(1));
        flow.insert(0, new GoTween(viewer.transform, 10f, new GoTweenConfig().localPosition(Vector3.one)));
        flow.play();
        Assert.True(Engine.RunUntil(() => viewer.GetComponent<SimpleNetworkManager>()?.client?.isConnected == true, 300)); // broadcasts go once a real second

        hostSide.sendNewTimeScale(0.5f);
        try {
            Assert.True(Engine.RunUntil(() => flow.timeScale == 0.5f, 10));
        } finally {
            ZenterioNetworkFactory.stopDiscovery();
            ZenterioNetworkFactory.stopClient();
            ZenterioNetworkFactory.stopServer();
        }
    }

    static string route(string url) { return UnityEngine.Networking.HostMap.Route(new Uri(url)).ToString(); }

    // The user's session on the backend, as a browser login gives it (the login page answers with its JSESSIONID).
    static string browserSession(string email, string password) {
        var url = route("https://app.sitetours.example/v1/auth/basicLogin");
        using (var http = new System.Net.Http.HttpClient()) {
            var resp = http.PostAsync(url, new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> {
                ["userId"] = email, ["password"] = password })).Result;
            return resp.Headers.GetValues("Set-Cookie").First().Split(';')[0].Split('=')[1];
        }
    }

    [Fact]
    public void migration_importsABackendProject_reuploadsItsAssetsToTheEuHost_andSavesItUnderANewId() {
        using (var servers = startServers("--user", "mia@example.com:pw:Mia")) {
            // Mia's project on the backend: a slide with a thumbnail, saved through the app's own upload.
            var sid = browserSession("mia@example.com", "pw");
            var users = Path.Combine(serverData, "backend", "users");
            // A paid role, given by the test alone (the migration saves an unlisted project).
            foreach (var f in Directory.GetFiles(users)) File.WriteAllText(f, File.ReadAllText(f).Replace("\"user_role_basic\"", "\"user_role_pro\""));
            string put(string body, string type) {
                using (var http = new System.Net.Http.HttpClient()) {
                    http.DefaultRequestHeaders.Add("Cookie", "JSESSIONID=" + sid);
                    var signed = System.Text.Json.Nodes.JsonNode.Parse(http.GetStringAsync(route("https://app.sitetours.example/v1/file/signedUrl?contentType=" + type)).Result)["data"]["uploadUrl"].GetValue<string>();
                    var content = new System.Net.Http.StringContent(body);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(type);
                    http.PutAsync(route(signed), content).Result.EnsureSuccessStatusCode();
                    return signed.Split('?')[0];
                }
            }
            var thumb = put("thumbnail", "image/jpeg");
            var slides = put("{\"settings\":{\"projectFormatVersion\":\"2.0\"},\"slides\":[{\"sId\":1,\"name\":\"Ground floor\",\"thumbnailUrl\":\"" + thumb + "\"}]}", "application/json");
            string usId;
            using (var http = new System.Net.Http.HttpClient()) {
                http.DefaultRequestHeaders.Add("Cookie", "JSESSIONID=" + sid);
                var r = http.PostAsync(route("https://app.sitetours.example/v2/projects"),
                    new System.Net.Http.StringContent("{\"name\":\"Site A\",\"accessLevel\":\"public\",\"fileUrl\":\"" + slides + "\"}")).Result.Content.ReadAsStringAsync().Result;
                usId = System.Text.Json.Nodes.JsonNode.Parse(r)["data"]["id"].GetValue<string>();
            }

            new GameObject("ProjectServerMigration").AddComponent<UcHoloplayer.UcProjectServerMigration.ProjectServerMigration>();
            Assert.True(logIn("mia@example.com", "pw"));
            Assert.True(Engine.RunUntil(() => find("Button:IMPORT PROJECT") != null, 10));
            type("InputField", usId);
            click("IMPORT PROJECT");
            Assert.True(Engine.RunUntil(() => find("Button:Start Exporting Project") != null, 10));
            click("Start Exporting Project");
            // The EU login page opens in the browser; its login comes back to the app as an intent.
            Engine.RunUntil(() => false, 3);
            EventBus.Broadcast("OnIntentFilter", "holo://login?jsession=" + sid);
            var projects = Path.Combine(serverData, "backend", "projects");
            var clock = System.Diagnostics.Stopwatch.StartNew(); // the helper's queues wait on real time
            while (Directory.GetDirectories(projects).Length < 2 && clock.ElapsedMilliseconds < 60000) { Engine.Frame(); System.Threading.Thread.Sleep(5); }
            Assert.True(Directory.GetDirectories(projects).Length == 2, "no EU project saved");
            var euId = Path.GetFileName(Directory.GetDirectories(projects).Single(d => Path.GetFileName(d) != usId));
            var saved = File.ReadAllText(Path.Combine(projects, euId, "project.json"));
            Assert.Contains("\"accessLevel\":\"unlisted\"", saved.Replace(" ", "").Replace("\n", ""));
            Assert.Contains("https://api.eu-projects.example/files/", saved); // its thumbnail, re-uploaded to the EU host
            Assert.Single(Directory.GetFiles(Path.Combine(serverData, "eu", "files")));
        }
    }
}
