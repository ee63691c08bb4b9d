/*
 * Builds the month view: it fetches daily energy output for the month starting at the picked date,
 * fills days that have no record, and charts the days in date order. It also computes total
 * output, its money value and average sun hours per day, and then hides the busy indicator and
 * re-enables the date picker. Other helpers turn device, project and daily records into chart
 * bars, estimate expected sun hours from monthly irradiation, and regroup inverters under
 * per-project header rows with string-current statistics. LoadBucXa caches its per-location
 * results in listHBucXa after the first call and reuses them on later calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Microcharts;
using Color = Xamarin.Forms.Color;
using SkiaSharp;
using WpfApplication1.GetDataApi;

namespace testxamarin
{
    public partial class MyView : ContentPage
    {       
        private async void LoadDataMonth()
        {
            gridToday.IsVisible = false;
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;

            var listsanluong = await GetDataApiService.GetProjectMonthSanLuongIdUser(new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day));
            listsanluongngay = listsanluong;
            // On a null or empty result the busy indicator is cleared at once and an empty list is
            // used, so the chart still shows one bar per day.
            if (listsanluongngay == null || listsanluongngay.Count == 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                listsanluongngay = new List<WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel>();
            }

            // h counts the days in the span that had a real record, and it is the divisor for
            // average sun hours below.
            int h = 0;
            // The span runs from the picked date to the same day next month, so 15 Mar covers 15
            // Mar to 14 Apr, which is 31 days.
            for (DateTime l = datepicker.Date; l < datepicker.Date.AddMonths(1); l = l.AddDays(1))
            {
                if (listsanluongngay.Where(p => p.Year == l.Date.Year && p.Month == l.Date.Month && p.Day == l.Date.Day).Count() == 0)
                {
                    WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel x = new WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel();
                    // Each missing day gets a near-zero entry, so every day of the span has a bar
                    // and the day counts as empty.
                    x.SanLuong = 0.000001d;
                    x.Day = l.Day;
                    x.Month = l.Month;
                    x.Year = l.Year;
                    listsanluongngay.Add(x);
                }
                else
                    h++;
            }

            // The sort key keeps the days in calendar order across a year end, because 31 Dec
            // gives Y*380+403 and 1 Jan gives (Y+1)*380+32 = Y*380+412.
            listsanluongngay = listsanluongngay.OrderBy(p => p.Year * 380 + p.Month * 31 + p.Day).ToList();
            gridToday.IsVisible = false;  

            var chart = new BarChart();
            chart.Entries = listsanluongngay.Select(CreateEntry);
            chart.BackgroundColor = SKColors.Transparent;
            chart.Margin = 5;
            chart.LabelTextSize = 25;
            chartView.Chart = chart;

            double sanluong = listsanluongngay.Sum(p => p.SanLuong);
            double dientich = 0;
            // If lbSoDuAn does not parse as a number, dientich stays 0 and the sun-hours label is
            // left unchanged.
            double.TryParse(lbSoDuAn.Text, out dientich);

            lbP.Text = Resx.AppResources.tongsl + " = " + sanluong.ToString("N0") + " kWh";
            // The money value is total kWh times the app-wide price giadienEvn.
            lbH.Text = Resx.AppResources.tien + " = " + (sanluong * ((Application.Current) as App).giadienEvn).ToString("N0") + " NVND";
            if (dientich > 0)
            {
                // Average sun hours is total output divided by dientich, then by the days with
                // data: 3000 kWh, dientich 100 and h 30 give 1.0 h per day.
                lbTL.Text = Resx.AppResources.sohnangtb + " = " + ((sanluong / dientich) / h).ToString("N1") + "h/Ngày";
            }
            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            datepicker.IsEnabled = true;
        }
        private Microcharts.Entry CreateEntry(WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel ride)
        {
            string label = ride.Day.ToString();
            var color = SKColors.DarkCyan;
            var colortext = SKColors.DarkCyan.WithAlpha(200);

            return new Microcharts.Entry((float)ride.SanLuong)
            {
                ValueLabel = ride.SanLuong.ToString("F0"),
                TextColor = colortext,
                Label = label,
                Color = color.WithAlpha(250)
            };
        }
        /// <summary>
        /// The bar color shows the device state in priority order: gray when a code is 65535 or the
        /// reading is over 15 minutes old, then red for a fault, then orange for a nonzero status,
        /// and otherwise dark cyan.
        /// </summary>
        private Microcharts.Entry CreateEntry(WebApi.Entities.DataHienHanh ride)
        {
            string label = "■";
            var color = SKColors.DarkCyan;
            if (ride.Fault_Code == 65535 || ride.Status == 65535 || (DateTime.Now - ride.Datetime.Value).TotalMinutes > 15)
            {
                color = SKColors.DarkGray;
            }
            else if (ride.Fault_Code > 0)
            {
                color = SKColors.Red;
            }
            else if (ride.Status > 0)
            {
                color = SKColors.Orange;
            }
            var colortext = SKColor.Parse(ride.ColorID.ToHex());
            // A zero Pac is replaced with 0.1 in the passed object itself, and the bar is drawn in
            // thousandths, so a Pac of 2500 gives 2.5.
            if (ride.Pac == 0)
                ride.Pac = 0.1;
            return new Microcharts.Entry((float)ride.Pac.Value / 1000)
            {
                TextColor = colortext,
                Label = label,
                Color = color.WithAlpha(255)
            };
        }
        private Microcharts.Entry CreateEntryChiTiet(WpfApplication1.GetDataApi.ProjectSanLuongModel ride)
        {
            string label = "■";
            var color = SKColor.Parse(ride.ColorID.ToHex());
            var colortext = SKColor.Parse(ride.ColorID.ToHex());

            // A zero output is raised to 0.1 on the model itself before the bar is built.
            if (ride.SanLuong == 0)
                ride.SanLuong = 0.1d;
            return new Microcharts.Entry((float)ride.SanLuong)
            {
                TextColor = colortext,
                Label = label,
                Color = color.WithAlpha(185)
            };
        }    

        /// <summary>
        /// On the first call it estimates BucXaH per project and sets hnangKyVong; on later calls
        /// it only copies cached BucXaH values by matching ViTri.
        /// </summary>
        private async void LoadBucXa(ObservableCollection<WpfApplication1.GetDataApi.ProjectSanLuongModel> list)
        {
            if (list == null)
                return;
            if(!bucxadaload)
            {
                double sanluong = 0, congxuatpin = 0;

                listHBucXa = list;
                for (int i = 0; i < list.Count; i++)
                {
                    // A BucXaH of exactly 4 marks a value that has not been fetched, and only
                    // locations longer than 10 characters after trimming are looked up.
                    if (list[i].BucXaH == 4 && list[i].ViTri.Trim().Length > 10)
                    {
                        double bucxa = await MakeRequestBucXaAsync(list[i].ViTri, datepicker.Date.Month);
                        // The monthly irradiation total becomes a daily average by dividing it by
                        // the number of days in the picked month.
                        list[i].BucXaH = bucxa / DateTime.DaysInMonth(datepicker.Date.Year, datepicker.Date.Month);
                        // A fetched result that is exactly 4 is nudged up, so it no longer matches
                        // the not-fetched marker.
                        if (list[i].BucXaH == 4)
                            list[i].BucXaH = 4.0001;
                    }
                    sanluong += list[i].CongXuatPin.Value * list[i].BucXaH;
                    congxuatpin += list[i].CongXuatPin.Value;
                }
                if (sanluong > 0 && congxuatpin > 0)
                {
                    // The expected sun hours are weighted by capacity: 10 kW at 4.5 h and 30 kW at
                    // 5 h give (45+150)/40 = 4.875.
                    hnangKyVong = sanluong / congxuatpin;
                }

                bucxadaload = true;
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                    {
                        for (int j = 0; j < listHBucXa.Count; j++)
                        {
                            if (list[i].ViTri == listHBucXa[j].ViTri)
                            {
                                list[i].BucXaH = listHBucXa[j].BucXaH;
                                break;
                            }
                        }
                    }
           }
            
        }

        public void LoadMainPage(string idproject)
        {
            if (listview.ItemsSource != null)
            {
                // The alert is shown only once the list view has items.
                ShowAlert(idproject);


            }
        }
        private List<WebApi.Entities.DataHienHanh> LoadListInverter(List<WebApi.Entities.DataHienHanh> list, List<WpfApplication1.GetDataApi.ProjectSanLuongModel> listchitiet)
        {
            if (list != null && listchitiet !=null)
            {
                // Sorting on the joined project and device id keeps the devices of each project
                // next to each other.
                var listgroup = list.OrderBy(p => p.IdProjectString + p.IdDevice).ToList();
                string idproject = "";
                double dongmax = 0;
                WpfApplication1.GetDataApi.ProjectSanLuongModel item = null;
                for (int i = 0; i < listgroup.Count; i++)
                {
                    if (idproject != listgroup[i].IdProjectString)
                    {
                        idproject = listgroup[i].IdProjectString;
                        WebApi.Entities.DataHienHanh g = new WebApi.Entities.DataHienHanh();
                        // First throws if a project in list has no matching entry in listchitiet.
                        item = listchitiet.Where(p => p.IdProjectString == idproject).First();
                        g.TenDuAn = item.TenDuAn;
                        g.ColorID = item.ColorID;
                        g.IdProjectString = idproject;

                        // After the insert, index i holds the header row, and the next pass
                        // reaches the moved device row, which then takes the project color in the
                        // else branch.
                        listgroup.Insert(i, g);
                    }
                    else
                    if (item != null)
                        listgroup[i].ColorID = item.ColorID;

                    var sostring = 0;
                    double sum = 0, sum0 = 0;
                    // String currents are read as IS1 to IS24, stopping at the first null; the
                    // average uses only currents above 0.3, while the maximum uses every current.
                    for (int j = 1; j <= 24; j++)
                    {
                        if (listgroup[i]["IS" + j.ToString()] == null)
                            break;
                        sostring++;
                        if ((double)listgroup[i]["IS" + j.ToString()] > 0.3)
                        {
                            sum += (double)listgroup[i]["IS" + j.ToString()];
                            sum0++;
                        }

                        if ((double)listgroup[i]["IS" + j.ToString()] > dongmax)
                            dongmax = (double)listgroup[i]["IS" + j.ToString()];

                    }
                    // For IS1=5.2, IS2=0.1, IS3=6.0 and IS4 null, SoString is 3 and DongTrungBinh
                    // is (5.2+6.0)/2 = 5.6.
                    if (sum0 > 0)
                        listgroup[i].DongTrungBinh = sum / sum0;

                    listgroup[i].SoString = sostring;
                }
                // dongmax is the peak over every row of every project, and it is stored only on
                // the first row and on the App.
                if (listgroup != null && listgroup.Count > 0)
                {
                    listgroup[0].DongMax = dongmax;
                }
                (Application.Current as App).dongmax = dongmax;
                return listgroup;
            }
            else
                return null;
        }
    }
}
