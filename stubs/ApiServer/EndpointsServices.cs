/*
 * The other services the client calls: the push backend's installations, keyed by the apikey
 * header (SOLAREYE_PUSH_APIKEY, default the client's configured key).
 */
using System.Text.Json.Nodes;

namespace ApiServer;

public static class EndpointsServices
{
    public static void Map(WebApplication app, Store s)
    {
        var apiKey = Environment.GetEnvironmentVariable("SOLAREYE_PUSH_APIKEY") ?? "API_KEY";
        bool Allowed(HttpRequest req) => req.Headers["apikey"].ToString() == apiKey;

        app.MapPut("/api/notifications/installations", async (HttpRequest req) =>
        {
            if (!Allowed(req)) return Results.Unauthorized();
            var o = await EndpointsPlant.Body<JsonObject>(req);
            var id = o?["installationId"]?.ToString() ?? o?["InstallationId"]?.ToString();
            if (string.IsNullOrEmpty(id)) return Results.BadRequest();
            lock (s.Lock) s.Installations[id] = o!;
            return Results.Ok();
        });
        app.MapDelete("/api/notifications/installations/{id}", (HttpRequest req, string id) =>
        {
            if (!Allowed(req)) return Results.Unauthorized();
            lock (s.Lock) return s.Installations.Remove(id) ? Results.Ok() : Results.NotFound();
        });
    }
}
