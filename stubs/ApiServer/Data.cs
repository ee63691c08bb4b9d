/*
 * The in-memory store of the API stand-in, seeded from data.json: users, projects, devices, the
 * fault-code table, fault events, curtailment schedules, pins, assets and string configurations.
 * Device logs are not stored: each project's 5-minute logs for a day are computed from the plant's
 * parameters (place, capacities, strings), a sun model, a per-day weather draw, its fault events
 * and its curtailment schedules, so every date has consistent logs, yields and live values.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public class UserRec
{
    public int Id { get; set; }
    public string username { get; set; } = "";
    public string password { get; set; } = "";
    public string? firstName { get; set; }
    public string? lastName { get; set; }
    public List<int> projects { get; set; } = new();
}

public class ProjectRec
{
    public int Id { get; set; }
    public int? IdUsers { get; set; }
    public string IdProjectString { get; set; } = "";
    public string? TenDuAn { get; set; }
    public string ViTri { get; set; } = "";
    public double? CongXuatPin { get; set; }
    public double? CongXuatInverter { get; set; }
    public string? ThanhPho { get; set; }
    public string? Quan { get; set; }
    public string? Huyen { get; set; }
    public string? PassCSKH { get; set; }
    public string? UserCSKH { get; set; }
    public string? MaEVN { get; set; }
    public string? STKNganHang { get; set; }
    public string? TenNganHang { get; set; }
    public string? LinkEvn { get; set; }
    public int? SoInLoi { get; set; }
    public int? SoInThayStatus { get; set; }
    public DateTime? UpdateTime { get; set; }
    /// Base site load in kW (what the meter sees besides the plant's output).
    public double LoadKw { get; set; }
    public double Lat => Coord(0);
    public double Lon => Coord(1);
    double Coord(int i) { var a = ViTri.Split(','); return a.Length > i && double.TryParse(a[i].Trim(), System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0; }
}

public class DeviceRec
{
    public int Id { get; set; }
    public int IdLocal { get; set; }
    public int IdProject { get; set; }
    public string SN { get; set; } = "";
    public string? Name { get; set; }
    public string? Manufacturer { get; set; }
    public string? Model { get; set; }
    public string? Description { get; set; }
    public int? Type { get; set; }
    /// 1NNMM0000: NN MPPT inputs of MM strings each; 200000000: meter.
    public int TypeDevice { get; set; }
    /// Rated AC power, kW.
    public int PowerType { get; set; }
    public double Eff { get; set; } = 0.98;
    /// 1-based string number that runs weak (soiled/shaded), 0 = none.
    public int WeakString { get; set; }
    public double ETotalStart { get; set; }
    public DateTime CreatedDate { get; set; } = new(2022, 1, 1);
    public bool IsMeter => TypeDevice / 100000000 == 2 || TypeDevice / 10 == 2;
    public int Mppt => IsMeter ? 0 : Math.Max(1, TypeDevice / 1000000 % 100);
    public int PerMppt => IsMeter ? 0 : Math.Max(1, TypeDevice / 10000 % 100);
    /// The inverter's readings carry no Name_dv.
    public bool NoNameDv { get; set; }
    public int? NameDv => IsMeter ? 0 : NoNameDv ? null : 1000 + PowerType % 1000;
}

public class FaultRec
{
    public int IdProject { get; set; }
    public int IdDevice { get; set; }
    public int? Fault_code { get; set; }
    public int? Status { get; set; }
    public int DaysAgo { get; set; }
    public string? From { get; set; }
    public int? Minutes { get; set; }
    /// Seed for a fault still active: it began this many minutes before the server started.
    public int? MinutesAgo { get; set; }
    public DateTime Start;
    public DateTime? End;
}

public class LichRec
{
    public long Id { get; set; }
    public string IdProject { get; set; } = "";
    public int? IdUser { get; set; }
    public DateTime? ThoiGianBatDau { get; set; }
    public DateTime? ThoiGianKetThuc { get; set; }
    public int? CreatedBy { get; set; }
    public double? PhanTram { get; set; }
    public double? MaxP { get; set; }
    public int? status { get; set; }
    // seed only: day relative to the start day (0 today, 1 yesterday, -1 tomorrow) and HH:mm times
    public int? DaysAgo { get; set; }
    public string? From { get; set; }
    public string? To { get; set; }
    public object Out() => new { Id, IdProject, IdUser, ThoiGianBatDau, ThoiGianKetThuc, CreatedBy, PhanTram, MaxP, status };
}

public class PinRec
{
    public int Id { get; set; }
    public int? IdProject { get; set; }
    public double? Latitude { get; set; }
    public double? Longtitude { get; set; }
    public string? Label { get; set; }
    public string? Address { get; set; }
    public string? Mota { get; set; }
    public int? Type { get; set; }
    public int? IdMoRong { get; set; }
}

public class SeedFile
{
    public List<UserRec> users { get; set; } = new();
    public List<ProjectRec> projects { get; set; } = new();
    public List<DeviceRec> devices { get; set; } = new();
    public List<JsonObject> bangmaloi { get; set; } = new();
    public List<FaultRec> faults { get; set; } = new();
    public List<LichRec> lichcatgiam { get; set; } = new();
    public List<PinRec> pins { get; set; } = new();
    public List<JsonObject> assets { get; set; } = new();
    public List<JsonObject> thongsodaunoi { get; set; } = new();
}

/// One device reading at one 5-minute block.
public class LogRec
{
    public DeviceRec Dev = null!;
    public ProjectRec Proj = null!;
    public DateTime T;
    public long NumBlock;
    public double Pac, Etoday, Etotal, Temp, F, Iac, Irr;
    public int Pdc, Fault, Status, IR;
    public double[] Vac = new double[3];
    public double[] Vdc = Array.Empty<double>(), Idc = Array.Empty<double>();
    public int[] PdcK = Array.Empty<int>();
    public double?[] IS = new double?[24];
}

public class Store
{
    public readonly object Lock = new();
    public SeedFile Seed = new();
    public List<UserRec> Users => Seed.users;
    public List<ProjectRec> Projects => Seed.projects;
    public List<DeviceRec> Devices => Seed.devices;
    public List<FaultRec> Faults => Seed.faults;
    public List<LichRec> Lich => Seed.lichcatgiam;
    public List<PinRec> Pins => Seed.pins;
    public readonly Dictionary<string, int> Tokens = new();
    public readonly Dictionary<string, JsonObject> Installations = new();
    readonly Dictionary<(int, DateTime), List<LogRec>> dayCache = new();
    readonly Queue<(int, DateTime)> dayOrder = new();
    readonly Dictionary<(int, DateTime), Dictionary<int, double>> yieldCache = new();
    static readonly DateTime Epoch = new(2020, 1, 1);

    public static Store Load(string path)
    {
        var s = new Store { Seed = JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(path), Program.Json)! };
        var today = DateTime.Today;
        var start = DateTime.Now;
        foreach (var f in s.Faults)
        {
            if (f.MinutesAgo is int ago) { f.Start = start.AddMinutes(-ago); if (f.Start < today) f.Start = today; f.End = null; }
            else { f.Start = today.AddDays(-f.DaysAgo) + ParseTime(f.From); f.End = f.Minutes is int m ? f.Start.AddMinutes(m) : null; }
        }
        foreach (var l in s.Lich.Where(l => l.DaysAgo != null))
        {
            l.ThoiGianBatDau ??= today.AddDays(-l.DaysAgo!.Value) + ParseTime(l.From);
            l.ThoiGianKetThuc ??= today.AddDays(-l.DaysAgo!.Value) + ParseTime(l.To);
            l.DaysAgo = null; l.From = null; l.To = null;
        }
        return s;
    }

    static TimeSpan ParseTime(string? s) => TimeSpan.TryParse(s, out var t) ? t : TimeSpan.Zero;

    public UserRec? UserOfToken(string token)
    {
        lock (Lock) return token.Length > 0 && Tokens.TryGetValue(token, out var id) ? Users.FirstOrDefault(u => u.Id == id) : null;
    }

    public ProjectRec? Project(string? key)
    {
        key = (key ?? "").Trim();
        return Projects.FirstOrDefault(p => p.IdProjectString.Equals(key, StringComparison.OrdinalIgnoreCase) || p.Id.ToString() == key);
    }

    public List<ProjectRec> ProjectsOf(int userId)
    {
        var u = Users.FirstOrDefault(x => x.Id == userId);
        return u == null ? new() : Projects.Where(p => u.projects.Contains(p.Id)).OrderBy(p => p.Id).ToList();
    }

    public List<DeviceRec> DevicesOf(ProjectRec p) => Devices.Where(d => d.IdProject == p.Id).OrderBy(d => d.IdLocal).ToList();

    /// Forget computed logs and yields (schedules or capacities changed).
    public void Invalidate() { lock (Lock) { dayCache.Clear(); dayOrder.Clear(); yieldCache.Clear(); } }

    /// All device logs of a project for one day (today: up to now), in time then device order.
    public List<LogRec> Day(ProjectRec p, DateTime date)
    {
        date = date.Date;
        if (date >= DateTime.Today) return Generate(p, date, true);
        lock (Lock)
        {
            if (dayCache.TryGetValue((p.Id, date), out var l)) return l;
        }
        var list = Generate(p, date, true);
        lock (Lock)
        {
            dayCache[(p.Id, date)] = list; dayOrder.Enqueue((p.Id, date));
            while (dayOrder.Count > 24) dayCache.Remove(dayOrder.Dequeue());
        }
        return list;
    }

    /// The newest reading of each device today.
    public List<LogRec> Latest(ProjectRec p) =>
        Day(p, DateTime.Today).GroupBy(r => r.Dev.Id).Select(g => g.Last()).OrderBy(r => r.Dev.IdLocal).ToList();

    /// Energy (kWh) of each device of the project on that day (today: so far), by device Id.
    public Dictionary<int, double> Yields(ProjectRec p, DateTime date)
    {
        date = date.Date;
        if (date > DateTime.Today) return new();
        if (date == DateTime.Today) return Last(Generate(p, date, false));
        lock (Lock) if (yieldCache.TryGetValue((p.Id, date), out var y)) return y;
        var r = Last(Generate(p, date, false));
        lock (Lock) yieldCache[(p.Id, date)] = r;
        return r;
        static Dictionary<int, double> Last(List<LogRec> l) => l.GroupBy(x => x.Dev.Id).ToDictionary(g => g.Key, g => Math.Round(g.Last().Etoday, 1));
    }

    List<LogRec> Generate(ProjectRec p, DateTime date, bool detail)
    {
        var res = new List<LogRec>();
        var now = DateTime.Now;
        if (date > now.Date) return res;
        int last = date < now.Date ? 287 : (int)((now - date).TotalMinutes / 5);
        var devs = DevicesOf(p).Where(d => d.CreatedDate.Date <= date).ToList();
        var invs = devs.Where(d => !d.IsMeter).ToList();
        double dcRatio = (p.CongXuatPin ?? 0) > 0 && (p.CongXuatInverter ?? 0) > 0 ? p.CongXuatPin!.Value / p.CongXuatInverter!.Value : 1.2;
        List<LichRec> lich; List<FaultRec> faults;
        lock (Lock)
        {
            lich = Lich.Where(l => l.IdProject.Trim().Equals(p.IdProjectString, StringComparison.OrdinalIgnoreCase)
                && l.ThoiGianBatDau < date.AddDays(1) && l.ThoiGianKetThuc > date).ToList();
            faults = Faults.Where(f => f.IdProject == p.Id && f.Start < date.AddDays(1) && (f.End ?? DateTime.MaxValue) > date).ToList();
        }
        var etoday = new Dictionary<int, double>();
        int day = (date - Epoch).Days;
        for (int b = 0; b <= last; b++)
        {
            var t = date.AddMinutes(5 * b);
            double irr = Solar.Irr(p.Lat, p.Lon, t);
            double amb = Solar.Ambient(p.Lat, t);
            var pac = new double[invs.Count];
            for (int i = 0; i < invs.Count; i++)
                pac[i] = Math.Min(invs[i].PowerType * 1000.0, invs[i].PowerType * 1000.0 * dcRatio * irr * 0.82 * invs[i].Eff * 0.975);
            // curtailment: a project-wide schedule caps the plant's sum, an inverter one caps that inverter
            foreach (var l in lich.Where(l => l.ThoiGianBatDau <= t && l.ThoiGianKetThuc > t && l.MaxP != null))
            {
                if (l.status == null) { var sum = pac.Sum(); if (sum > l.MaxP) for (int i = 0; i < pac.Length; i++) pac[i] *= l.MaxP!.Value / sum; }
                else for (int i = 0; i < invs.Count; i++) if (invs[i].IdLocal == l.status) pac[i] = Math.Min(pac[i], l.MaxP!.Value);
            }
            double pvSum = 0;
            for (int i = 0; i < invs.Count; i++)
            {
                var d = invs[i];
                var f = faults.FirstOrDefault(x => x.IdDevice == d.IdLocal && x.Start <= t && (x.End ?? DateTime.MaxValue) > t);
                var r = new LogRec { Dev = d, Proj = p, T = t, NumBlock = (long)day * 288 + b + 1, Irr = irr };
                r.Fault = f?.Fault_code ?? 0; r.Status = f?.Status ?? 0;
                r.Pac = r.Fault > 0 ? 0 : Math.Round(pac[i]);
                pvSum += r.Pac;
                etoday[d.Id] = etoday.GetValueOrDefault(d.Id) + r.Pac * 5 / 60 / 1000;
                r.Etoday = Math.Round(etoday[d.Id], 1);
                r.Etotal = Math.Round(d.ETotalStart + (date - d.CreatedDate.Date).Days * d.PowerType * dcRatio * 6.5 + r.Etoday, 1);
                r.Temp = Math.Round(amb + 18 * r.Pac / (d.PowerType * 1000.0), 1);
                r.F = Math.Round(50 + (Solar.Uniform(d.Id, day, b, 1) - 0.5) * 0.06, 2);
                r.IR = r.Fault == 65535 ? 0 : 1200 + (int)(Solar.Uniform(d.Id, day, 7) * 600);
                if (detail) Strings(r, amb);
                res.Add(r);
            }
            foreach (var m in devs.Where(d => d.IsMeter))
            {
                double load = p.LoadKw * 1000 * (0.55 + 0.45 * Math.Max(0, Math.Sin(Math.PI * (t.TimeOfDay.TotalHours - 6) / 14))) * (0.9 + 0.2 * Solar.Uniform(m.Id, day, b));
                var r = new LogRec { Dev = m, Proj = p, T = t, NumBlock = (long)day * 288 + b + 1, F = Math.Round(50 + (Solar.Uniform(m.Id, day, b, 1) - 0.5) * 0.06, 2) };
                r.IS[13] = r.IS[16] = Math.Round(load - pvSum);
                for (int k = 0; k < 3; k++) r.Vac[k] = Math.Round(229 + 4 * Solar.Uniform(m.Id, day, b, k + 2), 1);
                res.Add(r);
            }
        }
        return res;
    }

    /// String currents, MPPT voltages/currents/powers and AC values consistent with r.Pac.
    static void Strings(LogRec r, double amb)
    {
        var d = r.Dev; int n = d.Mppt, m = d.PerMppt, day = (r.T.Date - Epoch).Days;
        double pdc = r.Pac / 0.975;
        double tcell = amb + 30 * r.Irr;
        r.Vdc = new double[n]; r.Idc = new double[n]; r.PdcK = new int[n];
        var fac = new double[n * m];
        for (int s = 0; s < n * m; s++) fac[s] = (s + 1 == d.WeakString ? 0.62 : 1) * (0.985 + 0.03 * Solar.Uniform(d.Id, s));
        double denom = 0;
        for (int k = 0; k < n; k++)
        {
            r.Vdc[k] = r.Irr <= 0.002 ? 0 : r.Pac > 0 ? 610 * (1 - 0.0035 * (tcell - 25)) * (0.96 + 0.04 * Math.Pow(r.Irr, 0.3)) + 6 * Solar.Uniform(d.Id, day, k) : 700 * (0.9 + 0.1 * Math.Pow(r.Irr, 0.2));
            denom += r.Vdc[k] * Enumerable.Range(k * m, m).Sum(s => fac[s]);
        }
        double c = denom > 0 ? pdc / denom : 0;
        int total = 0;
        for (int k = 0; k < n; k++)
        {
            r.Idc[k] = 0;
            for (int s = k * m; s < k * m + m && s < 24; s++) { r.IS[s] = Math.Round(c * fac[s], 2); r.Idc[k] += r.IS[s]!.Value; }
            r.Idc[k] = Math.Round(r.Idc[k], 2); r.Vdc[k] = Math.Round(r.Vdc[k], 1);
            r.PdcK[k] = (int)Math.Round(r.Vdc[k] * r.Idc[k]); total += r.PdcK[k];
        }
        r.Pdc = total;
        for (int k = 0; k < 3; k++) r.Vac[k] = Math.Round(r.Pac > 0 || r.Irr > 0.002 ? 229 + 4 * Solar.Uniform(d.Id, day, r.NumBlock, k + 2) : 0, 1);
        r.Iac = Math.Round(r.Pac / (3 * 230.0), 2);
    }

    /// Active faults and history of the user's projects that overlap [from, to].
    public List<FaultRec> FaultsBetween(IEnumerable<int> projectIds, DateTime from, DateTime to)
    {
        lock (Lock) return Faults.Where(f => projectIds.Contains(f.IdProject) && f.Start <= to && (f.End ?? DateTime.MaxValue) >= from && f.Start <= DateTime.Now).ToList();
    }
}

/// Sun and weather model shared by the logs, the weather service and the atlas.
public static class Solar
{
    public static double Uniform(params long[] xs)
    {
        ulong h = 0x9E3779B97F4A7C15UL;
        foreach (var x in xs) { h ^= (ulong)x + 0x9E3779B97F4A7C15UL + (h << 6) + (h >> 2); h = (h ^ (h >> 30)) * 0xBF58476D1CE4E5B9UL; h = (h ^ (h >> 27)) * 0x94D049BB133111EBUL; h ^= h >> 31; }
        return (h >> 11) * (1.0 / (1UL << 53));
    }

    static double Rad(double d) => d * Math.PI / 180;

    public static double Declination(DateTime t) => Rad(23.44) * Math.Sin(2 * Math.PI * (284 + t.DayOfYear) / 365.0);

    /// Clock time is taken as the plant's local time, zone = round(lon / 15).
    public static double SinElevation(double lat, double lon, DateTime t)
    {
        double solar = t.TimeOfDay.TotalHours + (lon - 15 * Math.Round(lon / 15)) / 15;
        double ha = Rad(15 * (solar - 12)), dec = Declination(t), la = Rad(lat);
        return Math.Max(0, Math.Sin(la) * Math.Sin(dec) + Math.Cos(la) * Math.Cos(dec) * Math.Cos(ha));
    }

    /// Day clearness 0.45..0.97 drawn per place and date.
    public static double Clearness(double lat, double lon, DateTime date) =>
        0.45 + 0.52 * Math.Sqrt(Uniform((long)Math.Round(lat * 10), (long)Math.Round(lon * 10), (date.Date - new DateTime(2000, 1, 1)).Days));

    /// Passing-cloud factor for the quarter hour.
    public static double Cloud(double lat, double lon, DateTime t)
    {
        long day = (t.Date - new DateTime(2000, 1, 1)).Days, q = (long)(t.TimeOfDay.TotalMinutes / 15);
        double k = Clearness(lat, lon, t);
        return Uniform((long)Math.Round(lat * 10), (long)Math.Round(lon * 10), day, q) < (1 - k) * 1.3 ? 0.4 + 0.5 * Uniform(day, q, 3) : 1;
    }

    /// Relative irradiance on the panels (1 = 1000 W/m²).
    public static double Irr(double lat, double lon, DateTime t)
    {
        double s = SinElevation(lat, lon, t);
        return s <= 0 ? 0 : Math.Pow(s, 1.15) * Clearness(lat, lon, t) * Cloud(lat, lon, t);
    }

    public static double Ambient(double lat, DateTime t) =>
        Math.Round(31 - Math.Abs(lat) * 0.25 + 4.5 * Math.Sin(2 * Math.PI * (t.TimeOfDay.TotalHours - 9) / 24), 1);

    /// Sunrise/sunset clock hours of the day.
    public static (double rise, double set) Sun(double lat, double lon, DateTime d)
    {
        double x = -Math.Tan(Rad(lat)) * Math.Tan(Declination(d));
        double w = Math.Acos(Math.Clamp(x, -1, 1)) * 180 / Math.PI / 15, corr = (lon - 15 * Math.Round(lon / 15)) / 15;
        return (12 - w - corr, 12 + w - corr);
    }
}
