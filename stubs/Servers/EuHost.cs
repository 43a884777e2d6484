// Stands in for the EU server of the project server migration: app.zenterio.eu (the domain of its internet check),
// the asset host api.eu-projects.example (upload URL, multipart upload of a file, the file served back) and the
// project page eu-projects.example. Its own data area: <data>/eu/files/<key> (uploaded files).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class EuHost
    {
        const string api = "api.eu-projects.example";

        public static void Map(WebApplication app, string data, string[] args) {
            var files = Path.Combine(data, "eu", "files");
            Directory.CreateDirectory(files);
            app.MapGet("/app.zenterio.eu/{**path}", () => Results.Text("<html><body>app.zenterio.eu</body></html>", "text/html"));
            app.MapGet("/eu-projects.example/app/", (HttpContext c) => Results.Text("<html><body>project " + c.Request.Query["p"] + "</body></html>", "text/html"));
            // A relative upload URL of its own (the app puts the host in front).
            app.MapGet("/" + api + "/v1/file/generateUploadURL", () => Results.Text(new JsonObject { ["status"] = "success",
                ["data"] = new JsonObject { ["uploadUrl"] = "/v1/file/upload/" + Guid.NewGuid().ToString("N") } }.ToJsonString(), "application/json"));
            app.MapPost("/" + api + "/v1/file/upload/{key}", (HttpContext c, string key) => {
                key = Path.GetFileName(key);
                var file = c.Request.Form.Files["myFile"];
                if (file == null) return Results.BadRequest();
                var ms = new MemoryStream();
                file.CopyTo(ms);
                var bytes = ms.ToArray();
                var name = key + Path.GetExtension(file.FileName);
                File.WriteAllBytes(Path.Combine(files, name), bytes);
                return Results.Text(new JsonObject { ["status"] = "success", ["data"] = new JsonObject {
                    ["md5hash"] = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(),
                    ["uploadUrl"] = "https://" + api + "/files/" + name } }.ToJsonString(), "application/json");
            });
            app.MapGet("/" + api + "/files/{name}", (string name) => {
                var f = Path.Combine(files, Path.GetFileName(name));
                return File.Exists(f) ? Results.File(File.ReadAllBytes(f), "application/octet-stream") : Results.NotFound();
            });
        }
    }
}
