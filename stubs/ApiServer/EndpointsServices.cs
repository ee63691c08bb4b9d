/*
 * The other services the client calls: the push backend's installations, keyed by the apikey
 * header (SOLAREYE_PUSH_APIKEY, default the client's configured key); the weather service's hourly
 * history of a place and day and the solar atlas' specific yield of a place, both from the sun and
 * weather model the logs use; the inverter picture host, answering with placeholder.png.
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

        // ---- weather: the day of dt at lat/lon, hourly, and the hour of dt as current ----
        app.MapGet("/data/2.5/onecall/timemachine", (double lat, double lon, long dt) =>
        {
            // Only lat, lon and dt are read, so a request with any appid or none is answered,
            // whereas the weather service refuses one without a valid key. The zone is whole hours
            // from longitude, lon / 15 rounded (106.7 gives 7), and timezone then reads
            // "Etc/GMT-7", whereas the service gives the place's own named zone.
            int zone = (int)Math.Round(lon / 15);
            var t = DateTime.SpecifyKind(DateTimeOffset.FromUnixTimeSeconds(dt).UtcDateTime.AddHours(zone), DateTimeKind.Unspecified);
            var (rise, set) = Solar.Sun(lat, lon, t.Date);
            long Unix(DateTime local) => new DateTimeOffset(local, TimeSpan.FromHours(zone)).ToUnixTimeSeconds();
            object Hour(DateTime h)
            {
                double temp = Solar.Ambient(lat, h), cloud = Solar.Cloud(lat, lon, h), k = Solar.Clearness(lat, lon, h);
                int clouds = (int)Math.Round(100 * Math.Clamp((1 - k) * 1.6 + (cloud < 1 ? 0.4 : 0), 0, 1));
                double hum = Math.Round(Math.Clamp(95 - 2.2 * (temp - 22) + 0.1 * clouds, 40, 100));
                var w = clouds > 84 ? (500, "Rain", "light rain", "10") : clouds > 50 ? (803, "Clouds", "broken clouds", "04") : clouds > 10 ? (801, "Clouds", "few clouds", "02") : (800, "Clear", "clear sky", "01");
                bool day = h.TimeOfDay.TotalHours >= rise && h.TimeOfDay.TotalHours < set;
                return new
                {
                    dt = Unix(h), sunrise = Unix(h.Date.AddHours(rise)), sunset = Unix(h.Date.AddHours(set)), temp, feels_like = Math.Round(temp + 0.1 * (hum - 60), 1),
                    pressure = 1008 + (int)(6 * Solar.Uniform((long)(lat * 10), h.DayOfYear)), humidity = hum, dew_point = Math.Round(temp - (100 - hum) / 5, 1),
                    uvi = Math.Round(11 * Solar.Irr(lat, lon, h), 1), clouds, visibility = 10000 - 40 * clouds, wind_speed = Math.Round(1 + 4 * Solar.Uniform((long)(lon * 10), h.DayOfYear, h.Hour), 1),
                    wind_deg = (int)(360 * Solar.Uniform(h.DayOfYear, h.Hour, 9)), pop = w.Item1 == 500 ? 0.6 : 0,
                    weather = new[] { new { id = w.Item1, main = w.Item2, description = w.Item3, icon = w.Item4 + (day ? "d" : "n") } },
                };
            }
            var hourly = Enumerable.Range(0, 24).Select(i => Hour(t.Date.AddHours(i))).ToList();
            return Results.Json(new { lat, lon, timezone = "Etc/GMT" + (zone >= 0 ? "-" : "+") + Math.Abs(zone), timezone_offset = zone * 3600, current = Hour(t), hourly });
        });

        // ---- solar atlas: per month the total kWh/kWp and its mean day's 24 hourly Wh/kWp at loc=lat,lon ----
        app.MapMethods("/data/pvcalc", new[] { "GET", "POST" }, (string loc) =>
        {
            var a = loc.Split(',');
            if (a.Length < 2 || !double.TryParse(a[0], System.Globalization.CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(a[1], System.Globalization.CultureInfo.InvariantCulture, out var lon)) return Results.BadRequest();
            var hourly = new List<double[]>(); var monthly = new List<double>();
            int year = DateTime.Today.Year - 1;
            for (int m = 1; m <= 12; m++)
            {
                var h = new double[24]; int n = DateTime.DaysInMonth(year, m);
                for (int d = 1; d <= n; d++)
                    for (int b = 0; b < 288; b++)
                    {
                        var t = new DateTime(year, m, d).AddMinutes(5 * b);
                        h[t.Hour] += Solar.Irr(lat, lon, t) * 1000 * 0.82 * 0.975 / 12 / n;
                    }
                hourly.Add(h.Select(x => Math.Round(x, 1)).ToArray());
                monthly.Add(Math.Round(h.Sum() * n / 1000, 2));
            }
            return Results.Json(new Dictionary<string, object>
            {
                ["monthly"] = new { data = new { PVOUT_specific = monthly } },
                ["monthly-hourly"] = new { data = new { PVOUT_specific = hourly } },
            });
        });

        // ---- inverter pictures ----
        app.MapGet("/shareimage/{**path}", () => Results.File(Path.Combine(AppContext.BaseDirectory, "placeholder.png"), "image/png"));
    }
}
