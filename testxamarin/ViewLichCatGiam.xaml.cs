/*
 * Shows a page of output-curtailment schedules in two modes: today's list, or a history list with
 * statistics for the month starting at the date picker's date. The constructor builds the project
 * picker, with an "all" entry at index 0, then loads today's list. The two mode buttons call
 * SetLuaChon and then LoadData. LoadData fetches the list, caches it and calls Filter. Filter
 * narrows the list to the picked project and, in history mode, calls ThongKe, which sums hours and
 * lost energy and draws the per-day bar chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using WpfApplication1.GetDataApi;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using testxamarin.Resx;
namespace testxamarin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ViewLichCatGiam : ContentPage
    {
        /// <summary>
        /// Cached history result for the chosen month, sorted newest start first; Filter and
        /// ThongKe read it.
        /// </summary>
        List<LichCatGiam> listlichsu;
        /// <summary>
        /// Cached result for today; it keeps its previous value when a fetch fails.
        /// </summary>
        List<LichCatGiam> listlichhientai;
        /// <summary>
        /// Picker source; index 0 is the "all" entry with an empty IdProjectString, and the real
        /// projects follow it.
        /// </summary>
        List<ProjectSanLuongModel> Lissanluong;
        /// <summary>
        /// Current mode: 1 for today, 2 for history; set only through SetLuaChon.
        /// </summary>
        int luachon;
        public ViewLichCatGiam(ObservableCollection<ProjectSanLuongModel> lissanluong, int idproject = 0)
        {
            InitializeComponent();
            var tatca = new ProjectSanLuongModel() { TenDuAn = AppResources.tatca, IdProjectString = "" };
            // With a project id, the picker holds only "all" plus the matching projects, so index
            // 1 selects the first match.
            if (idproject > 0)
            {
                Lissanluong = lissanluong.Where(p => p.IdProject == idproject).ToList();
            }
            else
            {
                Lissanluong = lissanluong.ToList();
            }
            Lissanluong.Insert(0, tatca);
            pickerBieudo.ItemsSource = Lissanluong;
            if (idproject > 0)
            {
                pickerBieudo.SelectedIndex = 1;
            }
            else
            {
                pickerBieudo.SelectedIndex = 0;
            }


            // The mode must be set before LoadData, which branches on it; mode 1 fetches by the
            // current date, so setting dpDate afterwards does not affect this first load.
            SetLuaChon(1);

            LoadData();
            dpDate.Date = DateTime.Now.AddMonths(-1);
            grThongKe.IsVisible = false;

        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Index 0 is the "all" entry, which has no single project to open.
            if (pickerBieudo.SelectedIndex > 0)
            {
                MyPage page = new MyPage((ProjectSanLuongModel)pickerBieudo.SelectedItem);
                await Navigation.PushAsync(page);
            }
            else
            {
                await DisplayAlert("system Message", AppResources.chonduan, "Yes");
            }
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as LichCatGiam;
            if (item != null)
            {
                // Schedule ids are trimmed at the end before comparing. A schedule whose project
                // is not in the picker list, for example when the page was opened for one project,
                // opens nothing.
                var project = Lissanluong.Find(p => p.IdProjectString == item.IdProject.TrimEnd());
                if (project != null)
                {

                    MyPage page = new MyPage(project);

                    // Clearing the selection lets the same row be tapped again.
                    await Navigation.PushAsync(page);
                    ((ListView)sender).SelectedItem = null;
                }


            }
        }
        Microcharts.Entry CreateEntry(ProjectSanLuongNgayThangModel item)
        {
            var label = item.Day.ToString();
            var color = SkiaSharp.SKColors.DarkCyan;
            var colortext = SkiaSharp.SKColors.DarkCyan.WithAlpha(200);

            // Bar height is the day's lost energy; the value label is rounded to a whole number.
            return new Microcharts.Entry((float)item.SanLuong)
            {
                ValueLabel = item.SanLuong.ToString("F0"),
                TextColor = colortext,
                Label = label,

                Color = color.WithAlpha(250)

            };
        }

        void ThongKe(List<LichCatGiam> list)
        {
            List<ProjectSanLuongModel> projects;
            // With "all" picked, every picker entry is matched, including the "all" entry itself.
            if (pickerBieudo.SelectedIndex == 0)
            {
                projects = Lissanluong;
            }
            else
            {
                projects = Lissanluong.Where(p => p.IdProjectString == ((ProjectSanLuongModel)pickerBieudo.SelectedItem).IdProjectString).ToList();

            }
            if (list == null || projects == null || projects.Count == 0)
            {
                return;
            }
            // Indexed by day of month (1 to 31), so 32 slots are needed; slot 0 stays unused.
            var listdate = new double[32];
            double tongsohcat = 0;
            double congxuatcat = 0;
            for (int i = 0; i < projects.Count; i++)
            {
                for (int j = 0; j < list.Count; j++)
                {
                    if (projects[i].IdProjectString == list[j].IdProject.Trim())
                    {
                        // Every matched schedule adds its full duration to the total hours,
                        // whether or not it adds any lost energy.
                        var sohcatthemvao = (list[j].ThoiGianKetThuc.Value - list[j].ThoiGianBatDau.Value).TotalHours;
                        tongsohcat += sohcatthemvao;
                        if (list[j].status == null)
                        {
                            // With no status, the loss is measured against the project's inverter
                            // capacity: for 2 h, an inverter capacity of 50 and a MaxP of 30000
                            // (30 after dividing by 1000), the loss is 2 × (50 − 30) = 40.
                            var MaxP = list[j].MaxP / 1000;
                            if (MaxP < projects[i].CongXuatInverter && MaxP != null)
                            {
                                congxuatcat += sohcatthemvao * (projects[i].CongXuatInverter.Value - list[j].MaxP.Value / 1000);
                                // Each schedule's loss is booked to the day it starts, even if it
                                // runs past midnight.
                                listdate[list[j].ThoiGianBatDau.Value.Day] += (sohcatthemvao * (projects[i].CongXuatInverter.Value - list[j].MaxP.Value / 1000));
                            }

                        }
                        else
                        {
                            // With a status, the loss is measured against PhanTram instead, and
                            // both values are divided by 1000. Only cases where MaxP is below the
                            // reference add any loss.
                            if (list[j].MaxP < list[j].PhanTram)
                            {
                                congxuatcat += sohcatthemvao * (list[j].PhanTram.Value / 1000 - list[j].MaxP.Value / 1000);
                                listdate[list[j].ThoiGianBatDau.Value.Day] += (sohcatthemvao * (list[j].PhanTram.Value / 1000 - list[j].MaxP.Value / 1000));
                            }
                        }

                    }


                }


            }
            var ketqua = new List<ProjectSanLuongNgayThangModel>();
            DateTime chontime = dpDate.Date;
            // Builds one entry per day from the picked date up to, but not including, the same
            // date a month later.
            while (chontime < dpDate.Date.AddMonths(1))
            {
                ProjectSanLuongNgayThangModel point = new ProjectSanLuongNgayThangModel();
                if (listdate[chontime.Day] == 0)
                {
                    // Days with no loss get a tiny positive value instead of zero; the label still
                    // shows "0".
                    point.SanLuong = 0.000001d;
                }
                else
                {
                    point.SanLuong = listdate[chontime.Day];
                }
                point.Day = chontime.Day;
                point.Month = chontime.Month;
                point.Year = chontime.Year;
                ketqua.Add(point);
                chontime = chontime.AddDays(1);
            }

            // With no matched hours, the labels show zero and every bar of the chart is empty.
            {
                var congxuatpin = projects.Where(p => p.CongXuatPin != null).Sum(p => p.CongXuatPin.Value);
                lbDenNgay.Text = AppResources.denngay + dpDate.Date.AddMonths(1).ToString("dd/MM/yyyy");
                // Hours are lost energy divided by the summed CongXuatPin of the matched projects.
                // Average power is lost energy divided by total hours: 40 kWh over 2 h gives 20
                // kW.
                lbTongH.Text = ": " + (congxuatcat / congxuatpin).ToString("N1") + " h";
                lbCongSuatTB.Text = ": " + (tongsohcat > 0 ? congxuatcat / tongsohcat : 0).ToString("N1") + " kW";
                lbThatThoat.Text = ": " + (congxuatcat).ToString("N1") + " kWh";
                var barchart = new Microcharts.BarChart()
                {
                    BackgroundColor = SkiaSharp.SKColors.Transparent,
                    Margin = 5,
                    LabelTextSize = 25,
                    Entries = ketqua.Select(CreateEntry).ToList()

                };
                this.chart.Chart = barchart;
            }
        }
        /// <summary>
        /// Declared async void, so callers continue before the fetch completes.
        /// </summary>
        async void LoadData()
        {

            if (luachon == 2)
            {
                var list = await GetDataApiService.GetLichCatGiamListByDate(dpDate.Date, dpDate.Date.AddMonths(1));
                // A failed fetch returns before Filter runs, leaving the old list and statistics in
                // place; an empty month is shown as such.
                if (list == null)
                {
                    return;
                }

                list = list.OrderByDescending(p => p.ThoiGianBatDau).ToList();
                listlichsu = list;
                this.listview.ItemsSource = listlichsu;
                ThongKe(list);

            }
            else
            {


                var list = await GetDataApiService.GetLichCatGiamList(DateTime.Now.Date);
                if (list != null)
                {
                    // Rows are ordered by the red channel of ColorText, highest first, and rows of
                    // one color by start time, earliest first.
                    list = list.OrderByDescending(p => p.ColorText.R).ThenBy(p => p.ThoiGianBatDau).ToList();
                    listlichhientai = list;
                    this.listview.ItemsSource = listlichhientai;


                }
            }
            // In history mode, ThongKe runs once above and once more inside Filter, where the
            // picker's project is applied.
            Filter();

        }
        void SetLuaChon(int i)
        {
            // Both buttons are reset first so that only the chosen mode stays highlighted.
            bt1.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SemiDark"];
            bt2.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SemiDark"];
            luachon = i;
            if (i == 1)
            {
                grThongKe.IsVisible = false;
                bt1.BackgroundColor = Color.FromHex("#CAC9C9");
                return;
            }

            // Values other than 1 and 2 only reset the buttons and leave the statistics panel
            // unchanged.
            if (i == 2)
            {

                grThongKe.IsVisible = true;
                bt2.BackgroundColor = Color.FromHex("#CAC9C9");
            }
        }

        void Button_Clicked1(object sender, EventArgs e)
        {

            SetLuaChon(1);
            LoadData();
        }
        void Button_Clicked2(object sender, EventArgs e)
        {
            SetLuaChon(2);
            LoadData();
        }

        void Filter()
        {
            // The picker filter is applied to the cached lists, so changing projects needs no new
            // fetch.
            if (luachon == 1)
            {

                if (pickerBieudo.SelectedIndex == 0)
                {
                    this.listview.ItemsSource = listlichhientai;
                    return;
                }
                if (listlichhientai != null)
                {
                    this.listview.ItemsSource = listlichhientai.Where(p => p.project.IdProjectString == ((ProjectSanLuongModel)pickerBieudo.SelectedItem).IdProjectString);
                }
                else
                {
                    this.listview.ItemsSource = null;
                }


            }
            else
            {
                if (pickerBieudo.SelectedIndex == 0)
                {
                    this.listview.ItemsSource = listlichsu;
                }
                else
                {
                    if (listlichsu != null)
                    {
                        this.listview.ItemsSource = listlichsu.Where(p => p.project.IdProjectString == ((ProjectSanLuongModel)pickerBieudo.SelectedItem).IdProjectString);
                    }
                    else
                    {
                        this.listview.ItemsSource = null;
                    }

                }
                // Statistics always take the full history list; ThongKe does its own filtering by
                // the picked project.
                ThongKe(listlichsu);
            }
        }

        private void pickerBieudo2_Unfocused(object sender, FocusEventArgs e)
        {
            // A project change only re-filters the cached data.
            Filter();
        }

        private void dpDate_Unfocused(object sender, FocusEventArgs e)
        {
            // A date change fetches again, even in today's mode, where the date is not used.
            LoadData();
        }
    }
}
