/*
 * Plant API stand-in, part 2: device readings in the shape DataHienHanh and DeviceLog read.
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
        };
        if (strings)
        {
            for (int k = 0; k < r.Vdc.Length; k++) { o["Vdc" + (k + 1)] = r.Vdc[k]; o["Idc" + (k + 1)] = r.Idc[k]; o["Pdc" + (k + 1)] = r.PdcK[k]; }
            for (int k = 0; k < r.IS.Length; k++) if (r.IS[k] != null) o["IS" + (k + 1)] = r.IS[k];
        }
        return o;
    }

    public static void Map(WebApplication app, Store s)
    {
    }
}
