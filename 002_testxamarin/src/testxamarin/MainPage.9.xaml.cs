/*
 * Loads one day of inverter and meter records for the selected project into listDevicelog and
 * listmeter, either page by page or as a refresh of the current day, then turns them into the
 * dashboard. LoadData calls itself with the next page while pages come back full. A short page
 * marks the end: it then fetches the newest records, builds the per-inverter and comparison
 * charts, and adds the remaining series to the total plot. The islock flag is set while pages load
 * and cleared on the final page, which keeps page-0 refreshes from appending during a paged load.
 * Records are grouped by NumBlock, and each group gives one point on each power curve.
 */
using Microcharts;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using WebApi.Entities;
using testxamarin.CustomControl.Grid;
using Xamarin.Forms;
using OxyPlot.Xamarin.Forms;

namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Page 0 is a refresh that appends records newer than those already held. Page 1 and
        /// higher load the picked day page by page, and page 1 clears both lists first. The method
        /// rebuilds the plots and labels from the whole list after every call.
        /// </summary>
        private async void LoadData(int page)
        {
            DateTime demthoigian = DateTime.Now;
            int sodong = 0;
            // While isrun is false the method does nothing at all, not even hiding the busy
            // indicator.
            if (isrun == false) return;
            btBoChon.IsVisible = false;

            // A refresh (page 0) only makes sense for today. These three checks end it early when
            // the picked date is not today, or when today's data is loaded and the hour is after
            // 18 or before 4.
            if (listDevicelog != null && listDevicelog.Count > 0 && listDevicelog[0].Datetime.Value.Date == datepicker.Date && listDevicelog[0].Datetime.Value.Date != DateTime.Now.Date && page == 0)
            {
                return;
            }
            if (page == 0 && datepicker.Date != DateTime.Now.Date)
            {
                return;
            }
            if (listDevicelog != null && listDevicelog.Count > 0 && listDevicelog[0].Datetime.Value.Date == datepicker.Date && listDevicelog[0].Datetime.Value.Date == DateTime.Now.Date && (DateTime.Now.Hour > 18 || DateTime.Now.Hour < 4) && page == 0)
            {
                return;
            }

            // This branch reuses the held list when its first record is on the picked date and
            // belongs to the current project. Any other state falls through to the full reload
            // below.
            if (listDevicelog != null && listDevicelog.Count > 0 && listDevicelog.First().Datetime.Value.Date == datepicker.Date && listDevicelog[0].IdProject == project.IdProjectString)
            {
                List<DeviceLog> listDevicelogTemp = null;
                if (page == 0)
                {
                    // A refresh is dropped while a paged load holds islock. The check is repeated
                    // after the await because a paged load can start while the request is in
                    // flight, and its fresh list must not receive these records.
                    if (islock) return;
                    // Passes the highest NumBlock and the newest timestamp already held, together
                    // with the first record's device type, and appends whatever comes back.
                    listDevicelogTemp = await WpfApplication1.GetDataApi.GetDataApiService.GetDataHienHanh(project.IdProjectString, listDevicelog.Max(p => p.NumBlock.Value), project.listIdDevice, listDevicelog.Max(p => p.Datetime.Value), listDevicelog[0].TypeDevice.Value);

                    if (listDevicelogTemp != null && listDevicelogTemp.Count > 0 && !islock)
                    {
                        listDevicelog.AddRange(listDevicelogTemp);
                    }
                }
                else
                {
                    if (page == 1)
                    {
                        listDevicelog = new List<DeviceLog>();
                        listmeter = new List<DeviceLog>();
                    }
                    // islock stays set until the final page finishes building the charts.
                    islock = true;
                    listDevicelogTemp = await WpfApplication1.GetDataApi.GetDataApiService.GetDeviceLogBySNByte(new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), project.IdProjectString, page, numberrow, project.listIdDevice);
                    if (listDevicelogTemp != null && listDevicelogTemp.Count > 0)
                    {
                        // Records whose TypeDevice divided by 100000000 or by 10 equals 2 are also
                        // copied into listmeter, which feeds the grid-power series. Those same
                        // records remain in listDevicelog.
                        listmeter.AddRange(listDevicelogTemp.Where(p => p.TypeDevice / 100000000 == 2 || p.TypeDevice / 10 == 2));
                        // sodong is the size of this page. A value equal to numberrow means more
                        // pages may follow, and anything less marks the last page.
                        sodong = listDevicelogTemp.Count;
                        // Page records are appended only when their date matches the held data, or
                        // when the list is still empty (for example just after page 1 reset it).
                        if (listDevicelog.Count > 0 && listDevicelog.First().Datetime.Value.Date == listDevicelogTemp.First().Datetime.Value.Date)
                        {
                            listDevicelog.AddRange(listDevicelogTemp);
                        }
                        if (listDevicelog.Count == 0)
                        {
                            listDevicelog.AddRange(listDevicelogTemp);
                        }
                        // On a short page the newest records are pulled as well, using the same
                        // call as a refresh.
                        if (sodong < numberrow)
                        {
                            var listDevicelogTemp1 = await WpfApplication1.GetDataApi.GetDataApiService.GetDataHienHanh(project.IdProjectString, listDevicelog.Max(p => p.NumBlock.Value), project.listIdDevice, listDevicelog.Max(p => p.Datetime.Value), listDevicelog[0].TypeDevice.Value);
                            if (listDevicelogTemp1 != null && listDevicelogTemp1.Count > 0)
                            {
                                listDevicelog.AddRange(listDevicelogTemp1);
                            }
                        }
                    }
                    else
                    {
                        // An empty page also ends paging, so the newest records are pulled on top
                        // of what is held.
                        var listDevicelogTemp1 = await WpfApplication1.GetDataApi.GetDataApiService.GetDataHienHanh(project.IdProjectString, listDevicelog.Max(p => p.NumBlock.Value), project.listIdDevice, listDevicelog.Max(p => p.Datetime.Value), listDevicelog[0].TypeDevice.Value);
                        if (listDevicelogTemp1 != null && listDevicelogTemp1.Count > 0)
                        {
                            listDevicelog.AddRange(listDevicelogTemp1);
                        }
                    }
                }
            }
            else
            {
                // A full reload always asks for page 1, whatever page was passed. A full page here
                // leads to the follow-up call with page + 1, which then goes through the branch
                // above because the list now matches the picked date.
                islock = true;
                listDevicelog = await WpfApplication1.GetDataApi.GetDataApiService.GetDeviceLogBySNByte(new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), project.IdProjectString, 1, numberrow, project.listIdDevice);
                if (listDevicelog != null)
                {
                    listmeter = new List<DeviceLog>();
                    listmeter.AddRange(listDevicelog.Where(p => p.TypeDevice / 100000000 == 2 || p.TypeDevice / 10 == 2));
                    sodong = listDevicelog.Count;
                }
                if (sodong < numberrow && listDevicelog != null && listDevicelog.Count > 0)
                {
                    var temp = await WpfApplication1.GetDataApi.GetDataApiService.GetDataHienHanh(project.IdProjectString, listDevicelog.Max(p => p.NumBlock.Value), project.listIdDevice, listDevicelog.Max(p => p.Datetime.Value), listDevicelog[0].TypeDevice.Value);
                    if (temp != null && temp.Count > 0)
                    {
                        listDevicelog.AddRange(temp);
                    }
                }
            }
            if (listDevicelog != null && listDevicelog.Count > 0)
            {
                // The page fetch and the newest-records fetch can return the same record. Keeping
                // the first record per NumBlock and IdDevice pair removes such duplicates before
                // sorting by time.
                listDevicelog = listDevicelog.GroupBy(p => new { p.NumBlock, p.IdDevice }).Select(group => group.First()).ToList();
                listDevicelog = listDevicelog.OrderBy(p => p.Datetime).ToList();
                // Staleness is the time since the newest record. For example, 150 minutes gives
                // gio 2 and ngay 0, shown as "2h"; 3000 minutes gives gio 50 and ngay 2, shown as
                // "2d"; 25 minutes shows "25m". At 10 minutes or less the label is hidden.
                var timecapnhatgannhat = DateTime.Now - listDevicelog.Max(p => p.Datetime.Value);
                var lech = timecapnhatgannhat.TotalMinutes;
                if (lech > 10)
                {
                    lbDaCapNhaat.IsVisible = true;
                    var gio = (int)(lech / 60);
                    var ngay = gio / 24;
                    if (ngay > 0)
                    {
                        lbDaCapNhaat.Text = ngay.ToString() + "d " + testxamarin.Resx.AppResources.ago;   
                    }
                    else if (gio > 0)
                    {
                        lbDaCapNhaat.Text = gio.ToString() + "h  " + testxamarin.Resx.AppResources.ago;
                    }
                    else if (lech > 0)
                    {
                        lbDaCapNhaat.Text = lech.ToString("F0") + "m  " + testxamarin.Resx.AppResources.ago;
                    }
                }
                else
                {
                    lbDaCapNhaat.IsVisible = false;
                    lbDaCapNhaat.Text = "";
                }
            }

            var tongtg = (DateTime.Now - demthoigian).TotalMilliseconds;
            // With no data the busy indicator is cleared and the date picker re-enabled before
            // returning, so the user can pick another day.
            if (listDevicelog == null || listDevicelog.Count <= 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                return;
            }
            var timetb = DateTime.Now;
            // Per-record charts are cached on the record and built only when missing. Later pages
            // therefore only build charts for records they added. A record without TypeDevice
            // takes the first record's type.
            for (int i = 0; i < listDevicelog.Count; i++)
            {
                if (listDevicelog[i].TypeDevice == null) listDevicelog[i].TypeDevice = listDevicelog[0].TypeDevice;
                if (listDevicelog[i].BieuDoIdc == null) listDevicelog[i].BieuDoIdc = CreateBarchart(listDevicelog[i]);
                if (listDevicelog[i].BieuDoVdc == null) listDevicelog[i].BieuDoVdc = CreateBarchartVdc(listDevicelog[i]);
                if (listDevicelog[i].BieuDoPdc == null)
                    try { listDevicelog[i].BieuDoPdc = CreateBarchartPdc(listDevicelog[i]); }
                    catch { i++; }
            }
            tongtg = (DateTime.Now - demthoigian).TotalMilliseconds;
            // Each NumBlock group collects the records of all devices that share that block
            // number.
            listgroub = listDevicelog.GroupBy(p => p.NumBlock).ToList();

            listgroub = FixGroup(listgroub);

            // allPac and allEtoday hold the totals for the last group, and maxP is the largest
            // group total, used as the top of the power axis.
            double allPac = 0, allEtoday = 0, maxP = 0;
            // bd is the total power curve. ebd, ggbd and fbd are areas drawn over it whose heights
            // scale with counts of devices in the warning, fault and 0xffff fault-code states.
            var bd = new AreaSeries
            {
                Title = testxamarin.Resx.AppResources.ondinh,
                LineStyle = LineStyle.Solid,
                Color = OxyColor.Parse("#65858F"),
                Color2 = OxyColors.Transparent,
                Fill = OxyColor.Parse("#65858F"),
                StrokeThickness = 2,
                MarkerSize = 1,
                MarkerType = MarkerType.None,
                MarkerStroke = OxyColor.Parse("#65858F"),
                MarkerFill = OxyColor.Parse("#65858F"),
                MarkerStrokeThickness = 2
            };
            var ebd = new AreaSeries
            {
                Title = testxamarin.Resx.AppResources.canhbao,
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Orange,
                Color2 = OxyColors.Transparent,
                Fill = OxyColors.Orange,
                StrokeThickness = 2,
                MarkerSize = 1,
                MarkerType = MarkerType.None,
                MarkerStroke = OxyColors.Orange,
                MarkerFill = OxyColors.Orange,
                MarkerStrokeThickness = 2
            };
            var fbd = new AreaSeries
            {
                Title = testxamarin.Resx.AppResources.loimang,
                LineStyle = LineStyle.Solid,
                Color = OxyColors.DarkGray,
                Color2 = OxyColors.Transparent,
                Fill = OxyColors.DarkGray,
                StrokeThickness = 2,
                MarkerSize = 1,
                MarkerType = MarkerType.None,
                MarkerStroke = OxyColors.DarkGray,
                MarkerFill = OxyColors.DarkGray,
                MarkerStrokeThickness = 2
            };
            var ggbd = new AreaSeries
            {
                Title = testxamarin.Resx.AppResources.loitb,
                LineStyle = LineStyle.Solid,
                Color = OxyColors.Red,
                Color2 = OxyColors.Transparent,
                Fill = OxyColors.Red,
                StrokeThickness = 2,
                MarkerSize = 1,
                MarkerType = MarkerType.None,
                MarkerStroke = OxyColors.Red,
                MarkerFill = OxyColors.Red,
                MarkerStrokeThickness = 2
            };
            // xbd places plus markers only at groups that contain the selected serial with the
            // selected fault code.
            var xbd = new LineSeries
            {
                Title = testxamarin.Resx.AppResources.vitriloi,
                LineStyle = LineStyle.None,
                Color = OxyColors.Black,
                StrokeThickness = 1,
                MarkerSize = 2,
                MarkerType = MarkerType.Plus,
                MarkerStroke = OxyColors.Black,
                MarkerFill = OxyColors.Black,
                MarkerStrokeThickness = 1
            };
            // cgszsl plots meter IS14 values. tbszsl is derived from cgszsl plus the total curve.
            var cgszsl = new AreaSeries
            {
                Title = testxamarin.Resx.AppResources.congsuatluoi,
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromArgb(200, 100, 100, 100),
                Color2 = OxyColors.Transparent,
                Fill = OxyColor.FromArgb(200, 100, 100, 100),
                StrokeThickness = 2,
                MarkerSize = 1,
                MarkerType = MarkerType.None,
                MarkerStroke = OxyColors.Gray,
                MarkerFill = OxyColors.Gray,
                MarkerStrokeThickness = 2
            };
            var tbszsl = new AreaSeries
            {
                Title = testxamarin.Resx.AppResources.congsuatltieuthu,
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromArgb(100, 255, 50, 50),
                Color2 = OxyColors.Transparent,
                Fill = OxyColor.FromArgb(100, 255, 50, 50),
                StrokeThickness = 2,
                MarkerSize = 1,
                MarkerType = MarkerType.None,
                MarkerStroke = OxyColor.FromArgb(255, 255, 50, 50),
                MarkerFill = OxyColor.FromArgb(100, 255, 50, 50),
                MarkerStrokeThickness = 2
            };
            // minV is the bottom of the power axis. It starts at 0 and can only move below zero.
            double minV = 0;

            if (listmeter != null && listmeter.Count > 0)
            {
                for (int i = 0; i < listmeter.Count; i++)
                {
                    if (listmeter[i].IS17 < minV && listmeter[i].IS17 != null)
                    {
                        minV = listmeter[i].IS14.Value;
                    }
                    // X is the hour of day as a fraction, so 13:30 gives 13.5; the same mapping is
                    // used by every series.
                    cgszsl.Points.Add(new DataPoint(listmeter[i].Datetime.Value.TimeOfDay.TotalHours, listmeter[i].IS14.Value));
                }
                CheckListPoint(cgszsl);
            }
            if (listDevicelog != null && listDevicelog.Count > 0)
            {
                foreach (var item in listgroub)
                {
                    double allA = 0;
                    // Per group, den counts positive fault codes other than 0xffff, nen counts
                    // positive statuses other than 0xffff, xam counts fault code 0xffff, and dung
                    // counts devices with Pac above zero.
                    int den = 0; int xam = 0; int nen = 0; int dung = 0; int tbric = 0; var time = DateTime.Now;
                    bool islcc = false;
                    foreach (var itemlog in item)
                    {
                        // Non-meter records add Pac to the group total, while meter records add
                        // IS14 instead.
                        if (itemlog.TypeDevice / 100000000 != 2)
                        {
                            // time is overwritten by each non-meter record until one with positive
                            // Pac has been counted, so it ends up at the first producing record.
                            // If no record produces, it is the last non-meter record. If the group
                            // holds only meter records, time stays at the current time.
                            if (dung == 0)
                            {
                                time = itemlog.Datetime.Value;
                            }
                            allA = allA + itemlog.Pac.Value;
                            if (itemlog.Fault_code > 0 && itemlog.Fault_code != 0xffff)
                            {
                                den++;
                            }
                            if (itemlog.Status > 0 && itemlog.Status != 0xffff)
                            {
                                nen++;
                            }
                            if (itemlog.Pac > 0)
                            {
                                dung++;
                            }
                            if (itemlog.StringLoi > 0)
                            {
                                tbric = tbric + itemlog.StringLoi.Value;
                            }
                            if (itemlog.Fault_code == 0xffff)
                            {
                                xam++;
                            }
                            if (SNLuachon != null && itemlog.SN == SNLuachon && itemlog.Fault_code == FaultLuachon)
                            {
                                islcc = true;
                            }
                        }
                        else
                        {
                            allA = allA + itemlog.IS14.Value;
                        }
                    }
                    if (allA > maxP) maxP = allA;
                    if (den == 0)
                    {
                        ggbd.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, 0));
                    }
                    else
                    {
                        // The area height is the average power per producing device times the
                        // number of faulting devices. For example, allA 30000, dung 3 and den 1
                        // give 10000.
                        ggbd.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, (allA / dung) * den));
                    }
                    if (nen == 0)
                    {
                        ebd.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, 0));
                    }
                    else
                    {
                        ebd.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, (allA / dung) * nen));
                    }
                    if (xam == 0)
                    {
                        fbd.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, 0));
                    }
                    else
                    {
                        fbd.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, (allA / dung) * xam));
                    }
                    if (islcc)
                    {
                        // The marker sits at half the group total so it stays inside the area.
                        xbd.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, allA / 2));
                    }
                    var cdss = new DataPoint(time.TimeOfDay.TotalHours, (allA));
                    bd.Points.Add(cdss);
                }
                DateTime dt = DateTime.Now;
                dt = dt.Date;
                DateTime startOfData = dt.Subtract(TimeSpan.FromDays(1));
                string formatString = "H:mm";
                // Although the parameter is named milliseconds, the axis value is in hours. Only
                // the time of day is formatted, so 3 shows as "3:00" and 13.5 as "13:30".
                Func<double, string> add = (milliseconds) =>
                {
                    return startOfData.Add(TimeSpan.FromHours(milliseconds)).ToString(formatString);
                };
                plotDoThiTong = new PlotModel();
                // The time axis always spans the full day, 0 to 24 hours, with a label every 3
                // hours.
                plotDoThiTong.Axes.Add(new OxyPlot.Axes.LinearAxis
                {
                    LabelFormatter = add,
                    IsZoomEnabled = true,
                    Position = AxisPosition.Bottom,
                    Maximum = (24),
                    Minimum = 0,
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MajorStep = 3,
                    MinorTickSize = 4,
                    MajorTickSize = 10,
                    FontSize = 10,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    TextColor = OxyColors.Black
                });
                // The power axis runs from minV to the largest group total, with ten major steps.
                plotDoThiTong.Axes.Add(new OxyPlot.Axes.LinearAxis
                {
                    Position = AxisPosition.Left,
                    Maximum = maxP,
                    Minimum = minV,
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MajorStep = maxP / 10,
                    MinorTickSize = 4,
                    MajorTickSize = 7,
                    FontSize = 8,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    Key = "p"
                });
                plotDoThiTong.LegendTextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.LegendTitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.PlotAreaBorderColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.SubtitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.TextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.SelectionColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.TitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                // During paging only the total curve (and the fault markers, when a serial is
                // selected) is on the plot. The other series are added on the final page.
                plotDoThiTong.Series.Add(bd);
                if (SNLuachon != null)
                {
                    plotDoThiTong.Series.Add(xbd);
                }

                // A full page shows the partial plot right away and requests the next page.
                // Everything below that checks sodong < numberrow runs only on the last page.
                if (sodong >= numberrow)
                {
                    oxyplot.Model = plotDoThiTong;
                    LoadData(page + 1);
                }


                if (sodong < numberrow)
                {
                    LoadBieuDoLechDongSangChieu(listDevicelog);
                    LoadBieuDoLechDong(listDevicelog);
                    LoadBieuDoLechDongTrungBinh(listDevicelog);
                    LoadBieuDoMaxI(listDevicelog);
                    LoadBieuDoMaxV(listDevicelog);
                    LoadBieuDoMaxP(listDevicelog);

                    foreach (var item in listgroub)
                    {
                        int solanvuotngc = 0;
                        if (item.Count() > 5)
                        {
                            solanvuotngc++;
                        }
                        try
                        {
                            // All records in a group share the largest Idc, Vdc and Pdc chart
                            // maxima, so their bars use one scale. A maximum of exactly 0.0001 is
                            // replaced with 1. A record missing any chart throws, and the catch
                            // skips the rest of that group.
                            var maxi = item.Max(p => p.BieuDoIdc.MaxValue);
                            var maxv = item.Max(p => p.BieuDoVdc.MaxValue);
                            var maxp = item.Max(p => p.BieuDoPdc.MaxValue);
                            if (maxi == 0.0001) maxi = 1;
                            if (maxv == 0.0001) maxv = 1;
                            if (maxp == 0.0001) maxp = 1;
                            foreach (var itemlog in item)
                            {
                                itemlog.BieuDoIdc.MaxValue = maxi;
                                itemlog.BieuDoVdc.MaxValue = maxv;
                                itemlog.BieuDoPdc.MaxValue = maxp;
                            }
                        }
                        catch (Exception err) { }
                    }
                    CheckListPoint(bd);
                    CheckListPoint(ggbd);
                    CheckListPoint(ebd);
                }

                double allDCPac = 0.0;
                // The summary labels use only the last group. Pdc that is null is stored back as 0
                // before summing.
                List<DeviceLog> ofLastNumBlock = listgroub.LastOrDefault().ToList();
                for (int i = 0; i < ofLastNumBlock.Count(); i++)
                {
                    if (ofLastNumBlock[i].Pdc == null) ofLastNumBlock[i].Pdc = 0;
                    allDCPac += ofLastNumBlock[i].Pdc.Value;
                    allPac += ofLastNumBlock[i].Pac.Value;
                    allEtoday += ofLastNumBlock[i].E_today.Value;
                }

                // The kW labels divide watts by 1000 with no decimals, so 152340 shows as "152kW".
                lbPdc.Text = (allDCPac / 1000).ToString("F0") + "kW";
                lbPac.Text = (allPac / 1000).ToString("F0") + "kW";
                lbPower.Text = allPac.ToString("N0");
                lbToday.Text = allEtoday.ToString("N0");
                // Revenue is today's energy times project.SoInLoi, truncated to an int and
                // formatted as currency in the current culture.
                lbDoanhThu.Text = ((int)(allEtoday * project.SoInLoi)).ToString("C0");
                if (sodong < numberrow)
                {
                    SetBieuDoIorV(1);
                    SetBieuDoIorV(2);
                    // The device list shows the last group's records ordered by IdDevice.
                    listview.ItemsSource = listgroub[listgroub.Count - 1].OrderBy(p => p.IdDevice).ToList();
                    chartSoSanhInverter.Model = CreateBarchartPdc(ofLastNumBlock.OrderBy(p => p.IdDevice).ToList());
                }

                double doilechtuthu = 0;
                // Each grid point is paired with a total-curve point within 0.15 hours (9
                // minutes). An earlier or equal total point closer than the best later match wins
                // and ends the scan. Otherwise the nearest later point found is used. Consumption
                // is grid plus solar: a grid value of -2000 paired with a total of 5000 gives
                // 3000.
                if (listmeter != null && listmeter.Count > 0 && cgszsl != null && cgszsl.Points.Count > 0)
                {
                    for (int i = 0; i < cgszsl.Points.Count; i++)
                    {
                        var chisotuthu = -1;
                        var sobd = -1;
                        var lech = 0.15;
                        for (int j = 0; j < bd.Points.Count; j++)
                        {
                            if (cgszsl.Points[i].X < bd.Points[j].X)
                            {
                                if (bd.Points[j].X - cgszsl.Points[i].X < 0.15)
                                {
                                    chisotuthu = j;
                                    lech = bd.Points[j].X - cgszsl.Points[i].X;
                                }
                            }
                            if (cgszsl.Points[i].X >= bd.Points[j].X)
                            {
                                if (-bd.Points[j].X + cgszsl.Points[i].X < lech)
                                {
                                    chisotuthu = -1;
                                    sobd = j;
                                    break;
                                }
                            }
                        }
                        if (sobd > -1)
                        {
                            // doilechtuthu starts at 0 and keeps the lowest consumption sum, so it
                            // only changes when a sum is negative.
                            if (doilechtuthu > cgszsl.Points[i].Y + bd.Points[sobd].Y)
                            {
                                doilechtuthu = cgszsl.Points[i].Y + bd.Points[sobd].Y;
                            }
                            tbszsl.Points.Add(new DataPoint(cgszsl.Points[i].X, (cgszsl.Points[i].Y + bd.Points[sobd].Y)));
                        }
                        else if (chisotuthu > -1)
                        {
                            if (doilechtuthu > cgszsl.Points[i].Y + bd.Points[chisotuthu].Y)
                            {
                                doilechtuthu = cgszsl.Points[i].Y + bd.Points[chisotuthu].Y;
                            }
                            tbszsl.Points.Add(new DataPoint(cgszsl.Points[i].X, (cgszsl.Points[i].Y + bd.Points[chisotuthu].Y)));
                        }
                    }
                    CheckListPoint(tbszsl);
                }

                tongtg = (DateTime.Now - demthoigian).TotalMilliseconds;

                // The per-inverter plot gets the same time axis and a power axis up to the largest
                // single-record Pac, with ten major steps.
                plotDoThiInverter = new PlotModel();
                plotDoThiInverter.Axes.Add(new OxyPlot.Axes.LinearAxis
                {
                    LabelFormatter = add,
                    IsZoomEnabled = true,
                    Position = AxisPosition.Bottom,
                    Maximum = (24),
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MajorStep = 3,
                    Minimum = 0,
                    MinorTickSize = 4,
                    MajorTickSize = 10,
                    FontSize = 10,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    TextColor = OxyColors.Black
                });
                plotDoThiInverter.Axes.Add(new OxyPlot.Axes.LinearAxis
                {
                    Position = AxisPosition.Left,
                    Maximum = listDevicelog.Max(p => p.Pac.Value),
                    Minimum = 0,
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MajorStep = listDevicelog.Max(p => p.Pac.Value) / 10,
                    MinorTickSize = 4,
                    MajorTickSize = 7,
                    FontSize = 8,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    Key = "p"
                });
                plotDoThiInverter.LegendTextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiInverter.LegendTitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiInverter.PlotAreaBorderColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiInverter.SubtitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiInverter.TextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiInverter.SelectionColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiInverter.TitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiInverter.InvalidatePlot(true);

                // On the last page the busy indicator is cleared, the remaining series are added
                // over the total curve, and islock is released so refreshes can append again.
                if (sodong < numberrow)
                {
                    aBusy.IsRunning = false;
                    aBusy.IsVisible = false;
                    datepicker.IsEnabled = true;
                    plotDoThiTong.Series.Add(ebd);
                    plotDoThiTong.Series.Add(fbd);
                    plotDoThiTong.Series.Add(ggbd);
                    plotDoThiTong.Series.Add(cgszsl);
                    plotDoThiTong.Series.Add(tbszsl);
                    oxyplot.Model = plotDoThiTong;
                    islock = false;
                }
            }
        }
    }
}
