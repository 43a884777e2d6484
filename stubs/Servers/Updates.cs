// Stands in for the app-update host (updates.example): serves the files of its data folder <data>/updates (or
// --updates-folder), e.g. downloads/jobWalkVersions.txt, the versions file the update check reads. No file, 404.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class Updates
    {
        public static void Map(WebApplication app, string data, string[] args) {
            string root = Path.GetFullPath(app.Configuration["updates-folder"] ?? Path.Combine(data, "updates"));
            Directory.CreateDirectory(root);
            app.MapGet("/updates.example/{**path}", (string path) => {
                string full = Path.GetFullPath(Path.Combine(root, path ?? ""));
                if (!full.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(full)) return Results.NotFound();
                return Results.File(File.ReadAllBytes(full), full.EndsWith(".txt") || full.EndsWith(".json") ? "text/plain" : "application/octet-stream");
            });
        }
    }
}
