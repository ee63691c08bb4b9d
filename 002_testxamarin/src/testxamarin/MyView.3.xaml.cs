/*
 * Code-behind for a page that switches among three views of plant output: day (1), month (2) and
 * inverter chart (3). SetLuaChon stores the mode in luachon, highlights its button and picks the
 * list source and row height, while the button handlers toggle gridToday, stValue, chartView and
 * oxyplot. Date changes reload through LoadData or LoadDataMonth depending on luachon, and the
 * month button keeps the picked day in ngaydachonhientai so that the day and chart buttons can put
 * it back. Tapping a row opens MainPage, and the toolbar item registers the device for
 * notifications tagged with the user's Id.
 */
using Bikr;
using Microcharts;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Entry = Microcharts.Entry;

namespace testxamarin
{
    public partial class MyView : ContentPage
    {
        public void onTabPressed(object componentIdentifier)
        {
            lastclick = DateTime.Now;
        }

        /// <summary>
        /// Each call moves a lighter stop 0.1 to the left across a horizontal gradient on bvNang,
        /// wrapping back to 1 once it drops below 0, so repeated calls animate the bar. For
        /// example, demmau 0.05 draws the stop at 0.05, then becomes -0.05 and is reset to 1. It
        /// does nothing until isrun is true, which listview_Refreshing sets.
        /// </summary>
        private void SetMauNang()
        {
            if (!isrun)
            {
                return;
            }
            var skylinearbg = new LinearGradientBrush();
            skylinearbg.StartPoint = new Point(0, 0);
            skylinearbg.EndPoint = new Point(1, 0);
            skylinearbg.GradientStops.Add(new GradientStop(SKColor.Parse("#E45E26").ToFormsColor(), 0));
            skylinearbg.GradientStops.Add(new GradientStop(SKColor.Parse("#E45E26").ToFormsColor(), 1));
            // The offset is read before the decrement below, so the current call draws at the old
            // demmau value.
            skylinearbg.GradientStops.Add(new GradientStop(SKColor.Parse("#FC821F").ToFormsColor(), demmau));
            demmau = demmau - 0.1f;
            if (demmau < 0f)
            {
                demmau = 1f;
            }
            bvNang.Background = skylinearbg;
        }

        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)

        {
        }

        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With no x given, the zoom centres on the axis midpoint in screen space: both ends are
        /// transformed, averaged, then mapped back to a data value. On a linear axis from 0 to 100
        /// this gives 50; on a log axis it gives the visual centre, not the arithmetic mean.
        /// </summary>
        public void ZoomAt(Axis axis, double factor, double x = double.NaN)
        {
            if (double.IsNaN(x))
            {
                var m = (axis.Transform(axis.ActualMaximum) + axis.Transform(axis.ActualMinimum)) * 0.5;
                x = axis.InverseTransform(m);
            }

            axis.ZoomAt(factor, x);
        }

        /// <summary>
        /// The chart value is Calories, and the label truncates it toward zero by the int cast, so
        /// 123.7 shows as "123".
        /// </summary>
        private Entry CreateEntry(Ride ride) => new Entry(ride.Calories)

        {
            ValueLabel = ((int)ride.Calories).ToString(),
            TextColor = SKColors.Black.WithAlpha(180),
            Label = "00",
            Color = SKColors.DarkCyan.WithAlpha(250),
        };

        private void chartView_Touch(object sender, SKTouchEventArgs e)
        {
            var aa = SKColors.White;
        }

        private void datepicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            LoadData(true);
        }

        /// <summary>
        /// Day view: puts back the day saved by the month button, because month view moved the
        /// picker to day 1. If the date changes, DatePicker raises DateSelected, which reloads
        /// through LoadData(true).
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (ngaydachonhientai.HasValue)
            {
                datepicker.Date = ngaydachonhientai.Value;
            }
            gridToday.IsVisible = true;
            stValue.IsVisible = false;
            oxyplot.IsVisible = false;
            SetLuaChon(1);
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            SetLuaChon(2);
            // The day is saved before the picker is snapped below, so the day and chart buttons
            // can restore it.
            ngaydachonhientai = datepicker.Date;
            // Snaps to the first of the month, so 17 March becomes 1 March for the month query.
            datepicker.Date = new DateTime(datepicker.Date.Year, datepicker.Date.Month, 1);
            gridToday.IsVisible = false;
            stValue.IsVisible = true;
            LoadDataMonth();
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;
        }

        private async void Button_Clicked3(object sender, EventArgs e)
        {
            // The fault page opens only when listHBucXa has entries.
            if (listHBucXa == null || listHBucXa.Count == 0) return;
            LoiPage page = new LoiPage(Bangloihientai, listHBucXa, null, null, -1);
            await Navigation.PushAsync(page);
        }
        private async void btMap_Clicked(object sender, EventArgs e)
        {
            MapPage page = new MapPage(listHBucXa);
            await Navigation.PushAsync(page);
        }
        private async void btTietGiam_Clicked(object sender, EventArgs e)
        {
            var page=new ViewLichCatGiam(listHBucXa, 0);
            await Navigation.PushAsync(page);
        }
        private async void btThietBi_Clicked(object sender, EventArgs e)
        {
            AssetManagerment page = new AssetManagerment(new ProjectSanLuongModel());
            await Navigation.PushAsync(page);
        }
        /// <summary>
        /// Chart view: restores the saved day, relabels the header from resources, clears lbTL and
        /// shows oxyplot in place of chartView.
        /// </summary>
        private void Button_Clicked_2(object sender, EventArgs e)
        {
            if (ngaydachonhientai.HasValue)
            {
                datepicker.Date = ngaydachonhientai.Value;
            }
            SetLuaChon(3);
            gridToday.IsVisible = false;
            lbP.Text = testxamarin.Resx.AppResources.bieudo;
            lbH.Text = testxamarin.Resx.AppResources.sanluongin;
            lbTL.Text = "";
            stValue.IsVisible = true;
            chartView.IsVisible = false;
            oxyplot.IsVisible = true;
        }

        private void chartView_SizeChanged(object sender, EventArgs e)
        {
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            // In modes 1 and 2 the rows are ProjectSanLuongModel. In mode 3 they are DataHienHanh,
            // so the matching project is looked up in loaddatahientai by IdProjectString before
            // MainPage opens with the picker date.
            if (luachon!=3)
            {
                var item = e.Item as ProjectSanLuongModel;
                if (item != null)
                {
                    MainPage page = new MainPage(item, datepicker.Date, null, null);
                    await Navigation.PushAsync(page);
                    ((ListView)sender).SelectedItem = null;
                }
            }
            else
            {
                var item = e.Item as DataHienHanh;
                var s = loaddatahientai.Where(p=>p.IdProjectString==item.IdProjectString).First();
                if (s != null)
                {
                    MainPage page = new MainPage(s, datepicker.Date, null, null);
                    await Navigation.PushAsync(page);
                    ((ListView)sender).SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// All four buttons are cleared first, so at most one stays highlighted. Row height resets
        /// to 140 on every call, and only mode 3 shrinks it to 11. Mode 3 does not assign
        /// ItemsSource here, and mode 4 only highlights btLoi. Any other value still sets luachon
        /// but leaves every button transparent.
        /// </summary>
        private void SetLuaChon(int i)
        {
            bt1.BackgroundColor = Xamarin.Forms.Color.Transparent;
            bt2.BackgroundColor = Xamarin.Forms.Color.Transparent;
            bt3.BackgroundColor = Xamarin.Forms.Color.Transparent;
            btLoi.BackgroundColor = Xamarin.Forms.Color.Transparent;
            luachon = i;
            listview.RowHeight = 140;
            if (i == 1)
            {
                listview.ItemsSource = loaddatahientai;
                bt1.BackgroundColor = Xamarin.Forms.Color.FromHex("#E7E8ED");
                scInverter.IsVisible = false;
            }
            if (i == 2)
            {
                listview.ItemsSource = loaddatahientai;
                bt2.BackgroundColor = Xamarin.Forms.Color.FromHex("#E7E8ED");
                scInverter.IsVisible = false;
            }
            if (i == 3)
            {
                listview.RowHeight = 11;
                SetButtonInverterChon(chonLoadInverer);
                bt3.BackgroundColor = Xamarin.Forms.Color.FromHex("#E7E8ED");
                scInverter.IsVisible = true;
            }
            if (i == 4)
            {
                btLoi.BackgroundColor = Xamarin.Forms.Color.FromHex("#E7E8ED");
                scInverter.IsVisible = false;
            }
        }

        private void listview_Refreshing(object sender, EventArgs e)
        {
            // Records the refresh time, reloads the day data, stops the pull spinner, then sets
            // isrun, which SetMauNang checks before it runs.
            datetimeDisappear = DateTime.Now;
            LoadData(true);
            listview.IsRefreshing = false;
            isrun = true;
        }

        /// <summary>
        /// Outside month mode, the total label turns grey when the picked date is not today and
        /// takes the theme's DarkBackgroundBrush when it is, then the day data reloads. In month
        /// mode only the month data reloads.
        /// </summary>
        private void datepicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (luachon!=2)
            {
                if (datepicker.Date!=DateTime.Now.Date)
                {
                    lbTongTien.BackgroundColor = Xamarin.Forms.Color.FromHex("#919091");
                }
                else
                {
                    lbTongTien.BackgroundColor = (Xamarin.Forms.Color)App.Current.Resources["DarkBackgroundBrush"];
                }
                LoadData(true);
            }
            if (luachon==2)
            {
                LoadDataMonth();
            }
        }

        private void ShowAlert(string message)
        {
            // DisplayAlert must run on the UI thread; the continuation rethrows the alert task's
            // exception if the task faulted.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.DisplayAlert("Solar", message, "OK").ContinueWith(task =>
                {
                    if (task.IsFaulted)
                        throw task.Exception;
                });
            });
        }



        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The only tag is the current user's Id, so notifications target that user.
            string[] tagsList = new string[] { GetDataApiService.GetUser().Id.ToString() };

            // The continuation runs after registration completes, not on the click itself. Success
            // overwrites the config file in LocalApplicationData with fixed text. Failure creates
            // the file with "0" or appends "0", so each failed attempt adds one character until a
            // success overwrites the file.
            _notificationRegistrationService.RegisterDeviceAsync(tagsList).ContinueWith(task =>
            {
                if (!task.IsFaulted)
                {
                    File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "config"), "111111");
                }
                else
                {
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "config");
                    if (!File.Exists(path))
                    {
                        File.WriteAllText(path, "0");
                    }
                    else
                    {
                        var s = File.ReadAllText(path);
                        s = s + "0";
                        File.WriteAllText(path, s);
                    }
                    
                }
            });
        }
    }
}
