/*
 * Plant API stand-in, curtailment schedules (lichcatgiam): a user's schedules for a day or between
 * two dates (JSON, with the schedule's project), a project's schedules from today on as the plain
 * comma/line text the client splits (plant-wide: id, start y,M,d,H,m,s, end y,M,d,H,m,s, MaxP;
 * per inverter the same plus the inverter number), upload and delete. Schedules change the
 * computed logs, so each change forgets them.
 */
using System.Globalization;
using System.Text;

namespace ApiServer;

public static class EndpointsSchedules
{
    static object Out(Store s, LichRec l) => new
    {
        l.Id, l.IdProject, l.IdUser, l.ThoiGianBatDau, l.ThoiGianKetThuc, l.CreatedBy, l.PhanTram, l.MaxP, l.status,
        project = s.Project(l.IdProject) is { } p ? new
        {
            p.Id, p.IdUsers, p.TenDuAn, p.ViTri, p.CongXuatPin, p.CongXuatInverter, p.ThanhPho, p.Quan, p.Huyen,
            p.IdProjectString, p.SoInLoi, p.SoInThayStatus, p.LinkEvn,
        } : null,
    };

    /// Schedules of the user's projects overlapping [from, to).
    static List<object> OfUser(Store s, int iduser, DateTime from, DateTime to)
    {
        var ids = s.ProjectsOf(iduser).Select(p => p.IdProjectString).ToHashSet(StringComparer.OrdinalIgnoreCase);
        lock (s.Lock)
            return s.Lich.Where(l => ids.Contains(l.IdProject.Trim()) && l.ThoiGianBatDau < to && l.ThoiGianKetThuc > from)
                .OrderBy(l => l.ThoiGianBatDau).Select(l => Out(s, l)).ToList();
    }

    static string Text(Store s, string idproject, bool inverter)
    {
        var p = s.Project(idproject);
        var sb = new StringBuilder();
        string Time(DateTime? t) => t!.Value.ToString("yyyy,M,d,H,m,s", CultureInfo.InvariantCulture);
        lock (s.Lock)
            foreach (var l in s.Lich.Where(l => p != null && l.IdProject.Trim().Equals(p.IdProjectString, StringComparison.OrdinalIgnoreCase)
                         && (l.status != null) == inverter && l.ThoiGianKetThuc >= DateTime.Today).OrderBy(l => l.ThoiGianBatDau))
                sb.Append(l.Id).Append(',').Append(Time(l.ThoiGianBatDau)).Append(',').Append(Time(l.ThoiGianKetThuc)).Append(',')
                  .Append(((long)(l.MaxP ?? 0)).ToString(CultureInfo.InvariantCulture))
                  .Append(inverter ? "," + l.status : "").Append('\n');
        return sb.ToString();
    }

    public static void Map(WebApplication app, Store s)
    {
        app.MapGet("/api/lichcatgiam/GetLichByIdUser/{iduser}/{date}", (int iduser, string date) =>
        {
            var d = Program.Date(date).Date;
            return OfUser(s, iduser, d, d.AddDays(1));
        });
        app.MapGet("/api/lichcatgiam/GetLichByIdUserByDate/{iduser}/{from}/{to}", (int iduser, string from, string to) =>
            OfUser(s, iduser, Program.Date(from).Date, Program.Date(to).Date.AddDays(1)));
        app.MapGet("/api/lichcatgiam/GetLich/{idproject}", (string idproject) => Results.Text(Text(s, idproject, false)));
        app.MapGet("/api/lichcatgiam/GetLichinverter/{idproject}", (string idproject) => Results.Text(Text(s, idproject, true)));
        app.MapPost("/api/lichcatgiam/UploadLich", async (HttpContext ctx) =>
        {
            var b = await EndpointsPlant.Body<LichRec>(ctx.Request);
            var p = s.Project(b?.IdProject);
            if (p == null || b!.ThoiGianBatDau == null || b.ThoiGianKetThuc == null || b.MaxP == null)
                return Results.BadRequest(new { message = "IdProject, ThoiGianBatDau, ThoiGianKetThuc and MaxP are required" });
            var u = EndpointsPlant.Caller(ctx, s);
            lock (s.Lock)
            {
                b.Id = s.Lich.Count == 0 ? 1 : s.Lich.Max(x => x.Id) + 1;
                b.IdProject = p.IdProjectString; b.IdUser = u?.Id; b.CreatedBy = u?.Id; b.DaysAgo = null; b.From = null; b.To = null;
                s.Lich.Add(b);
            }
            s.Invalidate();
            return Results.Json(b.Out());
        });
        app.MapGet("/api/lichcatgiam/Delete/{id}", (long id) =>
        {
            int n;
            lock (s.Lock) n = s.Lich.RemoveAll(x => x.Id == id);
            if (n == 0) return Results.NotFound();
            s.Invalidate();
            return Results.Json(new { Id = id, deleted = true });
        });
    }
}
