/*
 * Shows a solar site's device charts and its current weather, all driven from the shared
 * device-log list listDevicelog. When a chart picker changes, each log's prepared chart models are
 * copied into the chart slot that picker controls, along with that view's two resource labels.
 * Grouped logs are patched so that an entry without usable readings takes the last valid values of
 * the same device from an earlier group and records how long ago those values date from. One
 * inverter's power curve can be toggled on or off the shared OxyPlot chart, and the weather panel
 * is filled from the last entry of an asynchronously fetched weather list.
 */
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using WebApi.Entities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// bieudochon picks the slot: 1 reads pickerBieudo and writes BieuDoChart, TenDo1 and
        /// TenCam1, while 2 reads pickerBieudo2 and writes the matching fields ending in 2. Any
        /// other bieudochon value leaves every entry unchanged. So does a picker index outside 0 to
        /// 8, such as -1 when nothing is selected. Each matched branch returns right after its
        /// loop, so only one view is applied per call.
        /// </summary>
        private void SetBieuDoIorV(int bieudochon)
        {
            if (bieudochon == 1)
            {
                // Index 0 is the current view with the dongthap labels. Indices 2, 3, 7 and 8
                // (voltage, power, max voltage, max power) set both labels to empty strings
                // instead.
                if (pickerBieudo.SelectedIndex == 0)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoIdc;
                        listDevicelog[i].TenDo1 = Resx.AppResources.dongthap20;
                        listDevicelog[i].TenCam1 = Resx.AppResources.dongthap15;
                    }
                    return;
                }
                if (pickerBieudo.SelectedIndex == 2)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoVdc;
                        listDevicelog[i].TenDo1 = "";
                        listDevicelog[i].TenCam1 = "";
                    }
                    return;
                }
                if (pickerBieudo.SelectedIndex == 3)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoPdc;
                        listDevicelog[i].TenDo1 = "";
                        listDevicelog[i].TenCam1 = "";
                    }
                    return;
                }
                // The indices are tested out of order (0, 2, 3, then 1), which has no effect
                // because each index can match only one branch.
                if (pickerBieudo.SelectedIndex == 1)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoLechDong;
                        listDevicelog[i].TenDo1 = Resx.AppResources.dongmppt20;
                        listDevicelog[i].TenCam1 = Resx.AppResources.dongmppt15;
                    }
                    return;
                }
                if (pickerBieudo.SelectedIndex == 4)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoLechDongSangChieu;
                        listDevicelog[i].TenDo1 = Resx.AppResources.dongmppt20;
                        listDevicelog[i].TenCam1 = Resx.AppResources.dongmppt15;
                    }
                    return;
                }
                if (pickerBieudo.SelectedIndex == 5)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoLechDongTrungBinh;
                        listDevicelog[i].TenDo1 = Resx.AppResources.donglechtb20;
                        listDevicelog[i].TenCam1 = Resx.AppResources.donglechtb15;
                    }
                    return;
                }
                if (pickerBieudo.SelectedIndex == 6)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoMaxI;
                        listDevicelog[i].TenDo1 = Resx.AppResources.donglechtb20;
                        listDevicelog[i].TenCam1 = Resx.AppResources.donglechtb15;
                    }
                    return;
                }
                if (pickerBieudo.SelectedIndex == 7)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoMaxV;
                        listDevicelog[i].TenDo1 = "";
                        listDevicelog[i].TenCam1 = "";
                    }
                    return;
                }
                if (pickerBieudo.SelectedIndex == 8)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart = listDevicelog[i].BieuDoMaxP;
                        listDevicelog[i].TenDo1 = "";
                        listDevicelog[i].TenCam1 = "";
                    }
                    return;
                }
            }
            else if (bieudochon == 2)
            {
                // The pickerBieudo2 branches below map indices 0 to 8 to the same chart models and
                // labels as the pickerBieudo branches above.
                if (pickerBieudo2.SelectedIndex == 0)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoIdc;
                        listDevicelog[i].TenDo2 = Resx.AppResources.dongthap20;
                        listDevicelog[i].TenCam2 = Resx.AppResources.dongthap15;
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 2)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoVdc;
                        listDevicelog[i].TenDo2 = "";
                        listDevicelog[i].TenCam2 = "";
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 3)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoPdc;
                        listDevicelog[i].TenDo2 = "";
                        listDevicelog[i].TenCam2 = "";
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 1)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoLechDong;
                        listDevicelog[i].TenDo2 = Resx.AppResources.dongmppt20;
                        listDevicelog[i].TenCam2 = Resx.AppResources.dongmppt15;
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 4)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoLechDongSangChieu;
                        listDevicelog[i].TenDo2 = Resx.AppResources.dongmppt20;
                        listDevicelog[i].TenCam2 = Resx.AppResources.dongmppt15;
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 5)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoLechDongTrungBinh;
                        listDevicelog[i].TenDo2 = Resx.AppResources.donglechtb20;
                        listDevicelog[i].TenCam2 = Resx.AppResources.donglechtb15;
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 6)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoMaxI;
                        listDevicelog[i].TenDo2 = Resx.AppResources.donglechtb20;
                        listDevicelog[i].TenCam2 = Resx.AppResources.donglechtb15;
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 7)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoMaxV;
                        listDevicelog[i].TenDo2 = "";
                        listDevicelog[i].TenCam2 = "";
                    }
                    return;
                }
                if (pickerBieudo2.SelectedIndex == 8)
                {
                    for (int i = 0; i < listDevicelog.Count; i++)
                    {
                        listDevicelog[i].BieuDoChart2 = listDevicelog[i].BieuDoMaxP;
                        listDevicelog[i].TenDo2 = "";
                        listDevicelog[i].TenCam2 = "";
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Returns null when listGroup is null or empty. Otherwise it fills in data for entries
        /// flagged as missing, modifying the DeviceLog objects reached through the groups.
        /// </summary>
        private List<IGrouping<long?, DeviceLog>> FixGroup(List<IGrouping<long?, DeviceLog>> listGroup)
        {
            if (listGroup != null && listGroup.Count > 0)
            {
                for (int a = 0; a < listGroup.Count(); a++)
                {
                    for (int b = 0; b <listgroub[a].Count(); b++)
                    {
                        // An entry counts as missing when Fault_code is 65535 or E_today has no
                        // value.
                        if (listgroub[a].ToList()[b].Fault_code == 65535 || !listgroub[a].ToList()[b].E_today.HasValue)
                        {
                            bool exist = false;
                            // Walks back through earlier groups, nearest first, and stops at the
                            // first entry of the same IdDevice that has valid data. That entry
                            // supplies SN, E_today and E_total.
                            for (var i = a - 1; i > 0; i--)
                            {
                                foreach (var c in listGroup[i])
                                {
                                    if (c.IdDevice == listgroub[a].ToList()[b].IdDevice)
                                    {
                                        if (c.Fault_code != 65535 && c.E_today.HasValue)
                                        {
                                            listgroub[a].ToList()[b].SN = c.SN;
                                            listgroub[a].ToList()[b].E_today = c.E_today;
                                            listgroub[a].ToList()[b].E_total = c.E_total;
                                            // The NumBlock gap divided by 60 gives minutes, which
                                            // then give hours and days. For example, a gap of 7200
                                            // gives 120 minutes and 2 hours.
                                            var miute = (listgroub[a].ToList()[b].NumBlock.Value - c.NumBlock.Value) / 60;
                                            var hour = miute / 60;
                                            var day = hour / 24;
                                            // The largest unit above zero wins: days, then hours,
                                            // then minutes. If minutes is not above zero,
                                            // ThoiGianTruoc is left as it was.
                                            if (day > 0)
                                            {
                                                listgroub[a].ToList()[b].ThoiGianTruoc = day.ToString() + "d " + Resx.AppResources.ago;
                                            }
                                            else
                                            {
                                                if (hour > 0)
                                                {
                                                    listgroub[a].ToList()[b].ThoiGianTruoc = hour.ToString() + "h " + Resx.AppResources.ago;
                                                }
                                                else
                                                {
                                                    if (miute > 0)
                                                    {
                                                        listgroub[a].ToList()[b].ThoiGianTruoc = miute.ToString() + "m " + Resx.AppResources.ago;
                                                    }
                                                }
                                            }
                                            exist = true;
                                            break;
                                        }
                                    }
                                }
                                if (exist)
                                {
                                    break;
                                }
                            }
                            // When no earlier valid entry is found, the age label is set to the
                            // fixed value "1d" followed by the ago text.
                            if(!exist)
                            {
                                listgroub[a].ToList()[b].ThoiGianTruoc = "1d " + Resx.AppResources.ago;
                            }
                        }
                    }
                }
                return listgroub;
            }
            return null;
        }
        /// <summary>
        /// Toggles one device's power line. If a series titled with iddevice already exists it is
        /// removed; otherwise a new series is built from listDevicelog. The chart is redrawn in
        /// both cases.
        /// </summary>
        private void LoadInverterPlot(int iddevice)
        {
            if (plotDoThiInverter.Series.Count > 0)
            {
                foreach (LineSeries item in plotDoThiInverter.Series)
                    if (item.Title == iddevice.ToString())
                    {
                        // Returning straight after Remove stops the foreach before it steps
                        // through a modified collection, which would throw.
                        plotDoThiInverter.Series.Remove(item);
                        oxyplot.Model.InvalidatePlot(true);
                        return;
                    }
            }
            // An iddevice of zero or less adds nothing and only redraws the chart.
            if (iddevice > 0)
            {
                LineSeries lineSeries = new LineSeries
                {
                    LineStyle = LineStyle.Solid,
                    Color = App.AlistColor[iddevice].ToOxyColor()
                };
                lineSeries.Title = iddevice.ToString();
                lineSeries.StrokeThickness = 2;
                lineSeries.BrokenLineThickness = 2;
                lineSeries.MarkerSize = 2;
                lineSeries.MarkerType = MarkerType.None;
                lineSeries.MarkerStroke = App.AlistColor[iddevice].ToOxyColor();
                lineSeries.MarkerFill = App.AlistColor[iddevice].ToOxyColor();
                lineSeries.MarkerStrokeThickness = 1;
                // The series title is set to the device id so that a later call with the same id
                // finds this series and removes it.
                var listpoint = listDevicelog.Where(p => p.IdDevice == iddevice).ToList();
                for (int i = 0; i < listpoint.Count; i++)
                {
                    // X is the hour of the day as a fraction, so a reading at 13:30 plots at 13.5,
                    // and Y is Pac. Both Datetime and Pac must have values, because .Value throws
                    // on a null nullable.
                    lineSeries.Points.Add(new DataPoint(listpoint[i].Datetime.Value.TimeOfDay.TotalHours, listpoint[i].Pac.Value));
                }

                CheckListPoint(lineSeries);
                oxyplot.Model.Series.Add(lineSeries);
            }
            oxyplot.Model.InvalidatePlot(true);
        }
        /// <summary>
        /// This method is async void, so callers cannot await it, and the UI updates run only after
        /// the request completes.
        /// </summary>
        private async void LoadWeather()
        {
            listWeather =await MakeRequestWeatherAsync();
            // The weather panel is hidden when the request returns null or an empty list.
            if (listWeather == null || listWeather.Count() == 0)
            {
                grWeather.IsVisible = false;
            }
            else
            {
                grWeather.IsVisible = true;
                // Every field shown comes from the last entry in the list. The icon code is turned
                // into a local image name of the form "w" + icon + ".png".
                imThoiTiet.Source = ImageSource.FromFile("w" + listWeather.Last().weather[0].icon + ".png");
                lbMain.Text = listWeather.Last().weather[0].main;
                lbDescription.Text = listWeather.Last().weather[0].description;
                // F0 rounds to a whole degree, so 28.6 is shown as "29°C". The dew point below
                // uses F1 and keeps one decimal place.
                lbTemp.Text = listWeather.Last().temp.ToString("F0") + "°C";
                lbCloud.Text = Resx.AppResources.may + " : " + listWeather.Last().clouds.ToString() + "%";
                // The bar's width request is set to the cloud percentage itself, so 75% cloud
                // cover gives a width of 75 units.
                bvMayPercent.WidthRequest = listWeather.Last().clouds;
                lbdew_point.Text = Resx.AppResources.diemsuong + " : " + listWeather.Last().dew_point.ToString("F1") + "°C";
                lbWind.Text = Resx.AppResources.tocdogio + " : " + listWeather.Last().wind_speed.ToString() + "m/s";
                lbhumidity.Text = Resx.AppResources.doam + " : " + listWeather.Last().humidity.ToString() + "%";
            }
        }
    }
}
