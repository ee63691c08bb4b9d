/*
 * Code-behind for the plant page: it loads production data, builds the charts and fills the
 * summary and weather labels. LoadDataMonth and LoadDataYear fetch output through
 * GetDataApiService, pad missing days or months with near-zero entries, and bind a Microcharts bar
 * chart plus total, yield and money labels. Touches on the inverter comparison bar chart select or
 * unselect a bar, recolor it and call LoadInverterPlot with that inverter's id. Helpers wrap
 * blocking API calls in Task.Run, break gaps in OxyPlot series, pick the log group or weather
 * entry nearest a time, and count failing strings in a device log.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using WebApi.Entities;
using Xamarin.Forms;
using OxyPlot.Series;
using OxyPlot;
using TouchTracking;
using SkiaSharp;
using WpfApplication1.GetDataApi;
using Microcharts;
using SkiaSharp.Views.Forms;
using testxamarin.Entities;
using Microcharts.Forms;
using Newtonsoft.Json;
using OxyPlot.Xamarin.Forms;
using OxyPlot.Axes;
using WpfApplication1.GetDataApi.Entities;


namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
		/// <summary>
		/// Handles touches on the inverter comparison chart. Pressed and Moved only record state in
		/// toadoPress and ismove. Released hit-tests the bar series with a 100-pixel tolerance and
		/// toggles the bar under the finger.
		/// </summary>
		void OnTouchEffectAction2(object sender, TouchActionEventArgs args)
        {
            Point pt = args.Location;

            // A chart with no model or axes has nothing to hit-test.
            if (chartSoSanhInverter.Model == null || chartSoSanhInverter.Model.Axes == null || chartSoSanhInverter.Model.Axes.Count == 0)
            {
                return;
            }
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    toadoPress = pt;
                    ismove = false;
                    break;
                case TouchActionType.Moved:
                    ismove = true;
                    break;

                case TouchActionType.Released:

                    // Series[0] is cast to BarSeries, and Axes[0] to a CategoryAxis whose
                    // ItemsSource is a List<int> of inverter ids indexed like the bars.
                    if (listview.ItemsSource == null) return;
                        (chartSoSanhInverter.Model.Series[0] as BarSeries).SelectionMode = OxyPlot.SelectionMode.Multiple;
                    chartSoSanhInverter.Model.SelectionColor = OxyColors.Orange;
                    var t = chartSoSanhInverter.Model.HitTest(new OxyPlot.HitTestArguments(new ScreenPoint(pt.X, pt.Y), 100));

                    if (t.Count() > 0)
                    {
                        // An already selected bar is unselected and gets back the default color
                        // #5E838D. LoadInverterPlot is still called with its id.
                        if (((chartSoSanhInverter.Model.Series[0] as BarSeries).GetSelectedItems()).Contains((int)t.First().Index))
                        {
                            listbarPdc[(int)t.First().Index].Color = OxyColor.Parse("#5E838D");
                            (chartSoSanhInverter.Model.Series[0] as BarSeries).UnselectItem((int)t.First().Index);
                            var item = ((List<int>)(((CategoryAxis)chartSoSanhInverter.Model.Axes[0]).ItemsSource))[(int)t.First().Index];
                            LoadInverterPlot(item);
                        }
                        else
                        {
                            // On the first selection, the shared oxyplot view switches to the
                            // inverter curve model and shows the unselect button.
                            if (oxyplot.Model != plotDoThiInverter)
                            {
                                btBoChon.IsVisible = true;
                                isrun = false;
                                oxyplot.Model = plotDoThiInverter;
                            }


                            (chartSoSanhInverter.Model.Series[0] as BarSeries).SelectItem((int)t.First().Index);
                            try
                            {
                                var item = ((List<int>)(((CategoryAxis)chartSoSanhInverter.Model.Axes[0]).ItemsSource))[(int)t.First().Index];
                                // The bar takes the inverter's own color from App.AlistColor. Any
                                // error in the id lookup or color conversion is swallowed, leaving
                                // the bar selected.
                                listbarPdc[(int)t.First().Index].Color = App.AlistColor[item].ToOxyColor();
                                LoadInverterPlot(item);
                            }
                            catch { }

                        }
                        // Redraws so the selection and color changes appear.
                        chartSoSanhInverter.Model.InvalidatePlot(true);

                    }
                    break;
            }
        }
        /// <summary>
        /// Clears the Skia canvas on every paint, so this surface always renders empty.
        /// </summary>
        private void OnCanvasViewPaintSurface2(object sender, SKPaintSurfaceEventArgs args)
        {
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();
        }
        /// <summary>
        /// Loads one month of daily output starting at the picked date, adds estimated irradiance,
        /// and fills the bar chart and summary labels.
        /// </summary>
        async void LoadDataMonth()
        {
            gridToday.IsVisible = false;
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;

            listsanluongngay = await GetDataApiService.GetProjectMonthSanLuongPlus(project.IdProjectString, new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), project.listSN);
            // An empty or failed result still draws a chart, made only of padded placeholder days.
            if (listsanluongngay == null || listsanluongngay.Count == 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                listsanluongngay = new List<ProjectSanLuongNgayThangModel>();
            }
            //ghi nhận bức xạ theo tháng
            int mont = 0;
            double bucxathang = 0;
            double tongbucxa = 0;
            // Irradiance is fetched once per distinct month in the data, in list order, and spread
            // evenly over that month's days. For example, 150 for a 30-day month gives 5 per day,
            // so 20 recorded days add 100 to tongbucxa. This runs before padding, so only days
            // with data count.
            for (int i = 0; i < listsanluongngay.Count; i++)
            {
                if (mont != listsanluongngay[i].Month)
                {
                    mont = listsanluongngay[i].Month;
                    bucxathang = await MakeRequestBucXaAsync(mont, (project.ViTri));
                    bucxathang /= DateTime.DaysInMonth(listsanluongngay[i].Year, listsanluongngay[i].Month);
                }
                tongbucxa += bucxathang;
            }
            // Each missing day from the picked date up to one month later gets a tiny nonzero
            // output, so every day has a bar.
            for (DateTime date = datepicker.Date; date < datepicker.Date.AddMonths(1); date = date.AddDays(1))
            {
                if (listsanluongngay.Where(p => p.Year == date.Date.Year && p.Month == date.Date.Month && p.Day == date.Date.Day).Count() == 0)
                {
                    var dv = new ProjectSanLuongNgayThangModel();
                    dv.SanLuong = 0.000001;
                    dv.Day = date.Day;
                    dv.Month = date.Month;
                    dv.Year = date.Year;
                    listsanluongngay.Add(dv);
                }
            }

            // The sort key orders by date. Month*31+Day peaks at 403 for Dec 31, below the 412 of
            // the next year's Jan 1, and a month's day 31 (31m+31) stays below the next month's
            // day 1 (31m+32).
            listsanluongngay = listsanluongngay.OrderBy(p => p.Year * 380 + p.Month * 31 + p.Day).ToList();
            gridToday.IsVisible = false;
            var entries = new BarChart()
            {
                Entries = listsanluongngay.Select(CreateEntry),
                BackgroundColor = SKColors.Transparent,
                Margin = 5,
                LabelTextSize = 25
            };
            chartView.Chart = entries;
            var sl = listsanluongngay.Sum(p => p.SanLuong);
            lbP.Text = Resx.AppResources.tongsl + " = " + sl.ToString("N0") + " kWh";
            // Specific yield is total kWh divided by installed capacity; the summed daily
            // irradiance is appended after "|BX:".
            lbTL.Text = Resx.AppResources.sohnangtong + " = " + (sl / project.CongXuatPin.Value).ToString("N1")+ "|BX:"+ tongbucxa.ToString("N1"); 
            // Money uses the per-kWh price held on the App instance.
            lbH.Text = Resx.AppResources.tien + " = " + (sl * (Xamarin.Forms.Application.Current as App).giadienEvn).ToString("N0") + " NVND";

            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            datepicker.IsEnabled = true;
        }
        /// <summary>
        /// Builds twelve monthly bars for the picked year by grouping the returned records by Month
        /// and summing SanLuong.
        /// </summary>
        async void LoadDataYear()
        {
			gridToday.IsVisible = false;
			chartView.IsVisible = true;
            oxyplot.IsVisible = false;
            var year = datepicker.Date.Year;
            // The busy indicator is cleared as soon as the request returns, before the chart is
            // built.
            var listsanluong = await GetDataApiService.GetProjectMonthSanLuongNam(project.IdProjectString, new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), project.listSN);
            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            datepicker.IsEnabled = true;
            if (listsanluong == null || listsanluong.Count == 0)
            {
                listsanluong = new List<ProjectSanLuongNgayThangModel>();
            }
            listsanluongthang = new List<ProjectSanLuongNgayThangModel>();
            var listlinq = listsanluong.GroupBy(p => p.Month).ToList();
            for (int i = 1; i <= 12; i++)
            {
                var x = listlinq.Where(p => p.Key == i);
                // A month with no records gets a near-zero placeholder dated the 1st, so all
                // twelve months appear.
                if (x.Count() == 0)
                {
                    var dv = new ProjectSanLuongNgayThangModel();
                    dv.SanLuong = 0.000001;
                    dv.Day = 1;
                    dv.Month = i;
                    dv.Year = year;
                    listsanluongthang.Add(dv);
                }
                else
                {
                    var sl = x.First().Sum(p => p.SanLuong);
                    var dv = new ProjectSanLuongNgayThangModel();
                    dv.SanLuong = sl;
                    dv.Day = 1;
                    dv.Month = i;
                    dv.Year = year;
                    listsanluongthang.Add(dv);
                }
            }
            gridToday.IsVisible = false;
            var entries = new BarChart()
            {
                Entries = listsanluongthang.Select(CreateEntryThang),
                BackgroundColor = SKColors.Transparent,
                Margin = 5,
                LabelTextSize = 25,

            };
            var sl1 = listsanluongthang.Sum(p => p.SanLuong);
            lbP.Text = Resx.AppResources.tongsl + " = " + sl1.ToString("N0") + " kWh";
            lbTL.Text = Resx.AppResources.sohnangtong + " = " + (sl1 / project.CongXuatPin.Value).ToString("N1");
            // Money here multiplies the yearly total by the fixed factor 1.978 instead of the App
            // price.
            lbH.Text = Resx.AppResources.tien + " = " + (sl1 * 1.978f).ToString("N0") + " NVND";

            chartView.Chart = entries;
        }
        /// <summary>
        /// Runs the blocking device-log request on the thread pool. A null result becomes an empty
        /// list, while an exception is logged and yields null, so callers must handle both.
        /// </summary>
        async Task<List<DeviceLog>> MakeRequestPageAsync(DateTime date, string idproject, int page, int numblock, List<string> listsn)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var dv = GetDataApiService.GetDeviceLog(date, idproject, page, numblock, listsn);
                    if (dv == null)
                    {
                        return new List<DeviceLog>();
                    }
                    return dv;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
                return null;
            });
        }

        /// <summary>
        /// Fetches monthly irradiance for a location off the UI thread. Any exception is logged and
        /// the value 4 is returned, so the month still counts.
        /// </summary>
        async Task<double> MakeRequestBucXaAsync(int mont, string vitri)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var dv = GetDataApiService.GetBucXa(vitri, mont);
                    return dv;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
                return 4;
            });
        }
        /// <summary>
        /// Fetches hourly weather for the picked date and project location; it returns null on any
        /// exception.
        /// </summary>
        async Task<List<Hourly>> MakeRequestWeatherAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    var dv = GetDataApiService.GetWeather(datepicker.Date, project.ViTri);
                    return dv;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
                return null;
            });
        }
        /// <summary>
        /// Completes the asynchronous response begun on webRequest.
        /// </summary>
        void FinishWebRequest(IAsyncResult result)
        {
            webRequest.EndGetResponse(result);
        }

        /// <summary>
        /// Builds a column chart of nine values, each Pdc divided by the matching Vdc for inputs 1
        /// to 9. The category index -1 lets OxyPlot place each column by its position.
        /// </summary>
        PlotModel GetBieuDo(DeviceLog dv)
        {
            var plan = new ColumnSeries();
            plan.Items.Add(new ColumnItem((double)(dv.Pdc1 / dv.Vdc1), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc2 / dv.Vdc2), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc3 / dv.Vdc3), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc4 / dv.Vdc4), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc5 / dv.Vdc5), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc6 / dv.Vdc6), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc7 / dv.Vdc7), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc8 / dv.Vdc8), -1));
            plan.Items.Add(new ColumnItem((double)(dv.Pdc9 / dv.Vdc9), -1));
            var model = new PlotModel();
            model.Series.Add(plan);
            return model;
        }
        /// <summary>
        /// Returns the log group nearest the hour value gio, a fractional hour of the day. It walks
        /// the groups in list order to the first item later than gio, then compares that item's
        /// distance with the previous group's first entry. For gio 10.0, an item at 10.05 and a
        /// previous group starting at 9.9 give 0.05 against 0.1, so the current group wins; ties
        /// also go to it.
        /// </summary>
        IGrouping<long?, DeviceLog> GetGroup(double gio)
        {
            for (int i = 0; i < listgroub.Count; i++)
            {
                foreach (var item in listgroub[i])
                {
                    if ((item.Datetime.Value.TimeOfDay.TotalHours - gio) > 0)
                    {
                        if (i == 0) return listgroub[i];
                        if ((item.Datetime.Value.TimeOfDay.TotalHours - gio) > (gio - listgroub[i - 1].First().Datetime.Value.TimeOfDay.TotalHours))
                        {
                            return listgroub[i - 1];
                        }
                        else
                        {
                            return listgroub[i];
                        }
                    }
                }
            }
            // No item is later than gio, so the last group is used.
            return listgroub[listgroub.Count - 1];
        }
        /// <summary>
        /// Where consecutive points are more than 0.25 apart on X (a quarter hour when X is hours),
        /// it inserts zero points at both ends of the gap so the area drops to the axis. Points at
        /// 8.0 and 8.5 gain (8.0,0) and (8.5,0) between them.
        /// </summary>
        void CheckListPoint(AreaSeries list)
        {
            if (list.Points == null || list.Points.Count < 1) return;
            for (int i = 0; i < list.Points.Count - 1; i++)
            {
                if (list.Points[i + 1].X - list.Points[i].X > 0.25)
                {
                    list.Points.Insert(i + 1, new DataPoint(list.Points[i].X, 0));
                    // After the first insert, index i+2 holds the original right-hand point, so
                    // this zero takes its X.
                    list.Points.Insert(i + 2, new DataPoint(list.Points[i + 2].X, 0));
                    // Together with the loop increment, this skips the two inserted points and
                    // resumes at the original right-hand point.
                    i += 2;
                }
            }
        }
        /// <summary>
        /// Same gap breaking as the AreaSeries overload, applied to a line series.
        /// </summary>
        void CheckListPoint(LineSeries list)
        {
            if (list.Points == null || list.Points.Count < 1) return;
            for (int i = 0; i < list.Points.Count - 1; i++)
            {
                if (list.Points[i + 1].X - list.Points[i].X > 0.25)
                {
                    list.Points.Insert(i + 1, new DataPoint(list.Points[i].X, 0));
                    list.Points.Insert(i + 2, new DataPoint(list.Points[i + 2].X, 0));
                    i += 2;
                }
            }
        }

        private async void btMap_Clicked(object sender, EventArgs e)
        {
            var page = new MapPage(project);
            await Navigation.PushAsync(page);
        }
        /// <summary>
        /// Sets StringLoi to the number of strings failing NguongLoi. It checks only between 9:00
        /// and 15:00, with Pac between 80000 and 98000, and only once per log, since StringLoi is
        /// set to 0 before counting.
        /// </summary>
        void CheckLoiStirng(DeviceLog dv)
        {
            if (dv.Datetime.Value.Hour < 9 || dv.Datetime.Value.TimeOfDay> new TimeSpan(15,0,0) || dv.Pac< 80000 || dv.Pac > 98000||dv.StringLoi.HasValue) return;
            if (dv.IS1 == null) return;
            dv.StringLoi = 0;
            for (int i = 1; i <= 12; i++)
            {
                // Input i pairs strings 2i-1 and 2i, so input 3 reads IS5, IS6, Vdc3 and Idc3.
                // Inputs with any null reading are skipped rather than counted.
                if (dv["Idc" + i.ToString()] == null) continue;
                if (dv["IS" + (2 * i - 1).ToString()] == null) continue;
                if (dv["IS" + (2 * i).ToString()]==null|| dv["Vdc" + i.ToString()]==null) continue;
                if (!NguongLoi((double)dv["IS" + (2 * i - 1).ToString()], (double)dv["IS" + (2 * i).ToString()], (double)dv["Vdc" + i.ToString()]))
                {
                    dv.StringLoi+= 1;
                }
            
            }

        }
        /// <summary>
        /// Shows the hourly weather entry whose dt (Unix seconds) is closest to time. The cast to
        /// DateTimeOffset applies the local offset when the DateTime kind is not UTC.
        /// </summary>
        void SetThoiTietGan(DateTime time)
        {
            if (listWeather != null && listWeather.Count > 0)
            {
                long epoch = ((DateTimeOffset)time).ToUnixTimeSeconds();
                // The search bound starts at the epoch value itself, and k starts at 0. The first
                // entry is shown if none lies closer than that bound.
                long s = epoch;
                int k = 0;
                for (int i = 0; i < listWeather.Count; i++)
                {
                    if (Math.Abs(listWeather[i].dt - epoch) < s)
                    {
                        k = i;
                        s = Math.Abs(listWeather[i].dt - epoch);
                    }
                }
                // The icon image is found by a "w" prefix plus the API icon code.
                imThoiTiet.Source = ImageSource.FromFile("w" + listWeather[k].weather[0].icon + ".png");
                lbMain.Text = listWeather[k].weather[0].main;
                lbDescription.Text = listWeather[k].weather[0].description;
                lbTemp.Text = listWeather[k].temp.ToString("F0") + "°C";
                lbCloud.Text = Resx.AppResources.may + " : " + listWeather[k].clouds.ToString() + "%";
                // The cloud bar's width request is set directly to the cloud percentage, 0 to 100.
                bvMayPercent.WidthRequest = listWeather[k].clouds;
                lbdew_point.Text = Resx.AppResources.diemsuong + " : " + listWeather[k].dew_point.ToString("F1") + "°C";
                lbWind.Text = Resx.AppResources.tocdogio + " : " + listWeather[k].wind_speed.ToString() + "m/s";
                lbhumidity.Text = Resx.AppResources.doam + " : " + listWeather[k].humidity.ToString() + "%";
            }
        }
    }



}
