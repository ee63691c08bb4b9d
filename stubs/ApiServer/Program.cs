/*
 * Stand-in for the services the SolarEye client calls: the plant-monitoring REST API (/api/...),
 * the weather service (/data/2.5/onecall/timemachine), the solar atlas (/data/pvcalc), the
 * inverter picture host (/shareimage/...) and the push backend (/api/notifications/installations).
 * It serves from the seeded data file data.json (next to the executable, or SOLAREYE_DATA) held in
 * memory; device logs and statistics are computed from each plant's parameters and the date.
 * Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
 * In-process: var app = ApiServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
 *             await app.StartAsync(); var address = app.Urls.First();
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiServer;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.DictionaryKeyPolicy = null;
            o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
            o.SerializerOptions.NumberHandling = JsonNumberHandling.AllowReadingFromString;
        });
        var path = Environment.GetEnvironmentVariable("SOLAREYE_DATA");
        if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "data.json");
        var store = Store.Load(path);
        builder.Services.AddSingleton(store);
        var app = builder.Build();

        // Bearer token of a logged-in user on every /api call but login and the push backend.
        app.Use(async (ctx, next) =>
        {
            var p = ctx.Request.Path.Value ?? "";
            if (p.StartsWith("/api/", StringComparison.OrdinalIgnoreCase)
                && !p.StartsWith("/api/users/authenticate", StringComparison.OrdinalIgnoreCase)
                && !p.StartsWith("/api/notifications", StringComparison.OrdinalIgnoreCase))
            {
                var auth = ctx.Request.Headers.Authorization.ToString();
                var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : "";
                if (store.UserOfToken(token) == null) { ctx.Response.StatusCode = StatusCodes.Status401Unauthorized; return; }
            }
            await next();
        });

        EndpointsPlant.Map(app, store);
        EndpointsLogs.Map(app, store);
        EndpointsServices.Map(app, store);
        EndpointsSchedules.Map(app, store);
        return app;
    }

    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    /// Lenient date from a path segment: yyyy-MM-dd, yyyy-MM-ddTHH:mm, yyyy-MM-ddTHH:mm:ss(s).
    internal static DateTime Date(string s)
    {
        var m = System.Text.RegularExpressions.Regex.Match(Uri.UnescapeDataString(s ?? ""),
            @"(\d{4})\D(\d{1,2})\D(\d{1,2})(?:\D+(\d{1,2})\D(\d{1,2})(?:\D(\d{1,3}))?)?");
        if (!m.Success) return DateTime.Today;
        int Part(int i) => m.Groups[i].Success ? int.Parse(m.Groups[i].Value) : 0;
        return new DateTime(Part(1), Part(2), Part(3)).AddHours(Part(4)).AddMinutes(Part(5)).AddSeconds(Math.Min(Part(6), 59));
    }
}
