/*
 * Turns a list of device logs into one deviation bar chart per device, with every chart on the
 * same scale. Blocks are grouped by NumBlock and kept only when they start between 10:00 and 14:00
 * and their spread is small. Readings from kept blocks add each channel's relative deviation from
 * the block average to a per-device total, and a parallel list counts those readings. Each total
 * is then turned into an average percentage, the charts are built, and the overall extremes become
 * each chart's bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using WebApi.Json.Account;
using Microcharts;
using Newtonsoft.Json;
using WebApi.Entities;
using Newtonsoft.Json.Linq;
using WebApi.Services;
using OxyPlot;
using Xamarin.Forms.Maps;
using testxamarin.Services;
using System.Dynamic;

namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
        private void LoadBieuDoLechDongTrungBinh(List<DeviceLog> list)
        {
            if (list != null && list.Count > 0)
            {
                // listTongHop holds the running deviation sums and settIncre the matching reading
                // counts, one entry per device, in the same order.
                List<DeviceLog> listTongHop = new List<DeviceLog>();
                List<DeviceLog> settIncre = new List<DeviceLog>();
                var listDevice = list.GroupBy(p => p.IdDevice);
                var listBlock = list.GroupBy(p => p.NumBlock);
                foreach (var item in listDevice)
                {
                    var max = new DeviceLog();
                    var min = new DeviceLog();
                    min.IdDevice = item.Key;
                    max.IdDevice = item.Key;
                    // Channels are zeroed only when the first log of the device has a value in
                    // property IS1..IS24, so only those slots can accumulate later.
                    for (int i = 1; i <= 24; i++)
                    {
                        if (item.First()["IS" + i.ToString()] != null)
                        {
                            max.ISA[i - 1] = 0;
                            min.ISA[i - 1] = 0;
                        }

                    }
                    listTongHop.Add(max);
                    settIncre.Add(min);
                }
                foreach (var item in listBlock)
                {
                    // Only the first log of the block is checked for time, so it decides for the
                    // whole block.
                    if (item.First().Datetime.Value.TimeOfDay <= new TimeSpan(14, 0, 0))
                    {
                        if (item.First().Datetime.Value.TimeOfDay >= new TimeSpan(10, 0, 0))
                        {
                            // Only readings from logs with Status 0 and a current above 2 count.
                            // If there are none, sum/count is 0/0, which gives NaN, and the test
                            // further down skips the block.
                            var sum = 0.0;
                            var count = 0.0;
                            foreach (var item1 in item)
                            {
                                if (item1.Status == 0)
                                {
                                    for (int i = 0; i < 24; i++)
                                    {
                                        if (item1.ISA[i] > 2)
                                        {
                                            sum = sum + item1.ISA[i].Value;
                                            count++;
                                        }
                                    }
                                }
                            }
                            var average = sum / count;
                            var max = 0.0;
                            foreach (var item1 in item)
                            {
                                if (item1.Status == 0)
                                {
                                    for (int i = 0; i < 24; i++)
                                    {
                                        if (item1.ISA[i] > 2)
                                        {
                                            // Adds each reading's absolute deviation as a
                                            // percentage of the block average. Example: readings
                                            // 10 and 12 give an average of 11 and about 9.09
                                            // percent each.
                                            max += Math.Abs(item1.ISA[i].Value - average) / average * 100;
                                        }
                                    }
                                }
                            }
                            // Keeps the block only if the mean absolute deviation is under 10
                            // percent. The example above, at 9.09, passes.
                            if (max / count < 10)
                            {
                                foreach (var item1 in item)
                                {
                                    if (item1.Status == 0)
                                    {
                                        var itemNew = listTongHop.Find(p => p.IdDevice == item1.IdDevice);
                                        var itemInc = settIncre.Find(p => p.IdDevice == item1.IdDevice);
                                        for (int i = 0; i < 24; i++)
                                        {
                                            if (item1.ISA[i] > 2)
                                            {
                                                // Adds a signed fraction, not a percentage, so 10
                                                // against 11 adds about -0.0909. The *100 is applied
                                                // later, after averaging.
                                                itemNew.ISA[i] = itemNew.ISA[i].Value + (item1.ISA[i].Value - average) / average;
                                                itemInc.ISA[i] = itemInc.ISA[i].Value + 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Both extremes start at 0, so the shared scale always includes zero.
                var maximum = 0.0;
                var minimum = 0.0;
                for (int i = 0; i < listTongHop.Count; i++)
                {
                    for (int k = 0; k < 24; k++)
                    {
                        if (settIncre[i].ISA[k] > 0)
                        {
                            // Mean fraction times 100 gives the average percentage deviation. A
                            // single -0.0909 becomes -9.09.
                            listTongHop[i].ISA[k] = listTongHop[i].ISA[k].Value / (settIncre[i].ISA[k].Value) * 100;
                            if (maximum < listTongHop[i].ISA[k].Value)
                            {
                                maximum = (double)listTongHop[i].ISA[k];
                            }
                            if (minimum > listTongHop[i].ISA[k].Value)
                            {
                                minimum = (double)listTongHop[i].ISA[k];
                            }
                        }
                    }

                }
                for (int i = 0; i < listTongHop.Count; i++)
                {
                    var bar = CreateBarchartLechDongTrungBinh(listTongHop[i]);

                    // Every log of the device gets the same chart object.
                    foreach (var item in listDevice.Where(p => p.Key == listTongHop[i].IdDevice).First())
                    {
                        item.BieuDoLechDongTrungBinh = bar;
                    }
                }
                // If no value is positive, the maximum is set to 1 so the charts still have an
                // upper bound above zero.
                if (maximum == 0.0)
                {
                    maximum = 1;
                }
                // Gives every chart the same MaxValue and MinValue, so the bars can be compared
                // across devices.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].BieuDoLechDongTrungBinh != null)
                    {
                        (list[i].BieuDoLechDongTrungBinh as Chart).MaxValue = (float)maximum;
                        (list[i].BieuDoLechDongTrungBinh as Chart).MinValue = (float)minimum;
                    }
                }
            }
        }
    }
}
