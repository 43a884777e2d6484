// Stands in for the public sample REST API reqres.in that the camera test screen (OscApiV2TestUi) posts to:
// POST /api/users with a JSON body answers 201 with the body's fields, a new id and createdAt, as that service does.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class ReqRes
    {
        public static void Map(WebApplication app, string data, string[] args) {
            int next = 0;
            app.MapPost("/reqres.in/api/users", async (HttpRequest r) => {
                JsonObject user;
                try {
                    user = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()).AsObject();
                } catch (Exception) {
                    return Results.BadRequest();
                }
                user["id"] = (System.Threading.Interlocked.Increment(ref next) + 100).ToString();
                user["createdAt"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
                return Results.Text(user.ToJsonString(), "application/json", null, 201);
            });
        }
    }
}
