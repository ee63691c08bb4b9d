/*
 * Turns a day's device logs into one summary DeviceLog per device, and fills that summary's Idc1
 * to Idc12 with an imbalance score for each string pair. LoadBieuDoLechDongSangChieuCu groups the
 * logs by IdDevice. For each pair it adds morning ratios into the summary record and afternoon
 * ratios into a local totals array, with one reading counter shared by both windows. It then turns
 * these sums into percentages and builds a chart from the summary. That chart is attached to the
 * summary and to every raw log of the device, so the last pass over the input list can give all
 * charts the largest MaxValue found.
 */
using Microcharts;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WebApi.Entities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Newtonsoft.Json.Linq;

namespace testxamarin
{
    [DesignTimeVisible(false)]
	public partial class MainPage : ContentPage
	{
        /// <summary>
        /// Every record needs a Datetime value, and every record of a device with a positive id
        /// needs a Temp value, because .Value is read on both.
        /// </summary>
        private void LoadBieuDoLechDongSangChieuCu(List<WebApi.Entities.DeviceLog> list)
        {
            // A null or empty list leaves everything untouched and builds no charts.
            if (list != null && list.Count > 0)
            {
                var listTemp = new List<WebApi.Entities.DeviceLog>();
                foreach (var group in list.GroupBy(p => p.IdDevice))
                {
                    // Logs with IdDevice 0 or below get no summary and no new chart, and they keep
                    // whatever chart they already had.
                    if (group.Key > 0)
                    {
                        var l = new DeviceLog();

                        l.IdDevice = group.Key;
                        // Each measured field of the summary takes the group's maximum, while
                        // Status and Fault_code are set to 0.
                        l.Temp = group.Max(p => p.Temp.Value);
                        l.Status = 0;
                        l.IdDevice = group.First().IdDevice;
                        l.Pac = group.Max(p => p.Pac);
                        l.Fault_code = 0;
                        l.E_today = group.Max(p => p.E_today);
                        l.Vac1 = group.Max(p => p.Vac1);
                        l.Vac2 = group.Max(p => p.Vac2);
                        l.Vac3 = group.Max(p => p.Vac3);
                        l.F = group.Max(p => p.F);

                        // Index k is the pair for Idc(k+1), made of strings IS(2k+1) and IS(2k+2),
                        // and it counts qualifying readings from both windows together.
                        var count = new int[12];

                        // Holds only the afternoon sums, because morning sums build up directly in
                        // the summary's Idc properties.
                        var total = new double[12];

                        foreach (var l2 in group)
                        {
                            // The morning window includes 9:00 exactly, and the afternoon window
                            // includes 15:00. Readings strictly between the two are skipped and
                            // are not counted.
                            if(l2.Datetime.Value.TimeOfDay <= new TimeSpan(9, 0, 0))
                            {
                                // Chi so hien tai (dong bo)
                                if (l.Idc1 == null) {
                                    // A slot that is still null stays null under +=, so a slot
                                    // becomes 0.0 only once some record carries a value for that
                                    // Idc. This step runs again on each record for as long as Idc1
                                    // is null.
                                    for (int i = 1; i <= 12; i++) { if (l2["Idc" + i] != null && l["Idc" + i] == null) { l["Idc" + i] = 0.0; } } }

                                // Idc1
                                if (l2.IS1 > 2 && l2.IS2 > 2)
                                {
                                    // The morning ratio is twice the difference over the sum,
                                    // taken as odd string minus even string. For example, IS1=6
                                    // and IS2=4 give (2/10)*2 = 0.4.
                                    l.Idc1 += (((l2.IS1 - l2.IS2) / (l2.IS1 + l2.IS2)) * 2);

                                    count[0]++;
                                }

                                // Idc2
                                if (l2.IS3 > 2 && l2.IS4 > 2)
                                {
                                    l.Idc2 += (((l2.IS3 - l2.IS4) / (l2.IS3 + l2.IS4)) * 2);

                                    count[1]++;
                                }

                                // Idc3
                                if (l2.IS5 > 2 && l2.IS6 > 2)
                                {
                                    l.Idc3 += (((l2.IS5 - l2.IS6) / (l2.IS5 + l2.IS6)) * 2);

                                    count[2]++;
                                }

                                // Idc4
                                if (l2.IS7 > 2 && l2.IS8 > 2)
                                {
                                    l.Idc4 += (((l2.IS7 - l2.IS8) / (l2.IS7 + l2.IS8)) * 2);

                                    count[3]++;
                                }

                                // Idc5
                                if (l2.IS9 > 2 && l2.IS10 > 2)
                                {
                                    l.Idc5 += (((l2.IS9 - l2.IS10) / (l2.IS9 + l2.IS10)) * 2);

                                    count[4]++;
                                }

                                // Idc6
                                if (l2.IS11 > 2 && l2.IS12 > 2)
                                {
                                    l.Idc6 += (((l2.IS11 - l2.IS12) / (l2.IS11 + l2.IS12)) * 2);

                                    count[5]++;
                                }

                                // Idc7
                                if (l2.IS13 > 2 && l2.IS14 > 2)
                                {
                                    l.Idc7 += (((l2.IS13 - l2.IS14) / (l2.IS13 + l2.IS14)) * 2);

                                    count[6]++;
                                }

                                // Idc8
                                if (l2.IS15 > 2 && l2.IS16 > 2)
                                {
                                    l.Idc8 += (((l2.IS15 - l2.IS16) / (l2.IS15 + l2.IS16)) * 2);

                                    count[7]++;
                                }

                                // Idc9
                                if (l2.IS17 > 2 && l2.IS18 > 2)
                                {
                                    l.Idc9 += (((l2.IS17 - l2.IS18) / (l2.IS17 + l2.IS18)) * 2);

                                    count[8]++;
                                }

                                // Idc10
                                if (l2.IS19 > 2 && l2.IS20 > 2)
                                {
                                    l.Idc10 += (((l2.IS19 - l2.IS20) / (l2.IS19 + l2.IS20)) * 2);

                                    count[9]++;
                                }

                                // Idc11
                                if (l2.IS21 > 2 && l2.IS22 > 2)
                                {
                                    l.Idc11 += (((l2.IS21 - l2.IS22) / (l2.IS21 + l2.IS22)) * 2);

                                    count[10]++;
                                }

                                // Idc12
                                if (l2.IS23 > 2 && l2.IS24 > 2)
                                {
                                    l.Idc12 += (((l2.IS23 - l2.IS24) / (l2.IS23 + l2.IS24)) * 2);

                                    count[11]++;
                                }
                            }

                            // The afternoon sign is reversed to even string minus odd string. For
                            // example, IS1=4 and IS2=6 give (2/10)*2 = 0.4. The > 2 checks are
                            // false for null, so .Value always has a number here.
                            if (l2.Datetime.Value.TimeOfDay >= new TimeSpan(15, 0, 0))
                            {
                                // Chi so hien tai (dong bo)
                                if (l.Idc1 == null)
                                {
                                    for (int i = 1; i <= 12; i++) { if (l2["Idc" + i] != null && l["Idc" + i] == null) { l["Idc" + i] = 0.0; } }
                                }

                                if (l2.IS1 > 2 && l2.IS2 > 2)
                                {
                                    total[0] += (((l2.IS2 - l2.IS1) / (l2.IS1 + l2.IS2)) * 2).Value;

                                    count[0]++;
                                }

                                // Idc2
                                if (l2.IS3 > 2 && l2.IS4 > 2)
                                {
                                    total[1] += (((l2.IS4 - l2.IS3) / (l2.IS3 + l2.IS4)) * 2).Value;

                                    count[1]++;
                                }

                                // Idc3
                                if (l2.IS5 > 2 && l2.IS6 > 2)
                                {
                                    total[2] += (((l2.IS6 - l2.IS5) / (l2.IS5 + l2.IS6)) * 2).Value;

                                    count[2]++;
                                }

                                // Idc4
                                if (l2.IS7 > 2 && l2.IS8 > 2)
                                {
                                    total[3] += (((l2.IS8 - l2.IS7) / (l2.IS7 + l2.IS8)) * 2).Value;

                                    count[3]++;
                                }

                                // Idc5
                                if (l2.IS9 > 2 && l2.IS10 > 2)
                                {
                                    total[4] += (((l2.IS10 - l2.IS9) / (l2.IS9 + l2.IS10)) * 2).Value;

                                    count[4]++;
                                }

                                // Idc6
                                if (l2.IS11 > 2 && l2.IS12 > 2)
                                {
                                    total[5] += (((l2.IS12 - l2.IS11) / (l2.IS11 + l2.IS12)) * 2).Value;

                                    count[5]++;
                                }

                                // Idc7
                                if (l2.IS13 > 2 && l2.IS14 > 2)
                                {
                                    total[6] += (((l2.IS14 - l2.IS13) / (l2.IS13 + l2.IS14)) * 2).Value;

                                    count[6]++;
                                }

                                // Idc8
                                if (l2.IS15 > 2 && l2.IS16 > 2)
                                {
                                    total[7] += (((l2.IS16 - l2.IS15) / (l2.IS15 + l2.IS16)) * 2).Value;

                                    count[7]++;
                                }

                                // Idc9
                                if (l2.IS17 > 2 && l2.IS18 > 2)
                                {
                                    total[8] += (((l2.IS18 - l2.IS17) / (l2.IS17 + l2.IS18)) * 2).Value;

                                    count[8]++;
                                }

                                // Idc10
                                if (l2.IS19 > 2 && l2.IS20 > 2)
                                {
                                    total[9] += (((l2.IS20 - l2.IS19) / (l2.IS19 + l2.IS20)) * 2).Value;

                                    count[9]++;
                                }

                                // Idc11
                                if (l2.IS21 > 2 && l2.IS22 > 2)
                                {
                                    total[10] += (((l2.IS22 - l2.IS21) / (l2.IS21 + l2.IS22)) * 2).Value;

                                    count[10]++;
                                }

                                // Idc12
                                if (l2.IS23 > 2 && l2.IS24 > 2)
                                {
                                    total[11] += (((l2.IS24 - l2.IS23) / (l2.IS23 + l2.IS24)) * 2).Value;

                                    count[11]++;
                                }
                            }

                        }

                        // A pair with no qualifying reading keeps its slot as it was, either null
                        // or 0.0.
                        for (int i = 1; i <= 12; i++)
                        {
                            if (count[i - 1] > 0)
                            {
                                // The absolute value is applied to each window's sum, not to each
                                // reading, so readings of opposite sign within a window cancel
                                // out. For example, a morning sum of 0.4 and an afternoon total of
                                // 0.4 with count 2 give (0.4+0.4)/2*100 = 40.
                                l["Idc" + i] = (Math.Abs((double)l["Idc" + i]) + Math.Abs(total[i - 1])) / count[i - 1] * 100;
                            }
                        }

                        // The chart is built only after every Idc slot of the summary holds its
                        // final score.
                        var t = CreateBarchartLechDong(l);

                        foreach (var l2 in group)
                        {
                            // The same chart object is given to every raw log of the device, so
                            // rescaling it through the input list also reaches the summary.
                            l2.BieuDoLechDongSangChieu = t;
                        }

                        l.BieuDoLechDongSangChieu = t;

                        listTemp.Add(l);
                    }
                }

                var max = 0.0;

                // At least one device with a positive id is needed, because Max throws on an empty
                // sequence.
                max = listTemp.Max(p => p.BieuDoLechDongSangChieu.MaxValue);

                if(max == 0)
                {
                    // When every chart peaks at 0, the shared maximum becomes 1, so no chart is
                    // given a maximum of 0.
                    max = 1;
                }

                // This loop walks the raw list, so a device's shared chart is set once per log,
                // each time to the same value. Logs with no chart are skipped.
                for (var i = 0; i < list.Count; i++)
                {
                    if (list[i].BieuDoLechDongSangChieu != null)
                    {
                        list[i].BieuDoLechDongSangChieu.MaxValue = (float)max;
                    }
                }
            }
        }
    }
}
