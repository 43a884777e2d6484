// Stands in for Google sign-in (accounts.google.com consent page, oauth2.googleapis.com token exchange,
// www.googleapis.com/oauth2/v1/tokeninfo) and the Google Drive REST API v2 (www.googleapis.com/drive/v2/files):
// a folder of this machine (--drive-folder, default <data>/drive/files) is the signed-in user's Drive.
// The consent page sends the browser back to redirect_uri with ?code=…, or ?error=access_denied when the user
// cancels (--google-consent deny). Codes and tokens are kept in <data>/drive/tokens.txt; the account is
// --google-email (default user@gmail.example).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class GoogleDrive
    {
        const string folderType = "application/vnd.google-apps.folder";

        public static void Map(WebApplication app, string data, string[] args) {
            var cfg = app.Configuration;
            string state = Path.Combine(data, "drive");
            string root = Path.GetFullPath(cfg["drive-folder"] ?? Path.Combine(state, "files"));
            string email = cfg["google-email"] ?? "user@gmail.example";
            bool consent = !string.Equals(cfg["google-consent"], "deny", StringComparison.OrdinalIgnoreCase);
            Directory.CreateDirectory(state);
            Directory.CreateDirectory(root);
            var tokens = new IssuedTokens(Path.Combine(state, "tokens.txt"));
            string userId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(email))).Substring(0, 21);
            Func<HttpRequest, bool> authorized = r => {
                string h = r.Headers.Authorization.ToString();
                return h.StartsWith("Bearer ") && tokens.Known("token", h.Substring(7).Trim());
            };
            IResult unauthorized = Results.Json(new { error = new { code = 401, message = "Invalid Credentials" } }, statusCode: 401);
            IResult notFound = Results.Json(new { error = new { code = 404, message = "File not found" } }, statusCode: 404);

            Func<string, string> idOf = full => full == root ? "root"
                : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetRelativePath(root, full)))).Substring(0, 28).ToLowerInvariant();
            Func<string, string> find = id => id == "root" ? root
                : Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories).FirstOrDefault(e => idOf(e) == id);
            Func<HttpRequest, string, JsonObject> item = (r, full) => {
                string parent = Path.GetDirectoryName(full);
                bool dir = Directory.Exists(full);
                var fi = new FileInfo(full);
                string ext = dir ? "" : Path.GetExtension(full).TrimStart('.');
                var m = new JsonObject {
                    ["kind"] = "drive#file", ["id"] = idOf(full), ["title"] = Path.GetFileName(full),
                    ["mimeType"] = dir ? folderType : ext.ToLowerInvariant() switch { "jpg" or "jpeg" => "image/jpeg", "png" => "image/png", "pdf" => "application/pdf", _ => "application/octet-stream" },
                    ["parents"] = new JsonArray(new JsonObject { ["id"] = idOf(parent), ["isRoot"] = parent == root }),
                    ["modifiedDate"] = (dir ? Directory.GetLastWriteTimeUtc(full) : fi.LastWriteTimeUtc).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                };
                if (!dir) {
                    m["fileExtension"] = ext;
                    m["fileSize"] = fi.Length.ToString();
                    m["md5Checksum"] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(full))).ToLowerInvariant();
                    m["downloadUrl"] = "https://www.googleapis.com/drive/v2/files/" + idOf(full) + "?alt=media";
                }
                return m;
            };

            app.MapGet("/accounts.google.com/o/oauth2/v2/auth", (HttpRequest r) => {
                string redirect = r.Query["redirect_uri"];
                if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(r.Query["client_id"]) || r.Query["response_type"] != "code")
                    return Results.Text("Error 400: invalid_request", "text/plain", null, 400);
                string sep = redirect.Contains('?') ? "&" : "?";
                return Results.Redirect(redirect + sep + (consent ? "code=" + tokens.Issue("code") : "error=access_denied"));
            });

            app.MapPost("/oauth2.googleapis.com/token", async (HttpRequest r) => {
                var form = await r.ReadFormAsync();
                if (form["grant_type"] != "authorization_code" || !tokens.Known("code", form["code"]))
                    return Results.Json(new { error = "invalid_grant", error_description = "Malformed auth code." }, statusCode: 400);
                return Results.Json(new { access_token = tokens.Issue("token"), expires_in = 3599, token_type = "Bearer",
                    scope = "https://www.googleapis.com/auth/drive.readonly email", refresh_token = tokens.Issue("refresh") });
            });

            app.MapGet("/www.googleapis.com/oauth2/v1/tokeninfo", (HttpRequest r) => {
                if (!tokens.Known("token", r.Query["access_token"])) return Results.Json(new { error = "invalid_token", error_description = "Invalid Value" }, statusCode: 400);
                return Results.Json(new { audience = "YOUR_GOOGLE_CLIENT_ID", user_id = userId, scope = "https://www.googleapis.com/auth/drive.readonly email", expires_in = 3599, email, verified_email = true });
            });

            // q: "'<folder id>' in parents [and trashed = false]"; nothing here is ever trashed.
            app.MapGet("/www.googleapis.com/drive/v2/files", (HttpRequest r) => {
                if (!authorized(r)) return unauthorized;
                var match = Regex.Match(r.Query["q"].ToString(), @"'([^']*)'\s+in\s+parents");
                string folder = match.Success ? find(match.Groups[1].Value) : null;
                IEnumerable<string> entries = folder != null && Directory.Exists(folder)
                    ? Directory.EnumerateFileSystemEntries(folder) : match.Success ? Enumerable.Empty<string>()
                    : Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories);
                int max = int.TryParse(r.Query["maxResults"], out var n) ? n : 100;
                var items = new JsonArray(entries.OrderBy(e => e, StringComparer.Ordinal).Take(max).Select(e => (JsonNode)item(r, e)).ToArray());
                return Results.Text(new JsonObject { ["kind"] = "drive#fileList", ["items"] = items }.ToJsonString(), "application/json");
            });

            app.MapGet("/www.googleapis.com/drive/v2/files/{id}", (HttpRequest r, string id) => {
                if (!authorized(r)) return unauthorized;
                string full = find(id);
                if (full == null) return notFound;
                if (r.Query["alt"] == "media")
                    return File.Exists(full) ? Results.File(File.ReadAllBytes(full), (string)item(r, full)["mimeType"]) : notFound;
                return Results.Text(item(r, full).ToJsonString(), "application/json");
            });
        }
    }
}
