// Stands in for the hosts that the internet check and the library's connection tests reach (www.google.com,
// connectivity-check.example): they answer any GET, as a public web site does.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class Connectivity
    {
        public static void Map(WebApplication app, string data, string[] args) {
            foreach (var host in new[] { "www.google.com", "www.google.de", "connectivity-check.example" })
                app.MapGet("/" + host + "/{**path}", () => Results.Text("<html><body>" + host + "</body></html>", "text/html"));
        }
    }
}
