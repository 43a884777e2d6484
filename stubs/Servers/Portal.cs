// Stands in for the web portal whose login page the web view test scene opens (portal.example): like a servlet
// container, it starts a session on the first request and sets its JSESSIONID cookie; sessions are kept in
// <data>/portal/sessions.txt.
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class Portal
    {
        public static void Map(WebApplication app, string data, string[] args) {
            string state = Path.Combine(data, "portal");
            Directory.CreateDirectory(state);
            string sessions = Path.Combine(state, "sessions.txt");
            object gate = new object();
            app.MapGet("/portal.example/{**path}", (HttpContext ctx, string path) => {
                string id = ctx.Request.Cookies["JSESSIONID"];
                bool known;
                lock (gate) known = id != null && File.Exists(sessions) && Array.IndexOf(File.ReadAllLines(sessions), id) >= 0;
                if (!known) {
                    id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    lock (gate) File.AppendAllLines(sessions, new[] { id });
                    ctx.Response.Headers.Append("Set-Cookie", "JSESSIONID=" + id + "; Path=/; HttpOnly");
                }
                if (path != "login") return Results.NotFound();
                return Results.Content("<html><body><form method=\"post\" action=\"login\"><input name=\"user\"><input name=\"password\" type=\"password\"><button>Log in</button></form></body></html>", "text/html");
            });
        }
    }
}
