/*
 * Plant API stand-in: login and users, yield statistics (LuuThongKe), live values
 * (datahienhanh), the fault-code table, projects, map pins, inverter string configurations and
 * asset devices.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public static class EndpointsPlant
{
    static readonly DateTime Epoch = new(2020, 1, 1);

    internal static async Task<T?> Body<T>(HttpRequest req)
    {
        try { return await JsonSerializer.DeserializeAsync<T>(req.Body, Program.Json); } catch (JsonException) { return default; }
    }

    internal static int? Int(string s) => int.TryParse(s, out var v) ? v : null;

    internal static UserRec? Caller(HttpContext ctx, Store s) => s.UserOfToken(ctx.Request.Headers.Authorization.ToString().Split(' ').Last());

    /// A project as ProjectSanLuongModel reads it; d set gives one inverter's row.
    static Dictionary<string, object?> Row(Store s, ProjectRec p, DateTime date, double sanLuong, DeviceRec? d)
    {
        var devs = s.DevicesOf(p);
        long numblock = (long)(date.Date - Epoch).Days * 288 + (date.Date < DateTime.Today ? 288 : (int)((DateTime.Now - DateTime.Today).TotalMinutes / 5) + 1);
        return new()
        {
            ["IdProject"] = p.Id, ["IdUsers"] = p.IdUsers, ["TenDuAn"] = p.TenDuAn, ["ViTri"] = p.ViTri,
            ["CongXuatPin"] = p.CongXuatPin, ["CongXuatInverter"] = p.CongXuatInverter, ["ThanhPho"] = p.ThanhPho,
            ["Quan"] = p.Quan, ["Huyen"] = p.Huyen, ["UserCSKH"] = p.UserCSKH, ["MaEVN"] = p.MaEVN,
            ["STKNganHang"] = p.STKNganHang, ["TenNganHang"] = p.TenNganHang, ["LinkEvn"] = p.LinkEvn,
            ["SoInLoi"] = p.SoInLoi, ["SoInThayStatus"] = p.SoInThayStatus, ["IdProjectString"] = p.IdProjectString,
            ["SanLuong"] = Math.Round(sanLuong, 1), ["Numblock"] = numblock,
            ["SN"] = d?.SN ?? string.Join(",", devs.Select(x => x.SN)), ["IdDevice"] = d?.IdLocal,
            ["listSN"] = devs.Select(x => x.SN).ToList(), ["listIdDevice"] = devs.Select(x => x.IdLocal).ToList(),
        };
    }

    static object ProjectOut(ProjectRec p) => new
    {
        p.Id, p.IdUsers, p.TenDuAn, p.ViTri, p.CongXuatPin, p.CongXuatInverter, p.ThanhPho, p.Quan, p.Huyen, p.PassCSKH,
        p.UserCSKH, p.MaEVN, p.STKNganHang, p.TenNganHang, p.IdProjectString, p.UpdateTime, p.SoInLoi, p.SoInThayStatus, p.LinkEvn,
    };

    /// Daily yields (kWh) of a set of projects between two dates, optionally only the given SNs.
    static List<object> Daily(Store s, IEnumerable<ProjectRec> ps, DateTime from, DateTime to, ICollection<string>? sns)
    {
        var res = new List<object>();
        if (to > DateTime.Today) to = DateTime.Today;
        if ((to - from).TotalDays > 400) from = to.AddDays(-400);
        for (var d = from.Date; d <= to; d = d.AddDays(1))
        {
            double sum = 0; bool any = false;
            foreach (var p in ps)
                foreach (var (id, kwh) in s.Yields(p, d))
                    if (sns == null || sns.Count == 0 || sns.Contains(s.Devices.First(x => x.Id == id).SN)) { sum += kwh; any = true; }
            if (any) res.Add(new { SanLuong = Math.Round(sum, 1), Day = d.Day, Month = d.Month, Year = d.Year });
        }
        return res;
    }

    public static void Map(WebApplication app, Store s)
    {
        // ---- users ----
        app.MapPost("/api/Users/authenticate/authenticate", async (HttpRequest req) =>
        {
            var b = await Body<Dictionary<string, JsonElement>>(req);
            string Get(string k) => b?.FirstOrDefault(x => x.Key.Equals(k, StringComparison.OrdinalIgnoreCase)).Value is { ValueKind: JsonValueKind.String } v ? v.GetString()! : "";
            var u = s.Users.FirstOrDefault(x => x.username == Get("username") && x.password == Get("password") && x.password.Length > 0);
            if (u == null) return Results.BadRequest(new { message = "Username or password is incorrect" });
            var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            lock (s.Lock) s.Tokens[token] = u.Id;
            return Results.Json(new { u.Id, u.username, u.firstName, u.lastName, token });
        });
        app.MapGet("/api/users/GetAll", () => s.Users.Select(u => new { u.Id, u.username, u.firstName, u.lastName }));

        // ---- yield statistics ----
        app.MapGet("/api/LuuThongKe/GetLuuThongKeByIdUserPlus/{iduser}/{date}", (int iduser, string date) =>
            s.ProjectsOf(iduser).Select(p => Row(s, p, Program.Date(date), s.Yields(p, Program.Date(date)).Values.Sum(), null)));
        app.MapGet("/api/LuuThongKe/GetLuuThongKeByIdUser/{iduser}/{date}", (int iduser, string date) =>
            s.ProjectsOf(iduser).Select(p => Row(s, p, Program.Date(date), s.Yields(p, Program.Date(date)).Values.Sum(), null)));
        app.MapGet("/api/LuuThongKe/GetLuuThongKeByIdUserPlusChiTiet/{iduser}/{date}", (int iduser, string date) =>
        {
            var d = Program.Date(date);
            return s.ProjectsOf(iduser).SelectMany(p =>
            {
                var y = s.Yields(p, d);
                return s.DevicesOf(p).Where(x => !x.IsMeter).Select(x => Row(s, p, d, y.GetValueOrDefault(x.Id), x));
            });
        });
        app.MapGet("/api/LuuThongKe/GetLuuThongKethangByIduser/{iduser}/{from}/{to}", (int iduser, string from, string to) =>
            Daily(s, s.ProjectsOf(iduser), Program.Date(from), Program.Date(to), null));
        app.MapMethods("/api/LuuThongKe/GetLuuThongKeNgayByIdProject/{idproject}/{from}/{to}", new[] { "GET", "POST" },
            async (HttpRequest req, string idproject, string from, string to) =>
            {
                var p = s.Project(idproject);
                if (p == null) return Results.NotFound();
                var sns = HttpMethods.IsPost(req.Method) ? await Body<List<string>>(req) : null;
                return Results.Json(Daily(s, new[] { p }, Program.Date(from), Program.Date(to), sns));
            });

        // ---- live values ----
        app.MapGet("/api/datahienhanh/getdatahienhanhbyiduser/{iduser}", (int iduser) =>
            s.ProjectsOf(iduser).SelectMany(p => s.Latest(p).Where(r => !r.Dev.IsMeter)).Select(r => EndpointsLogs.Log(r, true)));
        app.MapGet("/api/datahienhanh/getdatahienhanhbyidproject/{idproject}", (string idproject) =>
            s.Project(idproject) is { } p ? Results.Json(s.Latest(p).Select(r => EndpointsLogs.Log(r, false))) : Results.NotFound());

        app.MapGet("/api/Bangmaloi/GetAll", () => s.Seed.bangmaloi);

        // ---- projects ----
        app.MapGet("/api/Project/GetProjectByIdUser/{iduser}", (int iduser) => s.ProjectsOf(iduser).Select(ProjectOut));
        app.MapPost("/api/project/UpdateProject", async (HttpRequest req) =>
        {
            var b = await Body<ProjectRec>(req);
            var p = b == null ? null : s.Projects.FirstOrDefault(x => x.Id == b.Id) ?? s.Project(b.IdProjectString);
            if (p == null) return Results.NotFound();
            lock (s.Lock)
            {
                p.TenDuAn = b!.TenDuAn ?? p.TenDuAn; p.ViTri = string.IsNullOrWhiteSpace(b.ViTri) ? p.ViTri : b.ViTri;
                p.CongXuatPin = b.CongXuatPin ?? p.CongXuatPin; p.CongXuatInverter = b.CongXuatInverter ?? p.CongXuatInverter;
                p.ThanhPho = b.ThanhPho ?? p.ThanhPho; p.Quan = b.Quan ?? p.Quan; p.Huyen = b.Huyen ?? p.Huyen;
                p.PassCSKH = b.PassCSKH ?? p.PassCSKH; p.UserCSKH = b.UserCSKH ?? p.UserCSKH; p.MaEVN = b.MaEVN ?? p.MaEVN;
                p.STKNganHang = b.STKNganHang ?? p.STKNganHang; p.TenNganHang = b.TenNganHang ?? p.TenNganHang;
                p.LinkEvn = b.LinkEvn ?? p.LinkEvn; p.SoInLoi = b.SoInLoi ?? p.SoInLoi; p.SoInThayStatus = b.SoInThayStatus ?? p.SoInThayStatus;
                p.UpdateTime = DateTime.Now;
            }
            s.Invalidate();
            return Results.Json(ProjectOut(p));
        });
        app.MapGet("/api/project/UpdateCongSuatInverter/{idproject}/{congsuat}", (string idproject, string congsuat) =>
        {
            var p = s.Project(idproject);
            var digits = new string(congsuat.Where(char.IsDigit).ToArray());
            if (p == null || digits.Length == 0) return Results.NotFound();
            lock (s.Lock) { p.CongXuatInverter = double.Parse(digits); p.UpdateTime = DateTime.Now; }
            s.Invalidate();
            return Results.Json(ProjectOut(p));
        });

        // ---- map pins ----
        app.MapGet("/api/project/GetPin/{idproject}", (int idproject) => { lock (s.Lock) return s.Pins.Where(x => x.IdProject == idproject).ToList(); });
        app.MapPost("/api/project/addpin", async (HttpRequest req) =>
        {
            var pin = await Body<PinRec>(req);
            if (pin?.IdProject == null || s.Projects.All(p => p.Id != pin.IdProject) || pin.Latitude == null || pin.Longtitude == null)
                return Results.BadRequest(new { message = "IdProject, Latitude and Longtitude are required" });
            lock (s.Lock) { pin.Id = s.Pins.Count == 0 ? 1 : s.Pins.Max(x => x.Id) + 1; s.Pins.Add(pin); }
            return Results.Json(pin);
        });
        app.MapGet("/api/project/DeletePin/{id}", (int id) =>
        {
            lock (s.Lock) return s.Pins.RemoveAll(x => x.Id == id) > 0 ? Results.Json(new { Id = id, deleted = true }) : Results.NotFound();
        });

        // ---- inverter string configuration ----
        app.MapPost("/api/thongtindaunoiinverter/uploaddatadaunoi", async (HttpRequest req) =>
        {
            var list = await Body<List<JsonObject>>(req);
            if (list == null) return Results.BadRequest();
            int n = 0;
            lock (s.Lock)
                foreach (var o in list)
                {
                    var sn = o["SN"]?.ToString() ?? ""; var p = s.Project(o["IdProjectString"]?.ToString() ?? o["IdProjectInt"]?.ToString());
                    if (p == null || sn.Length == 0) continue;
                    o["IdProjectString"] = p.IdProjectString; o["IdProjectInt"] = p.Id;
                    s.Seed.thongsodaunoi.RemoveAll(x => x["SN"]?.ToString() == sn && x["IdProjectInt"]?.GetValue<int>() == p.Id);
                    o["Id"] = s.Seed.thongsodaunoi.Select(x => x["Id"]?.GetValue<int>() ?? 0).DefaultIfEmpty().Max() + 1;
                    s.Seed.thongsodaunoi.Add(o); n++;
                }
            return Results.Json(new { saved = n });
        });
        app.MapGet("/api/thongtindaunoiinverter/getbyidproject/{idproject}", (string idproject) =>
        {
            var p = s.Project(idproject);
            lock (s.Lock) return p == null ? Results.NotFound() : Results.Json(s.Seed.thongsodaunoi.Where(x => x["IdProjectInt"]?.GetValue<int>() == p.Id).ToList());
        });

        // ---- asset devices ----
        app.MapGet("/api/quanlythietbi/getbyidproject/{idproject}", (int idproject) =>
            s.Seed.assets.Where(x => x["IdProject"]?.GetValue<int>() == idproject));
    }
}
