/*
 * Turns a flat list of inverter log entries into one summary per device, whose Idc1 to Idc12
 * fields hold imbalance percentages between IS readings, and attaches a chart built from that
 * summary. LoadBieuDoLechDongSangChieu groups entries by IdDevice and keeps only readings at or
 * before 9:00 or at or after 15:00. It adds morning pair differences, subtracts afternoon ones,
 * and averages the absolute totals over the readings counted. The summary then goes to
 * CreateBarchartLechDong. Its chart is stored on the summary and on every raw entry of that
 * device, and a final pass writes one shared MaxValue onto all of them.
 */
using Microcharts;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;
using WebApi.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testxamarin
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns nothing and works by mutating its input: each entry of a device with a positive
        /// id receives that device's chart, and all charts end with the same MaxValue.
        /// </summary>
        private void LoadBieuDoLechDongSangChieu(List<DeviceLog> list)
        {
            // A null or empty list leaves every entry untouched.
            if (list != null && list.Count > 0)
            {
                // Holds one summary per device; it is only used afterwards to find the largest
                // chart maximum.
                List<DeviceLog> listdevice = new List<DeviceLog>();
                // Each group holds all entries of one device, in list order.
                foreach (var devicelogs in list.GroupBy(p => p.IdDevice))
                {
                    // Groups with a key of 0 or below are skipped, so their entries get no chart
                    // and are ignored by the final MaxValue pass.
                    if (devicelogs.Key > 0)
                    {
                        // The new summary starts with every Idc field unset, which the
                        // initialisation step below relies on.
                        var devicelog = new DeviceLog();
                        devicelog.IdDevice = devicelogs.Key;
                        devicelog.IdDevice = devicelogs.First().IdDevice;
                        // Measured fields take the maximum over the device's entries; Temp is read
                        // through .Value.
                        devicelog.Temp = devicelogs.Max(p => p.Temp.Value);
                        // Status and Fault_code are set to 0 instead of being aggregated.
                        devicelog.Status = 0;
                        devicelog.Pac = devicelogs.Max(p => p.Pac);
                        devicelog.Fault_code = 0;
                        devicelog.E_today = devicelogs.Max(p => p.E_today);
                        devicelog.Vac1 = devicelogs.Max(p => p.Vac1);
                        devicelog.Vac2 = devicelogs.Max(p => p.Vac2);
                        devicelog.Vac3 = devicelogs.Max(p => p.Vac3);
                        devicelog.F = devicelogs.Max(p => p.F);
                        // Defaults to layout 2. When TypeDevice exceeds 1, the layout is its
                        // ten-thousands digits modulo 100, taken from list[0]; for example, 30512
                        // / 10000 = 3 and 3 % 100 = 3. Layouts other than 2 or 3 accumulate
                        // nothing.
                        var type = 2;
                        if (list[0].TypeDevice > 1)
                        {
                            type = (list[0].TypeDevice.Value / 10000) % 100;
                        }
                        // Slots 0 to 11 count how many readings passed the threshold test for each
                        // comparison, and each slot is the divisor for its matching sum.
                        int[] Blkatd = new int[24];
                        // These running sums are used only by layout 3, where three comparisons
                        // feed each of Idc1 to Idc4. They start at 0, so += never meets null.
                        double? Idcdo1 = 0;
                        double? Idcdo2 = 0;
                        double? Idcdo3 = 0;
                        double? Idcdo4 = 0;
                        double? Idcdo5 = 0;
                        double? Idcdo6 = 0;
                        double? Idcdo7 = 0;
                        double? Idcdo8 = 0;
                        double? Idcdo9 = 0;
                        double? Idcdo10 = 0;
                        double? Idcdo11 = 0;
                        double? Idcdo12 = 0;
                        foreach (var devicelogsbien in devicelogs)
                        {
                            // pt is +1 for morning readings and -1 for afternoon readings.
                            var pt = 1;
                            // Skips readings strictly between 9:00 and 15:00; a reading at 12:30
                            // is dropped, while exactly 9:00 counts as morning and exactly 15:00
                            // as afternoon.
                            if (!(devicelogsbien.Datetime.Value.TimeOfDay <= new TimeSpan(9, 00, 00) || devicelogsbien.Datetime.Value.TimeOfDay >= new TimeSpan(15, 00, 00)))
                            {
                                continue;
                            }
                            // With the sign flipped, an imbalance that is the same in the morning
                            // and the afternoon cancels out. A ratio of +0.4 at 8:00 and +0.4 at
                            // 16:00 adds +0.4 and then -0.4, giving 0.
                            if (devicelogsbien.Datetime.Value.TimeOfDay >= new TimeSpan(15, 00, 00))
                            {
                                pt = -1;
                            }
                            // Lifted += on a null double? stays null, so a field must be 0.0
                            // before it can accumulate. This step runs for each entry until Idc1
                            // has been set; channels first seen non-null after that point stay
                            // null.
                            if (devicelog.Idc1 == null)
                            {
                                for (int i = 1; i < 13; i++)
                                {

                                    // A field is set to 0.0 only when this entry carries a value
                                    // and the summary field is still null, so a running sum is
                                    // never reset.
                                    if (devicelogsbien["Idc" + i.ToString()] != null && devicelog["Idc" + i.ToString()] == null)
                                    {
                                        devicelog["Idc" + i.ToString()] = 0.0;
                                    }
                                }
                            }
                            // If anything in one entry throws, the exception is swallowed. Sums
                            // already added for that entry stay, and the loop moves to the next
                            // entry.
                            try
                            {
                                // Layout 2 compares adjacent readings, (IS1, IS2) up to (IS23,
                                // IS24), and writes each result straight into Idc1 to Idc12.
                                if (type == 2)
                                {
                                    // Both readings must exceed 2, which keeps the divisor a + b
                                    // positive. The added term is ((pt * (a - b)) / (a + b)) * 2,
                                    // so equal readings add 0.
                                    if (devicelogsbien.IS1 > 2 && devicelogsbien.IS2 > 2)
                                    {
                                        devicelog.Idc1 += (pt * (devicelogsbien.IS1 - devicelogsbien.IS2) / (devicelogsbien.IS1 + devicelogsbien.IS2) * 2);
                                        Blkatd[0]++;
                                    }
                                    if (devicelogsbien.IS3 > 2 && devicelogsbien.IS4 > 2)
                                    {
                                        devicelog.Idc2 += (pt * (devicelogsbien.IS3 - devicelogsbien.IS4) / (devicelogsbien.IS3 + devicelogsbien.IS4) * 2);
                                        Blkatd[1]++;
                                    }
                                    if (devicelogsbien.IS5 > 2 && devicelogsbien.IS6 > 2)
                                    {
                                        devicelog.Idc3 += (pt * (devicelogsbien.IS5 - devicelogsbien.IS6) / (devicelogsbien.IS5 + devicelogsbien.IS6) * 2);
                                        Blkatd[2]++;
                                    }
                                    if (devicelogsbien.IS7 > 2 && devicelogsbien.IS8 > 2)
                                    {
                                        devicelog.Idc4 += (pt * (devicelogsbien.IS7 - devicelogsbien.IS8) / (devicelogsbien.IS7 + devicelogsbien.IS8) * 2);
                                        Blkatd[3]++;
                                    }
                                    if (devicelogsbien.IS9 > 2 && devicelogsbien.IS10 > 2)
                                    {
                                        devicelog.Idc5 += (pt * (devicelogsbien.IS9 - devicelogsbien.IS10) / (devicelogsbien.IS9 + devicelogsbien.IS10) * 2);
                                        Blkatd[4]++;
                                    }
                                    if (devicelogsbien.IS11 > 2 && devicelogsbien.IS12 > 2)
                                    {
                                        devicelog.Idc6 += (pt * (devicelogsbien.IS11 - devicelogsbien.IS12) / (devicelogsbien.IS11 + devicelogsbien.IS12) * 2);
                                        Blkatd[5]++;
                                    }
                                    if (devicelogsbien.IS13 > 2 && devicelogsbien.IS14 > 2)
                                    {
                                        devicelog.Idc7 += (pt * (devicelogsbien.IS13 - devicelogsbien.IS14) / (devicelogsbien.IS13 + devicelogsbien.IS14) * 2);
                                        Blkatd[6]++;
                                    }
                                    if (devicelogsbien.IS15 > 2 && devicelogsbien.IS16 > 2)
                                    {
                                        devicelog.Idc8 += (pt * (devicelogsbien.IS15 - devicelogsbien.IS16) / (devicelogsbien.IS15 + devicelogsbien.IS16) * 2);
                                        Blkatd[7]++;
                                    }
                                    if (devicelogsbien.IS17 > 2 && devicelogsbien.IS18 > 2)
                                    {
                                        devicelog.Idc9 += (pt * (devicelogsbien.IS17 - devicelogsbien.IS18) / (devicelogsbien.IS17 + devicelogsbien.IS18) * 2);
                                        Blkatd[8]++;
                                    }
                                    if (devicelogsbien.IS19 > 2 && devicelogsbien.IS20 > 2)
                                    {
                                        devicelog.Idc10 += (pt * (devicelogsbien.IS19 - devicelogsbien.IS20) / (devicelogsbien.IS19 + devicelogsbien.IS20) * 2);
                                        Blkatd[9]++;
                                    }
                                    if (devicelogsbien.IS21 > 2 && devicelogsbien.IS22 > 2)
                                    {
                                        devicelog.Idc11 += (pt * (devicelogsbien.IS21 - devicelogsbien.IS22) / (devicelogsbien.IS21 + devicelogsbien.IS22) * 2);
                                        Blkatd[10]++;
                                    }
                                    if (devicelogsbien.IS23 > 2 && devicelogsbien.IS24 > 2)
                                    {
                                        devicelog.Idc12 += (pt * (devicelogsbien.IS23 - devicelogsbien.IS24) / (devicelogsbien.IS23 + devicelogsbien.IS24) * 2);
                                        Blkatd[11]++;
                                    }
                                }
                                else if (type == 3)
                                {
                                    // Layout 3 splits IS1 to IS12 into groups of three and
                                    // compares each group in all three pairs: (1,2), (2,3) and
                                    // (1,3), then likewise for 4-6, 7-9 and 10-12. The results go
                                    // into Idcdo1 to Idcdo12 rather than into the summary.
                                    if (devicelogsbien.IS1 > 2 && devicelogsbien.IS2 > 2)
                                    {
                                        Idcdo1 += (pt * (devicelogsbien.IS1 - devicelogsbien.IS2) / (devicelogsbien.IS1 + devicelogsbien.IS2) * 2);
                                        Blkatd[0]++;
                                    }
                                    if (devicelogsbien.IS2 > 2 && devicelogsbien.IS3 > 2)
                                    {
                                        Idcdo2 += (pt * (devicelogsbien.IS2 - devicelogsbien.IS3) / (devicelogsbien.IS2 + devicelogsbien.IS3) * 2);
                                        Blkatd[1]++;
                                    }
                                    if (devicelogsbien.IS1 > 2 && devicelogsbien.IS3 > 2)
                                    {
                                        Idcdo3 += (pt * (devicelogsbien.IS1 - devicelogsbien.IS3) / (devicelogsbien.IS1 + devicelogsbien.IS3) * 2);
                                        Blkatd[2]++;
                                    }
                                    if (devicelogsbien.IS4 > 2 && devicelogsbien.IS5 > 2)
                                    {
                                        Idcdo4 += (pt * (devicelogsbien.IS4 - devicelogsbien.IS5) / (devicelogsbien.IS4 + devicelogsbien.IS5) * 2);
                                        Blkatd[3]++;
                                    }
                                    if (devicelogsbien.IS5 > 2 && devicelogsbien.IS6 > 2)
                                    {
                                        Idcdo5 += (pt * (devicelogsbien.IS5 - devicelogsbien.IS6) / (devicelogsbien.IS5 + devicelogsbien.IS6) * 2);
                                        Blkatd[4]++;
                                    }
                                    if (devicelogsbien.IS4 > 2 && devicelogsbien.IS6 > 2)
                                    {
                                        Idcdo6 += (pt * (devicelogsbien.IS4 - devicelogsbien.IS6) / (devicelogsbien.IS4 + devicelogsbien.IS6) * 2);
                                        Blkatd[5]++;
                                    }
                                    if (devicelogsbien.IS7 > 2 && devicelogsbien.IS8 > 2)
                                    {
                                        Idcdo7 += (pt * (devicelogsbien.IS7 - devicelogsbien.IS8) / (devicelogsbien.IS7 + devicelogsbien.IS8) * 2);
                                        Blkatd[6]++;
                                    }
                                    if (devicelogsbien.IS8 > 2 && devicelogsbien.IS9 > 2)
                                    {
                                        Idcdo8 += (pt * (devicelogsbien.IS8 - devicelogsbien.IS9) / (devicelogsbien.IS8 + devicelogsbien.IS9) * 2);
                                        Blkatd[7]++;
                                    }
                                    if (devicelogsbien.IS7 > 2 && devicelogsbien.IS9 > 2)
                                    {
                                        Idcdo9 += (pt * (devicelogsbien.IS7 - devicelogsbien.IS9) / (devicelogsbien.IS7 + devicelogsbien.IS9) * 2);
                                        Blkatd[8]++;
                                    }
                                    if (devicelogsbien.IS10 > 2 && devicelogsbien.IS11 > 2)
                                    {
                                        Idcdo10 += (pt * (devicelogsbien.IS10 - devicelogsbien.IS11) / (devicelogsbien.IS10 + devicelogsbien.IS11) * 2);
                                        Blkatd[9]++;
                                    }
                                    if (devicelogsbien.IS11 > 2 && devicelogsbien.IS12 > 2)
                                    {
                                        Idcdo11 += (pt * (devicelogsbien.IS11 - devicelogsbien.IS12) / (devicelogsbien.IS11 + devicelogsbien.IS12) * 2);
                                        Blkatd[10]++;
                                    }
                                    if (devicelogsbien.IS10 > 2 && devicelogsbien.IS12 > 2)
                                    {
                                        Idcdo12 += (pt * (devicelogsbien.IS10 - devicelogsbien.IS12) / (devicelogsbien.IS10 + devicelogsbien.IS12) * 2);
                                        Blkatd[11]++;
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // For layout 2, each field becomes its absolute sum divided by its count,
                        // times 100. For example, sums of +0.4 and -0.1 over 2 readings give |0.3|
                        // / 2 * 100 = 15. If a read or conversion throws, the remaining channels
                        // keep their raw sums.
                        try
                        {

                            if (type == 2)
                            {
                                for (int i = 1; i < 13; i++)
                                {
                                    // A count of 0 leaves the field unchanged, as 0.0 or null.
                                    if (Blkatd[i - 1] > 0)
                                    {
                                        devicelog["Idc" + i.ToString()] = Math.Abs((double)devicelog["Idc" + i.ToString()]) / Blkatd[i - 1] * 100;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        // Layout 3 reduces each group of three comparisons to its worst one.
                        if (type == 3)
                        {
                            for (int i = 1; i < 13; i++)
                            {
                                // Raising empty counts to 1 avoids division by zero. A sum that
                                // counted nothing is still 0, so it yields 0.
                                if (Blkatd[i - 1] == 0)
                                {
                                    Blkatd[i - 1] = 1;
                                }
                            }
                            // Only fields initialised earlier are written. Each one is the largest
                            // of its three averaged comparisons times 100; averages of 0.05, 0.12
                            // and 0.08 give 12. Idc5 to Idc12 keep whatever initialisation left
                            // them.
                            if (devicelog.Idc1 != null)
                            {
                                devicelog.Idc1 = Math.Max(Math.Max(Math.Abs(Idcdo1.Value) / Blkatd[0], Math.Abs(Idcdo2.Value) / Blkatd[1]), Math.Abs(Idcdo3.Value) / Blkatd[2]) * 100;
                            }
                            if (devicelog.Idc2 != null)
                            {
                                devicelog.Idc2 = Math.Max(Math.Max(Math.Abs(Idcdo4.Value) / Blkatd[3], Math.Abs(Idcdo5.Value) / Blkatd[4]), Math.Abs(Idcdo6.Value) / Blkatd[5]) * 100;
                            }
                            if (devicelog.Idc3 != null)
                            {
                                devicelog.Idc3 = Math.Max(Math.Max(Math.Abs(Idcdo7.Value) / Blkatd[6], Math.Abs(Idcdo8.Value) / Blkatd[7]), Math.Abs(Idcdo9.Value) / Blkatd[8]) * 100;
                            }
                            if (devicelog.Idc4 != null)
                            {
                                devicelog.Idc4 = Math.Max(Math.Max(Math.Abs(Idcdo10.Value) / Blkatd[9], Math.Abs(Idcdo11.Value) / Blkatd[10]), Math.Abs(Idcdo12.Value) / Blkatd[11]) * 100;
                            }
                        }
                        // The chart is built only after every Idc field of the summary holds its
                        // final value.
                        var bieudolechdongsangchieu = CreateBarchartLechDong(devicelog);
                        // Every raw entry of the device receives the same chart object, not a
                        // copy.
                        foreach (var item in devicelogs)
                        {
                            item.BieuDoLechDongSangChieu = bieudolechdongsangchieu;
                        }
                        devicelog.BieuDoLechDongSangChieu = bieudolechdongsangchieu;
                        listdevice.Add(devicelog);
                    }
                }
                // Finds the largest chart maximum across all summarised devices, so the final pass
                // can give every chart one common scale.
                var maxval = (double)0;
                maxval = listdevice.Max(p => p.BieuDoLechDongSangChieu.MaxValue);
                // If every chart peaks at 0, the shared maximum becomes 1 instead, which keeps the
                // common scale non-zero.
                if (maxval == 0)
                {
                    maxval = 1;
                }
                // Walks the raw entries, not the summaries. Entries of one device share a chart
                // object, and that object is also held by the summary, so each chart is updated
                // once per entry and ends with the same value.
                for (int i = 0; i < list.Count; i++)
                {
                    // Entries without a chart, such as those from skipped groups, are passed over.
                    if (list[i].BieuDoLechDongSangChieu != null)
                    {
                        list[i].BieuDoLechDongSangChieu.MaxValue = (float)maxval;
                    }
                }
            }
        }
    }
}
