// Stands in for the download site downloads.sitetours.example, which serves the HoloViewer installers that the
// hand-over copies next to a project (Constants.holoViewer*InstallerUrl). It serves the files that its data folder
// <data>/downloads.sitetours.example holds, under the same paths (e.g. downloads/win/HoloViewerEU_InstallerWin64.exe).
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class Downloads
    {
        const string host = "downloads.sitetours.example";

        public static void Map(WebApplication app, string data, string[] args) {
            string root = Path.GetFullPath(Path.Combine(data, host));
            Directory.CreateDirectory(root);
            app.MapGet("/" + host + "/{**path}", (string path) => {
                string file = Path.GetFullPath(Path.Combine(root, path ?? ""));
                if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file)) return Results.NotFound();
                return Results.File(file, "application/octet-stream", Path.GetFileName(file));
            });
        }
    }
}
