/*
 * Drives one device page that switches between a line plot, a daily bar chart for a month and a
 * monthly bar chart for a year, and fills labels and a property list from a device log. Leaving
 * the date picker triggers the reload, and the current view mode in luachon picks the loader. Each
 * loader first disables the picker and shows the busy indicator, then re-enables them once its
 * data arrives. The month and year loaders fill every gap with tiny placeholder values so each day
 * or month gets a bar, then build Microcharts entries through the two entry factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using SkiaSharp;
using Xamarin.Forms;
using WpfApplication1.GetDataApi;
using WebApi.Entities;
using testxamarin.Resx;
using Entry = Microcharts.Entry;

namespace Bikr
{
    public partial class RidePage : ContentPage
    {
        private void Button_Clicked_2(object sender, EventArgs e)
        {
            // Restores the date remembered in ngaydachonhientai, so switching to this mode keeps
            // the last chosen day.
            if (ngaydachonhientai.HasValue)
            {
                datepicker.Date = ngaydachonhientai.Value;
            }
            datepicker.Format = "yyyy/MM/dd";
            // Mode 2 falls under the luachon <= 2 branch of datepicker_Unfocused, so the next date
            // change reloads the line plot.
            SetLuaChon(2);
            gridToday.IsVisible = false;
            chartView.IsVisible = false;
            oxyplot.IsVisible = true;

        }

        private async void LoadDataYear()
        {
            gridToday.IsVisible = false;
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;

            // Used only to stamp the Year of the points built below; the service call gets the
            // full picked date.
            int year = datepicker.Date.Year;
            List<string> listsn = new List<string>();
            listsn.Add(SN);
            List<ProjectSanLuongNgayThangModel> listdata = await GetDataApiService.GetProjectMonthSanLuongNam(IdProject, new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), listsn);
            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            // The busy indicator and picker are reset right after the await, even when no data
            // came back.
            datepicker.IsEnabled = true;

            if (listdata == null || listdata.Count == 0)
            {
                listdata = new List<ProjectSanLuongNgayThangModel>();
            }
            listsanluongthang = new List<ProjectSanLuongNgayThangModel>();

            // Groups the returned rows by month, so several rows in one month add up to one bar.
            List<IGrouping<int, ProjectSanLuongNgayThangModel>> listgroup = listdata.GroupBy(p => p.Month).ToList();
            for (int i = 1; i <= 12; i++)
            {
                var x = listgroup.Where(p => p.Key == i);
                // A month with no rows gets 0.000001 rather than 0, so its entry still has a
                // value; the F0 label shows it as "0".
                if (x.Count() == 0)
                {
                    ProjectSanLuongNgayThangModel point = new ProjectSanLuongNgayThangModel();
                    point.SanLuong = 0.000001;
                    // Day is not used for the chart, because CreateEntryMonth labels by Month.
                    point.Day = i;
                    point.Month = i;
                    point.Year = year;
                    listsanluongthang.Add(point);
                    continue;
                }

                // The sum of the month's rows; for example rows of 120.5 and 80 give a bar of
                // 200.5, labelled "201" by F0.
                double sanluong = x.First().Sum(p => p.SanLuong);
                ProjectSanLuongNgayThangModel point2 = new ProjectSanLuongNgayThangModel();
                point2.SanLuong = sanluong;
                point2.Day = 1;
                point2.Month = i;
                point2.Year = year;
                listsanluongthang.Add(point2);
            }

            gridToday.IsVisible = false;
            var chart = new BarChart();
            chart.Entries = listsanluongthang.Select(CreateEntryMonth);
            chart.BackgroundColor = SKColors.Transparent;
            chart.Margin = 5;
            chart.LabelTextSize = 25;
            chartView.Chart = chart;
        }

        private void LoadLoi(DeviceLog dv)
        {
            // The error and the status come from the same log, and each drives its own pair of
            // labels.
            BangMaLoi bangloi = dv.GetMaLoi();
            BangMaLoi bangstatus = dv.GetStatus();
            if (bangloi != null)
            {
                lbtenloi.IsVisible = true;
                lbnoidungloi.IsVisible = true;
                lbtenloi.Text = AppResources.ma+": " + bangloi.MaLoiTT + " | " + bangloi.TenLoiTT;
                lbnoidungloi.Text = bangloi.MoTa;
            }
            else
            {
                lbtenloi.IsVisible = false;
                lbnoidungloi.IsVisible = false;
            }


            if (bangstatus != null)
            {
                // A status code of 0 hides the status labels, just as a missing status does.
                if (bangstatus.MaLoiTT != 0)
                {
                    lbtenstatus.IsVisible = true;
                    lbnoidungstatus.IsVisible = true;
                    lbtenstatus.Text = AppResources.ma+": " + bangstatus.MaLoiTT + " | " + bangstatus.TenLoiTT;
                    lbnoidungstatus.Text = bangstatus.MoTa;
                }
                else
                {
                    lbtenstatus.IsVisible = false;
                    lbnoidungstatus.IsVisible = false;
                }
            }
            else
            {
                lbtenstatus.IsVisible = false;
                lbnoidungstatus.IsVisible = false;
            }
        }

        /// <summary>
        /// Breaks the line to zero across gaps in X wider than 0.25. For example, (0,5),(1,7)
        /// becomes (0,5),(0,0),(1,0),(1,7).
        /// </summary>
        private void CheckListPoint(OxyPlot.Series.LineSeries list)
        {
            if (list.Points == null || list.Points.Count < 1)
            {
                return;
            }
            for (int i = 0; i < list.Points.Count - 1; i++)
            {
                if (list.Points[i + 1].X - list.Points[i].X > 10.0 / 40)
                {
                    // After this insert the original next point sits at i + 2, so the second
                    // insert reads its X before pushing it to i + 3.
                    list.Points.Insert(i + 1, new OxyPlot.DataPoint(list.Points[i].X, 0));
                    list.Points.Insert(i + 2, new OxyPlot.DataPoint(list.Points[i + 2].X, 0));
                    // With the loop's own increment, i lands on the original next point, so the
                    // two inserted zeros are not checked again.
                    i += 2;
                }
            }
        }

        /// <summary>
        /// Same gap handling as the LineSeries overload, applied to an area series.
        /// </summary>
        private void CheckListPoint(OxyPlot.Series.AreaSeries list)
        {
            if (list.Points == null || list.Points.Count < 1)
            {
                return;
            }
            for (int i = 0; i < list.Points.Count - 1; i++)
            {
                if (list.Points[i + 1].X - list.Points[i].X > 10.0 / 40)
                {
                    list.Points.Insert(i + 1, new OxyPlot.DataPoint(list.Points[i].X, 0));
                    list.Points.Insert(i + 2, new OxyPlot.DataPoint(list.Points[i + 2].X, 0));
                    i += 2;
                }
            }
        }

        private void LoadContent(DeviceLog dv)
        {
            if (dv != null)
            {
                for (int i = 0; i < ListProperties.Length; i++)
                {
                    try
                    {
                        // The log is read by property name; a null value leaves the list item's
                        // earlier Value in place.
                        if (dv[ListProperties[i]] != null)
                        {
                            // First throws when no list item has this name; the empty catch then
                            // skips that property.
                            var item = listthuoctinh.Where(p => p.NamePro == ListProperties[i]).First();
                            // donvi holds units by the same index as ListProperties; properties
                            // past its end are shown without a unit.
                            if (i < donvi.Length)
                            {
                                item.Value = dv[ListProperties[i]].ToString() + " " + donvi[i];
                            }
                            else
                            {
                                item.Value = dv[ListProperties[i]].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Sorting descending on "True"/"False" plus Title puts checked items first,
                // because "True" sorts after "False"; each group then runs by title in descending
                // order.
                listthuoctinh = listthuoctinh.OrderByDescending(p => p.IsChecked.ToString() + p.Title).ToList();



                // Clearing ItemsSource first makes the list view rebind even though the same list
                // type is assigned again.
                listView.ItemsSource = null;
                listView.ItemsSource = listthuoctinh;
                // Scrolls to the top item only once per new update, and the flag is cleared so
                // later refreshes keep the scroll position.
                if (this.isNewCapNhat == true)
                {
                    listView.ScrollTo(this.listthuoctinh[0], ScrollToPosition.Center, true);
                    isNewCapNhat = false;
                }
            }
        }

        private async void LoadDataMonth()
        {
            if (listdvInverter == null || listdvInverter.Count == 0)
            {
                return;
            }
            // A serial number starting with '?' stops the load before any request is made.
            if (SN[0] == '?')
            {
                return;
            }
            List<string> listsn = new List<string>();
            listsn.Add(SN);

            gridToday.IsVisible = false;
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;
            listsanluongngay = await GetDataApiService.GetProjectMonthSanLuongPlus(IdProject, new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), listsn);
            // On an empty result the busy state is reset here, and the rest of the method then
            // builds an all-placeholder month.
            if (listsanluongngay == null || listsanluongngay.Count == 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                listsanluongngay = new List<ProjectSanLuongNgayThangModel>();
            }
            // Starts at the picked date, not at the first of its month. Picking the 15th covers
            // the 15th through the 14th of the next month.
            for (DateTime i = datepicker.Date; i < datepicker.Date.AddMonths(1); i = i.AddDays(1))
            {
                // Adds a 0.000001 placeholder only for days with no row, so days that have data
                // keep their values.
                if (listsanluongngay.Where(p => (p.Year == i.Date.Year && p.Month == i.Date.Month && p.Day == i.Date.Day)).Count() == 0)
                {
                    ProjectSanLuongNgayThangModel point = new ProjectSanLuongNgayThangModel();
                    point.SanLuong = 0.000001;
                    point.Day = i.Day;
                    point.Month = i.Month;
                    point.Year = i.Year;
                    listsanluongngay.Add(point);
                }

            }
            // The sort key orders the days of one month by Day. For example, month 3 day 2 gives
            // 93 + 2 = 95 on top of the year term, which comes before day 10 at 103.
            listsanluongngay = listsanluongngay.OrderBy(p => (p.Year * 380 + p.Month * 31 + p.Day)).ToList();

            gridToday.IsVisible = false;
            var chart = new BarChart();
            chart.Entries = listsanluongngay.Select(CreateEntry);
            chart.BackgroundColor = SKColors.Transparent;
            chart.Margin = 5;
            chart.LabelTextSize = 25;
            chartView.Chart = chart;
            double sanluong = listsanluongngay.Sum(p => p.SanLuong);

            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            datepicker.IsEnabled = true;
        }
        private Entry CreateEntryMonth(ProjectSanLuongNgayThangModel ride)
        {
            var topLabel = ride.Month.ToString();
            var baorColor = SKColors.DarkCyan;
            var topColor = SKColors.DarkCyan.WithAlpha(200);

            // The double is cast to float for Microcharts, while ValueLabel formats the original
            // double with no decimals.
            return new Entry((float)ride.SanLuong)
            {
                ValueLabel = ride.SanLuong.ToString("F0"),
                TextColor = topColor,
                Label = topLabel,
                Color = baorColor.WithAlpha(250)
            };
        }

        /// <summary>
        /// Same as CreateEntryMonth, but the bar is labelled with the day of the month.
        /// </summary>
        private Entry CreateEntry(ProjectSanLuongNgayThangModel ride)
        {
            var topLabel = ride.Day.ToString();
            var baorColor = SKColors.DarkCyan;
            var topColor = SKColors.DarkCyan.WithAlpha(200);

            return new Entry((float)ride.SanLuong)
            {
                ValueLabel = ride.SanLuong.ToString("F0"),
                TextColor = topColor,
                Label = topLabel,
                Color = baorColor.WithAlpha(250)
            };
        }

        private void datepicker_Unfocused(object sender, FocusEventArgs e)
        {
            aBusy.IsRunning = true;
            datepicker.IsEnabled = false;
            aBusy.IsVisible = true;

            // Modes up to 2 share the line plot, mode 3 is the month bars and mode 4 is the year
            // bars. Any other value leaves the busy indicator running and the picker disabled.
            if (luachon <= 2)
            {
                LoadInverterPlot(iddevice);
            }
            else if (luachon == 3)
            {
                LoadDataMonth();
            }
            else if (luachon == 4)
            {
                LoadDataYear();
            }
        }


    }
}
