// Stands in for the backend's site-stream token route (app.sitetours.example/v2/service/token?s=sitestream; the rest
// of the backend is Backend.cs): for a logged-in session (cookie JSESSIONID) it opens a second session of the same
// user in the backend's <data>/backend/sessions.json, the one the camera's plug-in streams with, and answers
// {"data": "<session id>"}; without a valid session {"error": "..."} with 401.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class SiteStreamToken
    {
        static readonly object gate = new object();

        public static void Map(WebApplication app, string data, string[] args) {
            var file = Path.Combine(data, "backend", "sessions.json");
            app.MapGet("/app.sitetours.example/v2/service/token", (HttpContext c) => {
                if (c.Request.Query["s"] != "sitestream") return CameraDevice.Json(new { error = "unknown service " + c.Request.Query["s"] }, 400);
                var sid = c.Request.Cookies["JSESSIONID"];
                lock (gate) {
                    var sessions = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
                    var user = sid == null ? null : sessions[sid]?.ToString();
                    if (user == null) return CameraDevice.Json(new { error = "not logged in" }, 401);
                    var stream = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    sessions[stream] = user;
                    File.WriteAllText(file, sessions.ToJsonString());
                    return CameraDevice.Json(new { data = stream });
                }
            });
        }
    }
}
