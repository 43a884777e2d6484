// Stands in for a Ricoh Theta V in Wi-Fi client mode on the site's LAN (192.168.1.100, the address its mDNS answer
// gives; hosts.map) with the JobWatch plug-in: its OSC API under HTTP digest authentication (realm "RICOH THETA V",
// user = the camera's id "THETAYL<serial>", password = the serial's digits unless --camera-password changed it):
// GET /osc/info, POST /osc/state, POST /osc/commands/execute with camera._listPlugins, camera._pluginControl
// (boot/finish), camera._setPlugin, camera.setOptions; and the plug-in's web server on port 8888 (hosts.map prefix
// "192.168.1.100-8888"), which listens only while the plug-in runs: GET /api/isConfigured, POST /api/settings (the
// project, room, password and session the plug-in streams with, kept in the camera's settings).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class ThetaClientMode
    {
        public const string Address = "192.168.1.100";
        const string Plugin = Address + "-8888", Realm = "RICOH THETA V", PluginPackage = "com.zenterio.jobwatcher";

        public static string CameraId(CameraDevice cam) { return "THETAYL" + cam.Model.Serial; }
        static bool on(CameraDevice cam) { return cam.On && cam.Model.Name == Realm; }

        public static void Map(WebApplication app, CameraDevice cam) {
            var nonces = new ConcurrentDictionary<string, bool>();
            Func<HttpContext, Func<IResult>, IResult> auth = (ctx, handler) => {
                if (!on(cam)) return Results.NotFound();
                if (authorized(cam, ctx.Request, nonces)) return handler();
                var nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
                nonces[nonce] = true;
                ctx.Response.Headers["WWW-Authenticate"] = "Digest realm=\"" + Realm + "\", qop=\"auth\", nonce=\"" + nonce + "\", algorithm=MD5";
                return Results.StatusCode(401);
            };
            app.MapGet("/" + Address + "/osc/info", (HttpContext ctx) => auth(ctx, () => CameraDevice.Json(OscCamera.Info(cam))));
            app.MapPost("/" + Address + "/osc/state", (HttpContext ctx) => auth(ctx, () => CameraDevice.Json(OscCamera.State(cam, Address))));
            app.MapPost("/" + Address + "/osc/commands/execute", async (HttpContext ctx) => {
                var body = await OscCamera.Body(ctx.Request);
                return auth(ctx, () => execute(cam, body));
            });
            app.MapGet("/" + Plugin + "/api/isConfigured", (HttpContext ctx) => {
                if (!on(cam) || cam.S.plugin != "running") { ctx.Abort(); return Results.Empty; }
                var s = cam.S.pluginSettings;
                Func<string, bool> has = k => s.ContainsKey(k) && s[k].Length > 0;
                return CameraDevice.Json(new { isConfigured = has("projectUrl") && has("projectRoomId") && has("JSESSIONID"), projectUrl = has("projectUrl"), roomId = has("projectRoomId"), projectPassword = has("projectPassword"), jsession = has("JSESSIONID") });
            });
            app.MapPost("/" + Plugin + "/api/settings", async (HttpContext ctx) => {
                if (!on(cam) || cam.S.plugin != "running") { ctx.Abort(); return Results.Empty; }
                var form = await ctx.Request.ReadFormAsync();
                foreach (var k in new[] { "projectUrl", "projectRoomId", "projectPassword", "JSESSIONID" }) cam.S.pluginSettings[k] = form[k].ToString();
                cam.save();
                return Results.Ok();
            });
        }

        static IResult execute(CameraDevice cam, System.Text.Json.Nodes.JsonNode body) {
            string name = body?["name"]?.ToString();
            var p = body?["parameters"];
            switch (name) {
                case "camera._listPlugins":
                    return CameraDevice.Json(new { name, state = "done", results = new { plugins = new[] {
                        new { packageName = PluginPackage, pluginName = "JobWatch", version = "1.4.0", type = "user", running = cam.S.plugin == "running", foreground = cam.S.plugin == "running", boot = true, force = false, webServer = true, exitStatus = "success", message = "", bootOptions = "" } } } });
                case "camera._pluginControl":
                    cam.S.plugin = p?["action"]?.ToString() == "boot" ? "running" : "stopped";
                    cam.save();
                    return CameraDevice.Json(new { name, state = "done" });
                case "camera._setPlugin":
                    if (p?["packageName"]?.ToString() != PluginPackage) return OscCamera.Error(name, "invalidParameterValue", "Plug-in " + p?["packageName"] + " is not installed");
                    return CameraDevice.Json(new { name, state = "done" });
                case "camera.setOptions":
                    var delay = p?["options"]?["sleepDelay"];
                    if (delay != null) { cam.S.sleepDelay = (int)delay; cam.save(); }
                    return CameraDevice.Json(new { name, state = "done" });
                default:
                    return OscCamera.Error(name, "unknownCommand", "Command " + name + " is unknown");
            }
        }

        // RFC 2617 digest with qop=auth, checked against the camera's password and a nonce it gave out.
        static bool authorized(CameraDevice cam, HttpRequest r, ConcurrentDictionary<string, bool> nonces) {
            string h = r.Headers["Authorization"];
            if (h == null || !h.StartsWith("Digest ")) return false;
            var f = h.Substring(7).Split(',').Select(x => x.Trim().Split('=', 2)).Where(x => x.Length == 2)
                .ToDictionary(x => x[0], x => x[1].Trim('"'));
            string get(string k) { return f.TryGetValue(k, out var v) ? v : ""; }
            if (get("username") != CameraId(cam) || !nonces.ContainsKey(get("nonce"))) return false;
            var ha1 = md5(get("username") + ":" + Realm + ":" + cam.Password);
            var ha2 = md5(r.Method + ":" + get("uri"));
            return get("response") == md5(ha1 + ":" + get("nonce") + ":" + get("nc") + ":" + get("cnonce") + ":" + get("qop") + ":" + ha2);
        }

        static string md5(string s) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant(); }
    }
}
