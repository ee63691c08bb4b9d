/*
 * Builds a Microcharts bar chart of one device log's currents, choosing one of three layouts from
 * which fields are filled and from a code packed into the device type. When string currents are
 * present, strings of type-2 devices are drawn in pairs that share a balance flag. Between 10:00
 * and 14:00 each of those bars also carries its relative deviation from the mean string current.
 * Other device types get one bar per string, up to the device's string count. Without string
 * currents, module input currents are drawn instead and the scale is found here rather than taken
 * from the device. All three paths end in the same chart setup, where the largest value becomes
 * the chart's MaxValue.
 */
using System;
using System.Collections.Generic;
using Microcharts;
using SkiaSharp;
using WebApi.Entities;
using Xamarin.Forms;
using Entry = Microcharts.Entry;

namespace testxamarin {
    public partial class MainPage : ContentPage {
        /// <summary>
        /// Returns a new chart on each call. Nullable fields read with .Value must hold a value
        /// wherever their gate lets the code reach them, or the read throws
        /// InvalidOperationException. Bars are appended in field order, so labels run from 1
        /// upward, with gaps where a field is null.
        /// </summary>
        private BarChart CreateBarchart(DeviceLog device) {
            BarChart chart;
            List<Entry> entries;
            double max;
            chart = new BarChart();
            entries = new List<Entry>();
            // max stays 0 until a branch sets it, and 0 is also the value the final guard turns
            // into 1.
            max = 0;
            // A value in either the first or the third string current selects the string layouts.
            // Only when both are null does the chart fall back to module currents.
            if(device.IS1 != null || device.IS3 != null) {
                double tong = device.GetTong();
                // dem is the divisor of the mean and, for non-paired kinds, the cap on how many
                // strings are drawn. The paired layouts do not consult it as a cap.
                int dem = device.DemString();
                // On this path max comes from the device, so the module branch's own scan further
                // down is not used.
                max = device.GetMaxValue();
                // Mean string current used for the midday deviations. tong is a double, so this is
                // floating-point division: for example, tong 48.0 over dem 8 gives 6.0.
                double trungbinh = (tong / dem);
                // Type 2 is the default, kept whenever TypeDevice is null or at most 1, because a
                // lifted comparison against null is false.
                int kind = 2;
                if(device.TypeDevice > 1) {
                    // Extracts the two decimal digits just above the lowest four by integer
                    // division and modulo. TypeDevice 1020345 gives 102 after dividing by 10000
                    // and then 2 after the modulo, so it is treated as kind 2. TypeDevice 30512
                    // gives 3.
                    kind = (device.TypeDevice.Value / 10000) % 100;
                }
                // Only kind 2 pairs its strings. Any other kind falls through to the
                // one-bar-per-string list further down.
                if(kind == 2) {
                    // Datetime must hold a value here. Times strictly before 10:00 or after 14:00
                    // take this branch and get deviation 0. Exactly 10:00 and exactly 14:00 count
                    // as midday and get deviations.
                    if(device.Datetime.Value.TimeOfDay < new TimeSpan(10, 0, 0) || device.Datetime.Value.TimeOfDay > new TimeSpan(14, 0, 0)) {
                        // Each IdcN gate admits strings 2N-1 and 2N, so Idc1 covers strings 1 and
                        // 2 and Idc12 covers 23 and 24. Once a gate passes, both of its string
                        // fields must be non-null.
                        if(device.Idc1 != null) {
                            // The pair difference is measured against half of Idc1. IS1 5.0, IS2
                            // 4.6 and Idc1 9.6 give 0.4 / 9.6 * 2 ≈ 0.083, below 0.20, so chenh is
                            // true. IS1 5, IS2 3 and Idc1 8 give 0.5, so chenh is false.
                            bool chenh = (Math.Abs(device.IS1.Value - device.IS2.Value) / device.Idc1.Value) * 2 < 0.20f;
                            // Both bars of a pair receive the same chenh, so the flag describes
                            // the pair rather than a single string. Outside midday the deviation
                            // argument is 0.
                            entries.Add(CreateBar(device.IS1.Value, "1", true, 0, chenh));
                            entries.Add(CreateBar(device.IS2.Value, "2", true, 0, chenh));
                        }
                        // Same pair test for strings 3 and 4 against Idc2, and the later blocks
                        // repeat it pair by pair. A null IdcN drops its whole pair, even if both
                        // string values exist.
                        if(device.Idc2 != null) {
                            bool chenh = (Math.Abs(device.IS3.Value - device.IS4.Value) / device.Idc2.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS3.Value, "3", true, 0, chenh));
                            entries.Add(CreateBar(device.IS4.Value, "4", true, 0, chenh));
                        }
                        if(device.Idc3 != null) {
                            bool chenh = (Math.Abs(device.IS5.Value - device.IS6.Value) / device.Idc3.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS5.Value, "5", true, 0, chenh));
                            entries.Add(CreateBar(device.IS6.Value, "6", true, 0, chenh));
                        }
                        if(device.Idc4 != null) {
                            bool chenh = (Math.Abs(device.IS7.Value - device.IS8.Value) / device.Idc4.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS7.Value, "7", true, 0, chenh));
                            entries.Add(CreateBar(device.IS8.Value, "8", true, 0, chenh));
                        }
                        if(device.Idc5 != null) {
                            bool chenh = (Math.Abs(device.IS9.Value - device.IS10.Value) / device.Idc5.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS9.Value, "9", true, 0, chenh));
                            entries.Add(CreateBar(device.IS10.Value, "10", true, 0, chenh));
                        }
                        if(device.Idc6 != null) {
                            bool chenh = (Math.Abs(device.IS11.Value - device.IS12.Value) / device.Idc6.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS11.Value, "11", true, 0, chenh));
                            entries.Add(CreateBar(device.IS12.Value, "12", true, 0, chenh));
                        }
                        if(device.Idc7 != null) {
                            bool chenh = (Math.Abs(device.IS13.Value - device.IS14.Value) / device.Idc7.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS13.Value, "13", true, 0, chenh));
                            entries.Add(CreateBar(device.IS14.Value, "14", true, 0, chenh));
                        }
                        if(device.Idc8 != null) {
                            bool chenh = (Math.Abs(device.IS15.Value - device.IS16.Value) / device.Idc8.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS15.Value, "15", true, 0, chenh));
                            entries.Add(CreateBar(device.IS16.Value, "16", true, 0, chenh));
                        }
                        if(device.Idc9 != null) {
                            bool chenh = (Math.Abs(device.IS17.Value - device.IS18.Value) / device.Idc9.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS17.Value, "17", true, 0, chenh));
                            entries.Add(CreateBar(device.IS18.Value, "18", true, 0, chenh));
                        }
                        if(device.Idc10 != null) {
                            bool chenh = (Math.Abs(device.IS19.Value - device.IS20.Value) / device.Idc10.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS19.Value, "19", true, 0, chenh));
                            entries.Add(CreateBar(device.IS20.Value, "20", true, 0, chenh));
                        }
                        if(device.Idc11 != null) {
                            bool chenh = (Math.Abs(device.IS21.Value - device.IS22.Value) / device.Idc11.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS21.Value, "21", true, 0, chenh));
                            entries.Add(CreateBar(device.IS22.Value, "22", true, 0, chenh));
                        }
                        if(device.Idc12 != null) {
                            bool chenh = (Math.Abs(device.IS23.Value - device.IS24.Value) / device.Idc12.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS23.Value, "23", true, 0, chenh));
                            entries.Add(CreateBar(device.IS24.Value, "24", true, 0, chenh));
                        }
                    }
                    else {
                        // Midday branch: same gates and shared pair flags as above, but each bar
                        // also gets its own relative deviation from the mean.
                        if(device.Idc1 != null) {
                            bool chenh = (Math.Abs(device.IS1.Value - device.IS2.Value) / device.Idc1.Value) * 2 < 0.20f;
                            // Deviation is (current − mean) / mean. With a mean of 5.0, IS1 5.5
                            // gives 0.1 and IS2 4.5 gives −0.1. The two bars of a pair can
                            // therefore differ in sign while sharing chenh.
                            entries.Add(CreateBar(device.IS1.Value, "1", true, (device.IS1.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS2.Value, "2", true, (device.IS2.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc2 != null) {
                            bool chenh = (Math.Abs(device.IS3.Value - device.IS4.Value) / device.Idc2.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS3.Value, "3", true, (device.IS3.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS4.Value, "4", true, (device.IS4.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc3 != null) {
                            bool chenh = (Math.Abs(device.IS5.Value - device.IS6.Value) / device.Idc3.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS5.Value, "5", true, (device.IS5.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS6.Value, "6", true, (device.IS6.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc4 != null) {
                            bool chenh = (Math.Abs(device.IS7.Value - device.IS8.Value) / device.Idc4.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS7.Value, "7", true, (device.IS7.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS8.Value, "8", true, (device.IS8.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc5 != null) {
                            bool chenh = (Math.Abs(device.IS9.Value - device.IS10.Value) / device.Idc5.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS9.Value, "9", true, (device.IS9.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS10.Value, "10", true, (device.IS10.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc6 != null) {
                            bool chenh = (Math.Abs(device.IS11.Value - device.IS12.Value) / device.Idc6.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS11.Value, "11", true, (device.IS11.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS12.Value, "12", true, (device.IS12.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc7 != null) {
                            bool chenh = (Math.Abs(device.IS13.Value - device.IS14.Value) / device.Idc7.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS13.Value, "13", true, (device.IS13.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS14.Value, "14", true, (device.IS14.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc8 != null) {
                            bool chenh = (Math.Abs(device.IS15.Value - device.IS16.Value) / device.Idc8.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS15.Value, "15", true, (device.IS15.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS16.Value, "16", true, (device.IS16.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc9 != null) {
                            bool chenh = (Math.Abs(device.IS17.Value - device.IS18.Value) / device.Idc9.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS17.Value, "17", true, (device.IS17.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS18.Value, "18", true, (device.IS18.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc10 != null) {
                            bool chenh = (Math.Abs(device.IS19.Value - device.IS20.Value) / device.Idc10.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS19.Value, "19", true, (device.IS19.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS20.Value, "20", true, (device.IS20.Value - trungbinh) / trungbinh, chenh));
                        }
                        if(device.Idc11 != null) {
                            bool chenh = (Math.Abs(device.IS21.Value - device.IS22.Value) / device.Idc11.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS21.Value, "21", true, (device.IS21.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS22.Value, "22", true, (device.IS22.Value - trungbinh) / trungbinh, chenh));
                        }
                        // Last pair: strings 23 and 24 checked against Idc12. No layout in this
                        // method draws more than 24 string bars.
                        if(device.Idc12 != null) {
                            bool chenh = (Math.Abs(device.IS23.Value - device.IS24.Value) / device.Idc12.Value) * 2 < 0.20f;
                            entries.Add(CreateBar(device.IS23.Value, "23", true, (device.IS23.Value - trungbinh) / trungbinh, chenh));
                            entries.Add(CreateBar(device.IS24.Value, "24", true, (device.IS24.Value - trungbinh) / trungbinh, chenh));
                        }
                    }
                }
                else {
                    // Non-paired kinds list strings singly, each gated by its own field and by
                    // dem. For example, dem 10 keeps at most strings 1 to 10, even if later fields
                    // hold values. Every bar here gets deviation 0 and flag true, and time of day
                    // is not checked.
                    if(device.IS1 != null && dem >= 1)
                        entries.Add(CreateBar(device.IS1.Value, "1", true, 0, true));
                    if(device.IS2 != null && dem >= 2)
                        entries.Add(CreateBar(device.IS2.Value, "2", true, 0, true));
                    if(device.IS3 != null && dem >= 3)
                        entries.Add(CreateBar(device.IS3.Value, "3", true, 0, true));
                    if(device.IS4 != null && dem >= 4)
                        entries.Add(CreateBar(device.IS4.Value, "4", true, 0, true));
                    if(device.IS5 != null && dem >= 5)
                        entries.Add(CreateBar(device.IS5.Value, "5", true, 0, true));
                    if(device.IS6 != null && dem >= 6)
                        entries.Add(CreateBar(device.IS6.Value, "6", true, 0, true));
                    if(device.IS7 != null && dem >= 7)
                        entries.Add(CreateBar(device.IS7.Value, "7", true, 0, true));
                    if(device.IS8 != null && dem >= 8)
                        entries.Add(CreateBar(device.IS8.Value, "8", true, 0, true));
                    if(device.IS9 != null && dem >= 9)
                        entries.Add(CreateBar(device.IS9.Value, "9", true, 0, true));
                    if(device.IS10 != null && dem >= 10)
                        entries.Add(CreateBar(device.IS10.Value, "10", true, 0, true));
                    if(device.IS11 != null && dem >= 11)
                        entries.Add(CreateBar(device.IS11.Value, "11", true, 0, true));
                    if(device.IS12 != null && dem >= 12)
                        entries.Add(CreateBar(device.IS12.Value, "12", true, 0, true));
                    if(device.IS13 != null && dem >= 13)
                        entries.Add(CreateBar(device.IS13.Value, "13", true, 0, true));
                    if(device.IS14 != null && dem >= 14)
                        entries.Add(CreateBar(device.IS14.Value, "14", true, 0, true));
                    if(device.IS15 != null && dem >= 15)
                        entries.Add(CreateBar(device.IS15.Value, "15", true, 0, true));
                    if(device.IS16 != null && dem >= 16)
                        entries.Add(CreateBar(device.IS16.Value, "16", true, 0, true));
                    if(device.IS17 != null && dem >= 17)
                        entries.Add(CreateBar(device.IS17.Value, "17", true, 0, true));
                    if(device.IS18 != null && dem >= 18)
                        entries.Add(CreateBar(device.IS18.Value, "18", true, 0, true));
                    if(device.IS19 != null && dem >= 19)
                        entries.Add(CreateBar(device.IS19.Value, "19", true, 0, true));
                    if(device.IS20 != null && dem >= 20)
                        entries.Add(CreateBar(device.IS20.Value, "20", true, 0, true));
                    if(device.IS21 != null && dem >= 21)
                        entries.Add(CreateBar(device.IS21.Value, "21", true, 0, true));
                    if(device.IS22 != null && dem >= 22)
                        entries.Add(CreateBar(device.IS22.Value, "22", true, 0, true));
                    if(device.IS23 != null && dem >= 23)
                        entries.Add(CreateBar(device.IS23.Value, "23", true, 0, true));
                    // The dem check alone caps the count: a null field in the middle is skipped,
                    // but it does not let a string past position dem through.
                    if(device.IS24 != null && dem >= 24)
                        entries.Add(CreateBar(device.IS24.Value, "24", true, 0, true));
                }
            }
            else {
                // Module layout: one bar per non-null IdcN, labelled by module number, built with
                // the two-argument CreateBar.
                if(device.Idc1 != null)
                    entries.Add(CreateBar(device.Idc1.Value, "M1"));
                if(device.Idc2 != null)
                    entries.Add(CreateBar(device.Idc2.Value, "M2"));
                if(device.Idc3 != null)
                    entries.Add(CreateBar(device.Idc3.Value, "M3"));
                if(device.Idc4 != null)
                    entries.Add(CreateBar(device.Idc4.Value, "M4"));
                if(device.Idc5 != null)
                    entries.Add(CreateBar(device.Idc5.Value, "M5"));
                if(device.Idc6 != null)
                    entries.Add(CreateBar(device.Idc6.Value, "M6"));
                if(device.Idc7 != null)
                    entries.Add(CreateBar(device.Idc7.Value, "M7"));
                if(device.Idc8 != null)
                    entries.Add(CreateBar(device.Idc8.Value, "m8"));
                if(device.Idc9 != null)
                    entries.Add(CreateBar(device.Idc9.Value, "M9"));
                if(device.Idc10 != null)
                    entries.Add(CreateBar(device.Idc10.Value, "M10"));
                if(device.Idc11 != null)
                    entries.Add(CreateBar(device.Idc11.Value, "M11"));
                if(device.Idc12 != null)
                    entries.Add(CreateBar(device.Idc12.Value, "M12"));
                // The largest module current becomes the scale. A null IdcN compares false and is
                // skipped, and since max starts at 0, inputs that are all null or all at most 0
                // leave it at 0. For example, 7.2, null and 9.1 give 9.1.
                if(device.Idc1 > max)
                    max = device.Idc1.Value;
                if(device.Idc2 > max)
                    max = device.Idc2.Value;
                if(device.Idc3 > max)
                    max = device.Idc3.Value;
                if(device.Idc4 > max)
                    max = device.Idc4.Value;
                if(device.Idc5 > max)
                    max = device.Idc5.Value;
                if(device.Idc6 > max)
                    max = device.Idc6.Value;
                if(device.Idc7 > max)
                    max = device.Idc7.Value;
                if(device.Idc8 > max)
                    max = device.Idc8.Value;
                if(device.Idc9 > max)
                    max = device.Idc9.Value;
                if(device.Idc10 > max)
                    max = device.Idc10.Value;
                if(device.Idc11 > max)
                    max = device.Idc11.Value;
                if(device.Idc12 > max)
                    max = device.Idc12.Value;
            }
            // Entries can be empty when no gate passed. The chart is still configured and returned
            // in that case.
            chart.Entries = entries;
            chart.BackgroundColor = SKColor.Parse("#FAF9F9");
            chart.Margin = 5;
            // Keeps MaxValue from being 0, for example when the device reports a maximum of 0 or
            // every module current is null or zero. Bars are then scaled against 1.
            if(max == 0) {
                max = 1;
            }
            // MaxValue is a float, so max is narrowed from double here.
            chart.MaxValue = (float)max;
            chart.LabelTextSize = 25;
            return chart;
        }
    }
}
