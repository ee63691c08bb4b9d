/*
 * Code-behind for the plant page: it turns device readings into Microcharts bar entries, switches
 * between the day, month and year views, and opens detail pages for faults, curtailment and single
 * devices. Each view button records its mode with SetLuaChon and shows or hides gridToday,
 * stValue, chartView and oxyplot. When the date picker loses focus, it reloads whichever view that
 * mode names, and the day and month buttons share ngaydachonhientai so the other view can restore
 * the date. The save handler rebuilds inverter string settings from the rows bound to listview and
 * sends them with GetDataApiService.LuuCauHinh.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using WpfApplication1.GetDataApi;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Threading.Tasks;
using Microcharts.Forms;
using System.Collections.Generic;
using WebApi.Entities;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Security.Cryptography;
using Microcharts;
using Entry = Microcharts.Entry;

namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Adds one bar per non-null Idc1 to Idc12 value and skips null channels. The tile argument
        /// is the value divided by 100 and negated, so CreateBar's colour thresholds apply to the
        /// raw value. For example, an Idc3 of 18 gives -0.18 and a DarkOrange bar, while 25 gives
        /// -0.25 and a Red bar.
        /// </summary>
        private BarChart CreateBarchartLechDong(DeviceLog device)
        {
            var barchart = new BarChart();
            var entries = new List<Entry>();
            double maxValue = 0;
            if (device.Idc1 != null)
                entries.Add(CreateBar((double)device.Idc1, "M1", false, -(double)device.Idc1 / 100,true));
            if (device.Idc2 != null)
                entries.Add(CreateBar((double)device.Idc2, "M2", false, -(double)device.Idc2 / 100));
            if (device.Idc3 != null)
                entries.Add(CreateBar((double)device.Idc3, "M3", false, -(double)device.Idc3 / 100));
            if (device.Idc4 != null)
                entries.Add(CreateBar((double)device.Idc4, "M4", false, -(double)device.Idc4 / 100));
            if (device.Idc5 != null)
                entries.Add(CreateBar((double)device.Idc5, "M5", false, -(double)device.Idc5 / 100));
            if (device.Idc6 != null)
                entries.Add(CreateBar((double)device.Idc6, "M6", false, -(double)device.Idc6 / 100));
            if (device.Idc7 != null)
                entries.Add(CreateBar((double)device.Idc7, "M7", false, -(double)device.Idc7 / 100));
            if (device.Idc8 != null)
                entries.Add(CreateBar((double)device.Idc8, "m8", false, -(double)device.Idc8 / 100));
            if (device.Idc9 != null)
                entries.Add(CreateBar((double)device.Idc9, "M9", false, -(double)device.Idc9 / 100));
            if (device.Idc10 != null)
                entries.Add(CreateBar((double)device.Idc10, "M10", false, -(double)device.Idc10 / 100));
            if (device.Idc11 != null)
                entries.Add(CreateBar((double)device.Idc11, "M11", false, -(double)device.Idc11 / 100));
            if (device.Idc12 != null)
                entries.Add(CreateBar((double)device.Idc12, "M12", false, -(double)device.Idc12 / 100));
            // The largest Idc value, with nulls counted as 0, becomes the chart's top so every bar
            // scales against the highest reading.
            if ((device.Idc1 ?? 0) > maxValue) maxValue = (device.Idc1 ?? 0);

            if ((device.Idc2 ?? 0) > maxValue) maxValue = (device.Idc2 ?? 0);

            if ((device.Idc3 ?? 0) > maxValue) maxValue = (device.Idc3 ?? 0);

            if ((device.Idc4 ?? 0) > maxValue) maxValue = (device.Idc4 ?? 0);

            if ((device.Idc5 ?? 0) > maxValue) maxValue = (device.Idc5 ?? 0);

            if ((device.Idc6 ?? 0) > maxValue) maxValue = (device.Idc6 ?? 0);

            if ((device.Idc7 ?? 0) > maxValue) maxValue = (device.Idc7 ?? 0);

            if ((device.Idc8 ?? 0) > maxValue) maxValue = (device.Idc8 ?? 0);

            if ((device.Idc9 ?? 0) > maxValue) maxValue = (device.Idc9 ?? 0);

            if ((device.Idc10 ?? 0) > maxValue) maxValue = (device.Idc10 ?? 0);

            if ((device.Idc11 ?? 0) > maxValue) maxValue = (device.Idc11 ?? 0);

            if ((device.Idc12 ?? 0) > maxValue) maxValue = (device.Idc12 ?? 0);
            barchart.Entries = entries;
            barchart.BackgroundColor = SKColor.Parse("#FAF9F9");
            barchart.Margin = 5;
            // MaxValue is set on the chart only when at least one reading is positive; otherwise
            // the chart keeps its own default scale.
            if (maxValue > 0)
                barchart.MaxValue = (float)maxValue;
            else
                maxValue = 1;
            barchart.LabelTextSize = 25;
            return barchart;
        }
        /// <summary>
        /// Builds bars for IS1 to IS24, read through DeviceLog's string indexer, in two passes. The
        /// first pass averages only the positive values. The second pass draws every non-null value
        /// and colours it by its relative deviation from that average. For readings of 10, 10 and 7
        /// the average is 9, so 7 gives (7 - 9) / 9 ≈ -0.22 and is Red, while 10 gives +0.11 and
        /// stays MediumSeaGreen.
        /// </summary>
        private BarChart CreateBarchartMaxI(DeviceLog device)
        {
            var barchart = new BarChart();
            var entries = new List<Entry>();
            double maxValue = 0;
            double tong = 0;
            double dem = 0;
            for (int i = 1; i <= 24; i++)
            {
                // Zero and negative readings are left out of the sum and the count here, but they
                // still get a bar in the second loop.
                if (device["IS" + i] != null)
                {
                    if ((((double?)device["IS" + i]) ?? 0) > 0)
                    {
                        tong += (double)device["IS" + i];
                        dem++;
                    }
                }
            }
            var trungbinh = tong / dem;
            for (int i = 1; i <= 24; i++)
            {
                if (device["IS" + i] != null)
                {
                    entries.Add(CreateBar((double)device["IS" + i], $"I{i}", true, (((double)device["IS" + i] - trungbinh) / trungbinh),true));

                    if ((double)device["IS" + i] > maxValue) maxValue = (double)device["IS" + i];
                }
            }
            barchart.Entries = entries;
            barchart.BackgroundColor = SKColor.Parse("#FAF9F9");
            barchart.Margin = 5;
            if (maxValue > 0)
                barchart.MaxValue = (float)maxValue;
            else
                maxValue = 1;
            barchart.LabelTextSize = 25;
            return barchart;
        }

        /// <summary>
        /// Reads ISA positions 0 to 23, so ISA must hold at least 24 elements. Bars are labelled by
        /// their zero-based index. This two-argument call binds to the CreateBar overload that
        /// colours by the value itself.
        /// </summary>
        private BarChart CreateBarchartLechDongTrungBinh(DeviceLog device)
        {
            var barchart = new BarChart();
            var entries = new List<Entry>();
            double maxValue = 0;

            for (int i = 0; i < 24; i++)
            {
                if ((device.ISA[i]) != null)
                {
                    entries.Add(CreateBar((double)(device.ISA[i] ?? 0), $"{i}"));

                    if ((double)(device.ISA[i] ?? 0) > maxValue) maxValue = (double)(device.ISA[i] ?? 0);
                }
            }
            barchart.Entries = entries;
            barchart.BackgroundColor = SKColor.Parse("#FAF9F9");
            barchart.Margin = 5;
            if (maxValue > 0)
                barchart.MaxValue = (float)maxValue;
            else
                maxValue = 1;
            barchart.LabelTextSize = 25;
            return barchart;
        }
        /// <summary>
        /// Colours the bar by the value itself. The checks run from mild to severe, so the last
        /// match wins: -18 first turns Gray, then DarkOrange, and -25 ends Red.
        /// </summary>
        private Entry CreateBar(double dou, string lb)
        {
            // A zero is nudged to 0.0001. Its label still reads 0.0, and the value fails every
            // negative check, so the bar stays DarkSeaGreen.
            if (dou == 0)
            {
                dou = 0.0001;
            }
            var color = SKColors.DarkSeaGreen;
            if (dou < 0)
            {
                color = SKColors.Gray;
            }
            if (dou < -15)
            {
                color = SKColors.DarkOrange;
            }
            if (dou < -20)
            {
                color = SKColors.Red;
            }
            var stt = lb;
            var colortext = SKColors.Black.WithAlpha(205);
            return new Entry((float)dou)
            {
                TextColor = colortext,
                Label = stt,
                Color = color.WithAlpha(250),
                ValueLabel = dou.ToString("F1")
            };
        }
        /// <summary>
        /// Colours by the tile ratio rather than the value. C# overload resolution sends
        /// two-argument calls to the overload above, because it prefers a candidate that needs no
        /// default arguments. A tile below -0.15 gives DarkOrange and one below -0.2 gives Red, and
        /// either overrides the green base colour.
        /// </summary>
        private Entry CreateBar(double dou, string lb, bool chan = false, double tile = 0,bool colorchu=true)
        {
            if (dou == 0)
            {
                dou = 0.0001;
            }
            var color = SKColors.DarkSeaGreen;
            if (chan)
            {
                color = SKColors.MediumSeaGreen;
            }
            if (tile < -0.15)
            {
                color = SKColors.DarkOrange;
            }
            if (tile < -0.2)
            {
                color = SKColors.Red;
            }
            var stt = lb;
            var colortext = SKColors.Black.WithAlpha(205);
            // Every call in this file passes true or leaves the default, so the text stays
            // semi-opaque black in those calls.
            if (!colorchu) colortext = SKColors.Red;
            return new Entry((float)dou)
            {
                TextColor = colortext,
                Label = stt,
                Color = color.WithAlpha(250),
                ValueLabel = dou.ToString("F1")
            };
        }
        /// <summary>
        /// Makes a daily production entry labelled with the day number, and its value label is
        /// rounded to a whole number by the F0 format.
        /// </summary>
        private Entry CreateEntry(ProjectSanLuongNgayThangModel ride)
        {
            var stt = ride.Day.ToString();

            var color = SKColors.DarkCyan;
            var colortext = SKColors.DarkCyan.WithAlpha(200);
            return new Entry((float)ride.SanLuong)
            {
                ValueLabel = ride.SanLuong.ToString("F0"),
                TextColor = colortext,
                Label = stt,
                Color = color.WithAlpha(250)
            };
        }
        /// <summary>
        /// Same as CreateEntry, but the label is the month number, for monthly totals.
        /// </summary>
        private Entry CreateEntryThang(ProjectSanLuongNgayThangModel ride)
        {
            var stt = ride.Month.ToString();

            var color = SKColors.DarkCyan;
            var colortext = SKColors.DarkCyan.WithAlpha(200);
            return new Entry((float)ride.SanLuong)
            {
                ValueLabel = ride.SanLuong.ToString("F0"),
                TextColor = colortext,
                Label = stt,
                Color = color.WithAlpha(250)
            };
        }
        private async void btTietGiam_Clicked(object sender, EventArgs e)
        {
            // The curtailment page gets a one-item collection holding the current project.
            // IdProject.Value throws InvalidOperationException if IdProject is null.
            var my = new ViewLichCatGiam(new ObservableCollection<ProjectSanLuongModel> { project }, project.IdProject.Value);
            await Navigation.PushAsync(my);
        }
        private void chartView_Touch(object sender, SKTouchEventArgs e)
        {
            var d = SKColors.White;
        }

        private void datepicker_DateSelected(object sender, DateChangedEventArgs e)
        {

        }
        /// <summary>
        /// Day view: the picked date is saved in ngaydachonhientai before the picker resets to
        /// today, so Button_Clicked_2 can put it back later.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            ngaydachonhientai = datepicker.Date;
            datepicker.Date = DateTime.Now.Date;
            datepicker.Format = "yyyy/MM/dd";
            SetLuaChon(1);
            gridToday.IsVisible = true;
            oxyplot.IsVisible = false;
            stValue.IsVisible = false;

        }

        /// <summary>
        /// Builds the fault list only when the picker shows today's date; for any other date
        /// LoiPage receives an empty list. Only the last group in listgroub is scanned. A positive
        /// Fault_code takes priority and gives a Type 2 entry from GetMaLoi. Otherwise a positive
        /// Status gives a Type 1 entry from GetStatus. Devices with neither are skipped.
        /// </summary>
        private async void bt5_Clicked(object sender, EventArgs e)
        {
            List<BangMaLoi> listc = new List<BangMaLoi>();
            if (datepicker.Date == DateTime.Now.Date)
            {
                if (listgroub != null && listgroub.Count > 0)
                {
                    foreach (var devicetuhientai in listgroub.Last())
                    {
                        if (devicetuhientai.Fault_code > 0)
                        {
                            BangMaLoi maloi = devicetuhientai.GetMaLoi();
                            maloi.TenDuAn = project.TenDuAn;
                            maloi.Type = 2;
                            // Datetime.Value throws if a device with a fault or status has a null
                            // Datetime.
                            maloi.Datetime = devicetuhientai.Datetime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                            maloi.SN = devicetuhientai.SN;
                            maloi.project = project;
                            listc.Add(maloi);
                        }
                        else if (devicetuhientai.Status > 0)
                        {
                            BangMaLoi maloi = devicetuhientai.GetStatus();
                            maloi.TenDuAn = project.TenDuAn;
                            maloi.project = project;
                            maloi.Type = 1;
                            maloi.Datetime = devicetuhientai.Datetime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                            maloi.SN = devicetuhientai.SN;
                            listc.Add(maloi);
                        }
                    }
                }
            }
            LoiPage my = new LoiPage(listc,null,project.IdProjectString,project.TenDuAn,-1);
            await Navigation.PushAsync(my);
        }

        /// <summary>
        /// Month view: the picker snaps to day 1 of its month, so a picked 17th becomes the 1st.
        /// SetLuaChon(3) runs before loading, so a later picker unfocus also reloads the month
        /// view.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            ngaydachonhientai = datepicker.Date;
            datepicker.Date = new DateTime(datepicker.Date.Year, datepicker.Date.Month, 1);
            SetLuaChon(3);
            gridToday.IsVisible = false;
            datepicker.Format = "yyyy/MM/dd";
            stValue.IsVisible = true;
            LoadDataMonth();
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;
        }

        private void Button_Clicked_2(object sender, EventArgs e)
        {
            // Restores the date saved by the day or month button, if one was saved. This handler
            // loads nothing itself; data reloads through datepicker_Unfocused.
            if (ngaydachonhientai.HasValue) datepicker.Date = ngaydachonhientai.Value;
            datepicker.Format = "yyyy/MM/dd";
            SetLuaChon(2);
            gridToday.IsVisible = false;
            stValue.IsVisible = true;
            lbTL.Text = "";
            chartView.IsVisible = false;
            oxyplot.IsVisible = true;
        }

        /// <summary>
        /// Year view: the date is kept as it is, but the yyyy format makes the picker show only the
        /// year.
        /// </summary>
        private void bt4_Clicked(object sender, EventArgs e)
        {
            SetLuaChon(4);
            gridToday.IsVisible = false;
            datepicker.Format = "yyyy";
            stValue.IsVisible = true;
            LoadDataYear();
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;
        }

        private void chartView_SizeChanged(object sender, EventArgs e)
        {
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is DeviceLog device)
            {
                // Opens the device detail page, passing the TypeDevice quotient, the fault and
                // status entries and the device timestamp. The list selection is cleared once the
                // push completes, so the row loses its highlight.
                await Navigation.PushAsync(new Bikr.RidePage(device.TypeDevice.Value / 100000000, device.IdDevice.Value, device.GetMaLoi(), device.GetStatus(), project.TenDuAn, project.IdProjectString, device.SN, device.Datetime.Value,
                    project: project));
                ((ListView)sender).SelectedItem = null;
            }
        }

        private void listview_ChildAdded(object sender, ElementEventArgs e)
        {
        }

        /// <summary>
        /// After MyPage is pushed, menu1 and menu2 are removed if the toolbar has more than one
        /// item, which collapses the menu that ToolbarItem_Clicked_1 opens.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            MyPage my = new MyPage(project);
            await Navigation.PushAsync(my);
            if(contenPageMain.ToolbarItems.Count>1)
            {
                contenPageMain.ToolbarItems.Remove(menu1);
                contenPageMain.ToolbarItems.Remove(menu2);
            }
        }
        /// <summary>
        /// Shows the busy indicator, disables the picker and sets isrun before reloading. The mode
        /// picks the loader: any value of 2 or less loads day data and weather, 3 loads the month
        /// and 4 loads the year.
        /// </summary>
        private void datepicker_Unfocused(object sender, FocusEventArgs e)
        {
            this.aBusy.IsRunning = true;
            datepicker.IsEnabled = false;
            aBusy.IsVisible = true;
            this.isrun = true;
            if (luachon <= 2)
            {
                LoadData(1);
                LoadWeather();
            }
            else if(luachon == 3)
                LoadDataMonth();
            else if (luachon == 4)
                LoadDataYear();
        }
        private void canvasView_Touch(object sender, SKTouchEventArgs e)
        {

        }
        private void PlotView_BindingContextChanged(object sender, EventArgs e)
        {
            var plotView = (PlotView)sender;
        }
        /// <summary>
        /// The save runs only when the first chart type is selected in pickerBieudo and the entered
        /// PIN equals the fixed string below. Cancelling the prompt returns null, which never
        /// matches, so a cancelled prompt saves nothing.
        /// </summary>
        private async void toolLuuCauHinh_Clicked(object sender, EventArgs e)
        {
            if (pickerBieudo.SelectedIndex != 0)
            {
                await DisplayAlert("system Message", Resx.AppResources.chonbieudodong, "Yes");
                return;
            }
            var result = await DisplayPromptAsync("Question 1", Resx.AppResources.nhappass, "OK", "Cancel", null, 6, Keyboard.Numeric);
            string _passkhongco = "YOUR_PIN";
            if (result != _passkhongco)
            {
                return;
            }
            var listthongsosauluu= new List<ThongSoDauNoiInverter>();
            if (listview.ItemsSource != null)
            {
                // The rows bound to listview are reused. If the first row has no IS1 value, the
                // user is told there is no data and nothing is saved.
                var kk2 = listview.ItemsSource as List<DeviceLog>;
                if (kk2.Count == 0 || kk2[0].IS1== null)
                {
                    await DisplayAlert("system Message", Resx.AppResources.dulieukhongco, "Yes");
                    return;
                }
                for (int i = 0; i < kk2.Count(); i++)
                {
                    var thongsoforinverter = new ThongSoDauNoiInverter();
                    thongsoforinverter.IdProjectString = kk2[i].IdProject;
                    thongsoforinverter.SN = kk2[i].SN;
                    thongsoforinverter.Type = 1;
                    // Only non-null strings are written. A reading above 1 is kept, so 6.2 saves
                    // as 6.2, while anything at or below 1 saves as 0.0, so 0.8 becomes 0. A null
                    // string leaves its SoKwTam slot unset.
                    for (int j = 1; j <= 24; j++)
                    {
                        if (kk2[i]["IS" + j] != null)
                        {
                            if ((((double?)kk2[i]["IS" + j]) ?? 0) > 1)
                            {
                                thongsoforinverter["SoKwTam" + j] = (double)kk2[i]["IS" + j];
                            }
                            else
                            {
                                thongsoforinverter["SoKwTam" + j] = 0.0;
                            }
                        }
                    }
                    // Each Vdc value fills two consecutive SoTam slots: Vdc k goes to SoTam 2k-1
                    // and 2k, so Vdc3 fills SoTam5 and SoTam6.
                    thongsoforinverter.SoTam1 = kk2[i].Vdc1;
                    thongsoforinverter.SoTam2 = kk2[i].Vdc1;
                    thongsoforinverter.SoTam3 = kk2[i].Vdc2;
                    thongsoforinverter.SoTam4 = kk2[i].Vdc2;
                    thongsoforinverter.SoTam5 = kk2[i].Vdc3;
                    thongsoforinverter.SoTam6 = kk2[i].Vdc3;
                    thongsoforinverter.SoTam7 = kk2[i].Vdc4;
                    thongsoforinverter.SoTam8 = kk2[i].Vdc4;
                    thongsoforinverter.SoTam9 = kk2[i].Vdc5;
                    thongsoforinverter.SoTam10 = kk2[i].Vdc5;
                    thongsoforinverter.SoTam11 = kk2[i].Vdc6;
                    thongsoforinverter.SoTam12 = kk2[i].Vdc6;
                    thongsoforinverter.SoTam13 = kk2[i].Vdc7;
                    thongsoforinverter.SoTam14 = kk2[i].Vdc7;
                    thongsoforinverter.SoTam15 = kk2[i].Vdc8;
                    thongsoforinverter.SoTam16 = kk2[i].Vdc8;
                    thongsoforinverter.SoTam17 = kk2[i].Vdc9;
                    thongsoforinverter.SoTam18 = kk2[i].Vdc9;
                    thongsoforinverter.SoTam19 = kk2[i].Vdc10;
                    thongsoforinverter.SoTam20 = kk2[i].Vdc10;
                    thongsoforinverter.SoTam21 = kk2[i].Vdc11;
                    thongsoforinverter.SoTam22 = kk2[i].Vdc11;
                    thongsoforinverter.SoTam23 = kk2[i].Vdc12;
                    thongsoforinverter.SoTam24 = kk2[i].Vdc12;
                    listthongsosauluu.Add(thongsoforinverter);
                }
                GetDataApiService.LuuCauHinh(listthongsosauluu);
                DisplayAlert("system Message", Resx.AppResources.luuthanhcong, "Yes");
                // After a save, the extra toolbar items are collapsed in the same way as in
                // ToolbarItem_Clicked.
                if (contenPageMain.ToolbarItems.Count > 1)
                {
                    contenPageMain.ToolbarItems.Remove(menu1);
                    contenPageMain.ToolbarItems.Remove(menu2);
                }
            }
        }

        /// <summary>
        /// Toggles menu1 and menu2. When the toolbar has more than one item, the code treats the
        /// two as shown and removes them; otherwise it adds them.
        /// </summary>
        private void ToolbarItem_Clicked_1(object sender, EventArgs e)
        {
            if (contenPageMain.ToolbarItems.Count > 1)
            {
                contenPageMain.ToolbarItems.Remove(menu1);
                contenPageMain.ToolbarItems.Remove(menu2);
            }
            else
            {
                contenPageMain.ToolbarItems.Add(menu1);
                contenPageMain.ToolbarItems.Add(menu2);
            }
        }

        private void pickerBieudo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the first picker redraws the string chart in mode 1, while unfocusing
            // pickerBieudo2 redraws it in mode 2. Both calls pass 12 to LoadBieuDoDong.
            SetBieuDoIorV(1);
            LoadBieuDoDong(12);
        }

        private void Menu1_Clicked(object sender, EventArgs e)
        {
        }

        private void pickerBieudo2_Unfocused(object sender, FocusEventArgs e)
        {
            SetBieuDoIorV(2);
            LoadBieuDoDong(12);
        }

        /// <summary>
        /// Undoes a bar selection. The total plot model goes back into oxyplot and the per-inverter
        /// series are cleared. Every bar in listbarPdc gets its default colour again, and
        /// InvalidatePlot(true) redraws the comparison chart with the updated data.
        /// </summary>
        private void btBoChon_Clicked(object sender, EventArgs e)
        {
            oxyplot.Model = plotDoThiTong;
            btBoChon.IsVisible = false;
            // The selection is cleared only when the comparison chart has at least one series,
            // because Series[0] would otherwise be out of range.
            if (chartSoSanhInverter.Model.Series.Count > 0)
            {
                chartSoSanhInverter.Model.Series[0].ClearSelection();
                plotDoThiInverter.Series.Clear();
            }
            isrun = true;
            if (listbarPdc != null)
            {
                for (int i = 0; i < listbarPdc.Count; i++)
                {
                    listbarPdc[i].Color = OxyColor.Parse("#5E838D");
                }
            }
            chartSoSanhInverter.Model.InvalidatePlot(true);
        }
        /// <summary>
        /// Opens the link in the system-preferred browser mode. Every exception is caught here, so
        /// a device with no browser does not crash the page.
        /// </summary>
        public async Task OpenBrowser(System.Uri uri)
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(uri, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                // An unexpected error occured. No browser may be installed on the device.
            }
        }

        /// <summary>
        /// The two steps are independent: a non-null MaEVN is copied to the clipboard, and a
        /// non-null LinkEvn is opened as a URI. Either step can run without the other.
        /// </summary>
        private async void lbTenDuAn_Clicked(object sender, EventArgs e)
        {
            if ((project.MaEVN) != null)
            {
                await Xamarin.Essentials.Clipboard.SetTextAsync(project.MaEVN);
            }
            if (project.LinkEvn != null)
            {
                OpenBrowser((new System.Uri(project.LinkEvn)));
            }
        }
    }
}
