// Stands in for the public web sites that the library's test scenes reach: www.facebook.com and www.twitter.com
// (RestTests: a page at any path, naming the host and path asked for) and the download host
// ipv4.download.thinkbroadband.com (TimeoutTest): /<N>MB.zip streams N MiB of zeros at about 1 MiB/s, as a slow line
// serves a large file, with its Content-Length; any other path is 404.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class WebSites
    {
        const string downloadHost = "ipv4.download.thinkbroadband.com";

        public static void Map(WebApplication app, string data, string[] args) {
            foreach (var host in new[] { "www.facebook.com", "www.twitter.com" })
                app.MapGet("/" + host + "/{**path}", (string path) =>
                    Results.Text("<html><body><h1>" + host + "</h1><p>/" + (path ?? "") + "</p></body></html>", "text/html"));

            app.MapGet("/" + downloadHost + "/{name}", async (string name, HttpContext c) => {
                long mb;
                if (!name.EndsWith("MB.zip") || !long.TryParse(name.Substring(0, name.Length - 6), out mb) || mb <= 0) {
                    c.Response.StatusCode = 404;
                    return;
                }
                long size = mb * 1024 * 1024;
                c.Response.ContentType = "application/zip";
                c.Response.ContentLength = size;
                var chunk = new byte[64 * 1024];
                try {
                    for (long sent = 0; sent < size; sent += chunk.Length) {
                        await c.Response.Body.WriteAsync(chunk, 0, (int)Math.Min(chunk.Length, size - sent), c.RequestAborted);
                        await Task.Delay(62, c.RequestAborted); // 16 chunks of 64 KiB a second
                    }
                } catch (OperationCanceledException) { }
            });
        }
    }
}
