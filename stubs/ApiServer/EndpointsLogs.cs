/*
 * Plant API stand-in: device readings in the shape DataHienHanh and DeviceLog read, per
 * project and day (paged, by device, after a time, or in the client's binary layout), the day's
 * string-current figures per inverter, a project's devices and fault events.
 */
namespace ApiServer;

public static class EndpointsLogs
{
    /// One reading as DataHienHanh/DeviceLog reads it; strings gives the per-input and string values.
    public static Dictionary<string, object?> Log(LogRec r, bool strings)
    {
        var o = new Dictionary<string, object?>
        {
            ["Id"] = r.NumBlock * 100 + r.Dev.Id, ["IdProjectInt"] = r.Proj.Id, ["IdProjectString"] = r.Proj.IdProjectString,
            ["Datetime"] = r.T, ["Numblock"] = r.NumBlock, ["Status"] = r.Status, ["Fault_Code"] = r.Fault,
            ["Name_dv"] = r.Dev.NameDv, ["SN"] = r.Dev.SN, ["IdDevice"] = r.Dev.IdLocal, ["F"] = r.F,
            ["Iac"] = r.Iac, ["Vac1"] = r.Vac[0], ["Vac2"] = r.Vac[1], ["Vac3"] = r.Vac[2], ["Temp"] = r.Temp,
            ["Pac"] = r.Pac, ["Pdc"] = r.Pdc, ["Etoday"] = r.Etoday, ["Etotal"] = r.Etotal, ["IR"] = r.IR,
            ["E_today"] = r.Etoday, ["E_total"] = r.Etotal, ["TypeDevice"] = r.Dev.TypeDevice,
        };
        if (strings)
        {
            for (int k = 0; k < r.Vdc.Length; k++) { o["Vdc" + (k + 1)] = r.Vdc[k]; o["Idc" + (k + 1)] = r.Idc[k]; o["Pdc" + (k + 1)] = r.PdcK[k]; }
            for (int k = 0; k < r.IS.Length; k++) if (r.IS[k] != null) o["IS" + (k + 1)] = r.IS[k];
        }
        return o;
    }

    const int PageSize = 500;

    /// The logs of a project's day whose block comes after numblock, optionally only the given devices.
    static IEnumerable<LogRec> After(Store s, ProjectRec p, DateTime date, long numblock, Func<LogRec, bool>? keep) =>
        s.Day(p, date).Where(r => r.NumBlock > numblock && (keep == null || keep(r)));

    static IEnumerable<LogRec> Page(IEnumerable<LogRec> l, int page, int size = PageSize) => l.Skip(Math.Max(0, page - 1) * size).Take(size);

    static bool Owns(HttpContext ctx, Store s, ProjectRec p) => EndpointsPlant.Caller(ctx, s)?.projects.Contains(p.Id) == true;

    /// The list in the layout GetDataApiService.ByteToObject reads (Unicode strings, 1000 = none).
    static byte[] Bytes(List<LogRec> l)
    {
        using var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms, new System.Text.UnicodeEncoding()))
        {
            w.Write(l.Count);
            foreach (var r in l)
            {
                w.Write(r.T.Ticks); w.Write(r.Proj.IdProjectString); w.Write(r.Dev.SN);
                w.Write(r.Etoday); w.Write(r.Etotal); w.Write(r.F); w.Write(r.Fault); w.Write(r.Status); w.Write(r.IR);
                w.Write(r.NumBlock); w.Write(r.Pac); w.Write(r.Pdc); w.Write(r.Temp);
                w.Write(r.Dev.IdLocal); w.Write(r.Dev.NameDv ?? 0); w.Write(r.Dev.TypeDevice);
                foreach (var v in r.IS) w.Write((float)(v ?? 1000));
                foreach (var v in r.Vac) w.Write((float)v);
                for (int k = 0; k < 12; k++) w.Write((float)(k < r.Vdc.Length ? r.Vdc[k] : 1000));
            }
        }
        return ms.ToArray();
    }

    public static void Map(WebApplication app, Store s)
    {
        IResult Logs(HttpContext ctx, string idproject, Func<ProjectRec, IEnumerable<LogRec>> pick) =>
            s.Project(idproject) is { } p && Owns(ctx, s, p) ? Results.Json(pick(p).Select(r => Log(r, true))) : Results.NotFound();

        app.MapGet("/api/devicelog/getsnbyidproject/{id}", (HttpContext ctx, string id) =>
            s.Project(id) is { } p && Owns(ctx, s, p)
                ? Results.Json(s.DevicesOf(p).Select(d => new
                {
                    d.Id, d.IdLocal, d.IdProject, d.CreatedDate, d.Description, d.Manufacturer, d.Type, d.Model, d.Name,
                    NumString = d.Mppt * d.PerMppt, NumMPPT = d.Mppt, d.SN, d.PowerType,
                }))
                : Results.NotFound());

        // Per inverter of the user's projects, the day's string currents: IS1..IS12 over Idc1..Idc12 and
        // IS13..IS24 over Vdc1..Vdc12 give the mean current while producing, the divisor being the count
        // of producing readings. type 1: whole day; 2: until 12:00; 3: until 16:00; 4: peak until 12:00.
        app.MapGet("/api/devicelog/GetDeviceLogHieuXuatByDateType/{iduser}/{date}/{type}", (int iduser, string date, int type) =>
        {
            var d = Program.Date(date).Date;
            var until = d.AddHours(type == 3 ? 16 : type == 1 ? 24 : 12);
            var res = new List<Dictionary<string, object?>>();
            foreach (var p in s.ProjectsOf(iduser))
                foreach (var g in s.Day(p, d).Where(r => !r.Dev.IsMeter && r.T < until).GroupBy(r => r.Dev.Id))
                {
                    var last = g.Last();
                    var o = new Dictionary<string, object?>
                    {
                        ["Id"] = last.Dev.Id, ["IdProject"] = p.IdProjectString, ["SN"] = last.Dev.SN, ["IdDevice"] = last.Dev.IdLocal,
                        ["Datetime"] = d, ["TypeDevice"] = type, ["NumBlock"] = last.NumBlock,
                    };
                    for (int k = 0; k < 24; k++)
                    {
                        var vals = g.Where(r => r.IS[k] > 0).Select(r => r.IS[k]!.Value).ToList();
                        if (g.All(r => r.IS[k] == null)) continue;
                        o["IS" + (k + 1)] = Math.Round(type == 4 ? vals.DefaultIfEmpty().Max() : vals.Sum(), 2);
                        o[(k < 12 ? "Idc" : "Vdc") + (k % 12 + 1)] = vals.Count;
                    }
                    res.Add(o);
                }
            return Results.Json(res);
        });

        app.MapGet("/api/devicelog/GetAllByIdprojectByDate/{date}/{idproject}", (HttpContext ctx, string date, string idproject) =>
            Logs(ctx, idproject, p => s.Day(p, Program.Date(date))));
        app.MapPost("/api/devicelog/GetAllByIdprojectByDate/{date}/{idproject}/{page}/{numblock}", async (HttpContext ctx, string date, string idproject, int page, long numblock) =>
        {
            var sns = await EndpointsPlant.Body<List<string>>(ctx.Request) ?? new();
            return Logs(ctx, idproject, p => Page(After(s, p, Program.Date(date), numblock, sns.Count == 0 ? null : r => sns.Contains(r.Dev.SN)), page));
        });
        app.MapGet("/api/devicelog/GetAllByIdprojectByDateNew/{date}/{idproject}", (HttpContext ctx, string date, string idproject) =>
            Logs(ctx, idproject, p => s.Day(p, Program.Date(date)).Where(r => r.T > Program.Date(date))));
        app.MapGet("/api/devicelog/GetAllByIdprojectByDatePage/{date}/{idproject}/{page}", (HttpContext ctx, string date, string idproject, int page) =>
            Logs(ctx, idproject, p => Page(s.Day(p, Program.Date(date)), page)));
        app.MapGet("/api/devicelog/GetAllByIdprojectByDatefullrowiddevice/{date}/{idproject}/{iddevice}", (HttpContext ctx, string date, string idproject, int iddevice) =>
            Logs(ctx, idproject, p => s.Day(p, Program.Date(date)).Where(r => r.Dev.IdLocal == iddevice)));
        app.MapPost("/api/devicelog/GetAllByIdprojectByDatepageIddevice/{date}/{idproject}/{page}/{numblock}", async (HttpContext ctx, string date, string idproject, int page, long numblock) =>
        {
            var ids = await EndpointsPlant.Body<List<int>>(ctx.Request) ?? new();
            return Logs(ctx, idproject, p => Page(After(s, p, Program.Date(date), numblock, ids.Count == 0 ? null : r => ids.Contains(r.Dev.IdLocal)), page));
        });
        app.MapPost("/api/devicelog/GetAllByIdprojectByDatepageIddevicebyteNew/{date}/{idproject}/{page}/{pagesize}", async (HttpContext ctx, string date, string idproject, int page, long pagesize) =>
        {
            var ids = await EndpointsPlant.Body<List<int>>(ctx.Request) ?? new();
            if (s.Project(idproject) is not { } p || !Owns(ctx, s, p)) return Results.NotFound();
            // The plant page sends its page size here (numberrow) and reads a shorter page as the day's last.
            return Results.Json(Bytes(Page(After(s, p, Program.Date(date), 0, ids.Count == 0 ? null : r => ids.Contains(r.Dev.IdLocal)), page, (int)pagesize).ToList()));
        });
        app.MapPost("/api/devicelog/getallbyidprojectnewplus/{date}/{idproject}", async (HttpContext ctx, string date, string idproject) =>
        {
            var sns = await EndpointsPlant.Body<List<string>>(ctx.Request) ?? new();
            var t = Program.Date(date);
            return Logs(ctx, idproject, p => s.Day(p, t).Where(r => r.T > t && (sns.Count == 0 || sns.Contains(r.Dev.SN))));
        });

        // Fault events of the user's projects (idproject "*" = all, iddevice -1 = all) overlapping [from, to].
        app.MapGet("/api/devicelog/getloibydateiddevice/{iduser}/{from}/{to}/{idproject}/{iddevice}", (int iduser, string from, string to, string idproject, int iddevice) =>
        {
            var ps = s.ProjectsOf(iduser).Where(p => idproject == "*" || s.Project(idproject)?.Id == p.Id).ToList();
            var now = DateTime.Now;
            return Results.Json(s.FaultsBetween(ps.Select(p => p.Id), Program.Date(from), Program.Date(to))
                .Where(f => iddevice < 0 || f.IdDevice == iddevice).OrderByDescending(f => f.Start).Select(f =>
                {
                    var p = ps.First(x => x.Id == f.IdProject);
                    var end = f.End is { } e && e < now ? e : now;
                    return new
                    {
                        f.Fault_code, IdProject = p.IdProjectString, SN = s.DevicesOf(p).FirstOrDefault(d => d.IdLocal == f.IdDevice)?.SN,
                        f.Status, SoPhut = (int)(end - f.Start).TotalMinutes, Datetime = f.Start, f.IdDevice,
                        SumPac = Math.Round(s.Day(p, f.Start).Where(r => r.Dev.IdLocal == f.IdDevice && r.T >= f.Start && r.T < end).Sum(r => r.Pac) * 5 / 60 / 1000, 1),
                    };
                }));
        });
    }
}
