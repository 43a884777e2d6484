// Stands in for Dropbox (www.dropbox.com sign-in, api.dropboxapi.com API v2, content.dropboxapi.com downloads): a folder
// of this machine (--dropbox-folder, default <data>/dropbox/files) is the signed-in user's Dropbox.
// Sign-in: /oauth2/authorize sends the browser back to the app's redirect_uri with a new token (response_type=token)
// or code (response_type=code), or with error=access_denied when the user cancels (--dropbox-consent deny).
// Tokens and codes are kept in <data>/dropbox/tokens.txt; the account is --dropbox-email (default user@dropbox.example).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class Dropbox
    {
        public static void Map(WebApplication app, string data, string[] args) {
            var cfg = app.Configuration;
            string state = Path.Combine(data, "dropbox");
            string root = Path.GetFullPath(cfg["dropbox-folder"] ?? Path.Combine(state, "files"));
            string email = cfg["dropbox-email"] ?? "user@dropbox.example";
            bool consent = !string.Equals(cfg["dropbox-consent"], "deny", StringComparison.OrdinalIgnoreCase);
            Directory.CreateDirectory(state);
            Directory.CreateDirectory(root);
            var tokens = new IssuedTokens(Path.Combine(state, "tokens.txt"));
            string accountId = "dbid:" + Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(email))).Substring(0, 24);
            Func<HttpRequest, bool> authorized = r => {
                string h = r.Headers.Authorization.ToString();
                if (string.IsNullOrEmpty(h)) h = r.Query["authorization"].ToString();
                return h.StartsWith("Bearer ") && tokens.Known("token", h.Substring(7).Trim());
            };
            Func<string, string, int, IResult> error = (summary, tag, status) => Results.Text(
                new JsonObject { ["error_summary"] = summary + "/", ["error"] = new JsonObject { [".tag"] = tag } }.ToJsonString(),
                "application/json", null, status);
            IResult unauthorized = Results.Text("{\"error_summary\": \"invalid_access_token/\", \"error\": {\".tag\": \"invalid_access_token\"}}", "application/json", null, 401);

            // Dropbox paths: "" is the root, otherwise "/a/b"; matched without regard to case, as Dropbox does.
            Func<string, string> local = path => {
                if (path == null) return null;
                if (path == "" || path == "/") return root;
                if (!path.StartsWith("/")) return null;
                string cur = root;
                foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries)) {
                    if (part == "." || part == "..") return null;
                    var next = Directory.Exists(cur) ? Directory.EnumerateFileSystemEntries(cur)
                        .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
                    if (next == null) return null;
                    cur = next;
                }
                return cur;
            };
            Func<string, JsonObject> metadata = full => {
                string rel = "/" + Path.GetRelativePath(root, full).Replace('\\', '/');
                var m = new JsonObject {
                    [".tag"] = Directory.Exists(full) ? "folder" : "file",
                    ["name"] = Path.GetFileName(full),
                    ["id"] = "id:" + Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(rel.ToLowerInvariant()))).Substring(0, 22),
                    ["path_lower"] = rel.ToLowerInvariant(),
                    ["path_display"] = rel,
                };
                if (File.Exists(full)) {
                    var fi = new FileInfo(full);
                    string time = fi.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    m["client_modified"] = time;
                    m["server_modified"] = time;
                    m["rev"] = fi.LastWriteTimeUtc.Ticks.ToString("x");
                    m["size"] = fi.Length;
                }
                return m;
            };
            Func<HttpRequest, Task<JsonNode>> body = async r => {
                using (var s = new StreamReader(r.Body)) {
                    string text = await s.ReadToEndAsync();
                    return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
                }
            };

            app.MapGet("/www.dropbox.com/oauth2/authorize", (HttpRequest r) => {
                string redirect = r.Query["redirect_uri"];
                string type = r.Query["response_type"];
                if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(r.Query["client_id"]))
                    return Results.Text("invalid request: client_id and redirect_uri are needed", "text/plain", null, 400);
                if (!consent)
                    return Results.Redirect(redirect + (type == "code" ? "?" : "#") + "error=access_denied&error_description=The+user+chose+not+to+give+your+app+access+to+their+Dropbox+account.");
                if (type == "code")
                    return Results.Redirect(redirect + "?code=" + tokens.Issue("code"));
                if (type != "token")
                    return Results.Text("invalid response_type", "text/plain", null, 400);
                return Results.Redirect(redirect + "#access_token=" + tokens.Issue("token") + "&token_type=bearer&account_id=" + Uri.EscapeDataString(accountId) + "&uid=1");
            });

            app.MapPost("/api.dropboxapi.com/oauth2/token", async (HttpRequest r) => {
                var form = await r.ReadFormAsync();
                if (form["grant_type"] != "authorization_code" || !tokens.Known("code", form["code"]))
                    return Results.Json(new { error = "invalid_grant", error_description = "code doesn't exist or has expired" }, statusCode: 400);
                return Results.Json(new { access_token = tokens.Issue("token"), token_type = "bearer", account_id = accountId, uid = "1" });
            });

            app.MapPost("/api.dropboxapi.com/2/users/get_current_account", (HttpRequest r) => {
                if (!authorized(r)) return unauthorized;
                string given = email.Split('@')[0];
                return Results.Json(new {
                    account_id = accountId, email, email_verified = true, disabled = false, country = "DE", locale = "en",
                    referral_link = "", is_paired = false,
                    name = new { given_name = given, surname = "", familiar_name = given, display_name = given, abbreviated_name = given.Substring(0, 1).ToUpperInvariant() },
                });
            });

            app.MapPost("/api.dropboxapi.com/2/files/get_metadata", async (HttpRequest r) => {
                if (!authorized(r)) return unauthorized;
                string full = local((string)(await body(r))?["path"]);
                if (full == null || full == root) return error("path/not_found", "path", 409);
                return Results.Text(metadata(full).ToJsonString(), "application/json");
            });

            app.MapPost("/api.dropboxapi.com/2/files/list_folder", async (HttpRequest r) => {
                if (!authorized(r)) return unauthorized;
                var arg = await body(r);
                string full = local((string)arg?["path"]);
                if (full == null) return error("path/not_found", "path", 409);
                if (!Directory.Exists(full)) return error("path/not_folder", "path", 409);
                bool recursive = arg["recursive"] != null && (bool)arg["recursive"];
                var entries = new JsonArray();
                foreach (var e in Directory.EnumerateFileSystemEntries(full, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).OrderBy(e => e, StringComparer.Ordinal))
                    entries.Add(metadata(e));
                return Results.Text(new JsonObject { ["entries"] = entries, ["cursor"] = "", ["has_more"] = false }.ToJsonString(), "application/json");
            });

            Func<HttpRequest, IResult> download = r => {
                if (!authorized(r)) return unauthorized;
                JsonNode arg;
                try { arg = JsonNode.Parse(r.Query["arg"].ToString()); } catch (JsonException) { return Results.Text("Error in call: could not decode input as JSON", "text/plain", null, 400); }
                string path = (string)arg?["path"] ?? "";
                string full = path.StartsWith("id:") ? Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).FirstOrDefault(f => (string)metadata(f)["id"] == path) : local(path);
                if (full == null || !File.Exists(full)) return error("path/not_found", "path", 409);
                r.HttpContext.Response.Headers["Dropbox-API-Result"] = metadata(full).ToJsonString();
                return Results.File(File.ReadAllBytes(full), "application/octet-stream");
            };
            app.MapGet("/content.dropboxapi.com/2/files/download", download);
            app.MapPost("/content.dropboxapi.com/2/files/download", download);
        }
    }
}
