/*
 * Drives a solar project monitoring page: the constructor fills two chart pickers, stores the
 * project and the optional serial and fault filters, and starts three repeating timers that call
 * LoadData every minute, LoadWeather every ten minutes and SetMau every 300 ms; they stop once the
 * page is left and OnAppearing starts them again. SetMau animates
 * the two power-flow boxes from the number shown in lbPac, and the shared isrun flag, toggled by
 * OnAppearing and OnDisappearing, stops that animation while the page is hidden. Touching the plot
 * moves a vertical marker series tagged "linexoa". On release, LoadBieuDoDong snaps the marker to
 * a logged sample and fills the device list and the H and P labels. A quick second tap toggles an
 * 8x zoom on the hour axis of both plot models.
 */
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
/*
 * Code-behind for the plant page: it loads production data, builds the charts and fills the
 * summary and weather labels. LoadDataMonth and LoadDataYear fetch output through
 * GetDataApiService, pad missing days or months with near-zero entries, and bind a Microcharts bar
 * chart plus total, yield and money labels. Touches on the inverter comparison bar chart select or
 * unselect a bar, recolor it and call LoadInverterPlot with that inverter's id. Helpers wrap
 * blocking API calls in Task.Run, break gaps in OxyPlot series, pick the log group or weather
 * entry nearest a time, and count failing strings in a device log.
 */
/*
 * Turns a flat list of device logs into one current-imbalance bar chart per device, then puts
 * every chart on a common scale. Logs are grouped by device, and each group yields a summary log.
 * The summary holds the peak AC readings and one imbalance percentage per channel, taken only from
 * midday readings. The summary is passed to CreateBarchartLechDong, and the resulting chart is
 * attached by reference to every log of the group. The shared maximum can only be found after all
 * groups are charted, so that step must stay last.
 */
/*
 * Builds per-device bar charts of peak readings from a list of device logs, in three passes with
 * the same shape. Each pass groups the logs by IdDevice and folds each group into a new DeviceLog
 * that holds the per-channel maxima. It builds one chart from that DeviceLog and attaches the same
 * chart to every log of the device. It then sets each chart's MaxValue to the largest MaxValue
 * among them, so charts of one kind share a vertical scale.
 */
/*
 * Turns a list of device logs into one deviation bar chart per device, with every chart on the
 * same scale. Blocks are grouped by NumBlock and kept only when they start between 10:00 and 14:00
 * and their spread is small. Readings from kept blocks add each channel's relative deviation from
 * the block average to a per-device total, and a parallel list counts those readings. Each total
 * is then turned into an average percentage, the charts are built, and the overall extremes become
 * each chart's bounds.
 */
/*
 * Turns a day's device logs into one summary DeviceLog per device, and fills that summary's Idc1
 * to Idc12 with an imbalance score for each string pair. LoadBieuDoLechDongSangChieuCu groups the
 * logs by IdDevice. For each pair it adds morning ratios into the summary record and afternoon
 * ratios into a local totals array, with one reading counter shared by both windows. It then turns
 * these sums into percentages and builds a chart from the summary. That chart is attached to the
 * summary and to every raw log of the device, so the last pass over the input list can give all
 * charts the largest MaxValue found.
 */
/*
 * Turns a flat list of inverter log entries into one summary per device, whose Idc1 to Idc12
 * fields hold imbalance percentages between IS readings, and attaches a chart built from that
 * summary. LoadBieuDoLechDongSangChieu groups entries by IdDevice and keeps only readings at or
 * before 9:00 or at or after 15:00. It adds morning pair differences, subtracts afternoon ones,
 * and averages the absolute totals over the readings counted. The summary then goes to
 * CreateBarchartLechDong. Its chart is stored on the summary and on every raw entry of that
 * device, and a final pass writes one shared MaxValue onto all of them.
 */
/*
 * Shows a solar site's device charts and its current weather, all driven from the shared
 * device-log list listDevicelog. When a chart picker changes, each log's prepared chart models are
 * copied into the chart slot that picker controls, along with that view's two resource labels.
 * Grouped logs are patched so that an entry without usable readings takes the last valid values of
 * the same device from an earlier group and records how long ago those values date from. One
 * inverter's power curve can be toggled on or off the shared OxyPlot chart, and the weather panel
 * is filled from the last entry of an asynchronously fetched weather list.
 */
/*
 * Loads one day of inverter and meter records for the selected project into listDevicelog and
 * listmeter, either page by page or as a refresh of the current day, then turns them into the
 * dashboard. LoadData calls itself with the next page while pages come back full. A short page
 * marks the end: it then fetches the newest records, builds the per-inverter and comparison
 * charts, and adds the remaining series to the total plot. The islock flag is set while pages load
 * and cleared on the final page, which keeps page-0 refreshes from appending during a paged load.
 * Records are grouped by NumBlock, and each group gives one point on each power curve.
 */
/*
 * Code-behind for a page that draws an OxyPlot time chart and several bar charts. Taps on the time
 * chart arrive as an integer position, which is mapped onto the current range of the first axis. A
 * tap that comes within 200 ms of the previous one toggles a five-times zoom; any other tap
 * redraws a single vertical marker series. The taps share the fields lastclick, zoom and
 * selectLine, and they need oxyplot.Model to be set with its time axis at index 0. The other
 * methods turn DeviceLog records into an OxyPlot bar model of daily energy per device and into
 * Microcharts bar charts of per-string voltage and voltage-times-current.
 */
/*
 * Code-behind for the plant page: it turns device readings into Microcharts bar entries, switches
 * between the day, month and year views, and opens detail pages for faults, curtailment and single
 * devices. Each view button records its mode with SetLuaChon and shows or hides gridToday,
 * stValue, chartView and oxyplot. When the date picker loses focus, it reloads whichever view that
 * mode names, and the day and month buttons share ngaydachonhientai so the other view can restore
 * the date. The save handler rebuilds inverter string settings from the rows bound to listview and
 * sends them with GetDataApiService.LuuCauHinh.
 */
/*
 * Builds in code the list cell for one inverter: a six-row grid whose child views bind by path
 * name to whatever BindingContext the cell receives, so each path must exist as a property on that
 * item. CreateDeviceCell lays out the grid, and the small factory helpers make icons, value
 * labels, style lookups and chart-with-legend blocks. Image names go through PlatformImage so one
 * name works on Android, iOS and UWP. Several views share a grid cell and are placed apart by left
 * margins or stacked, and this relies on the order in which they are added.
 */
using Microcharts;
using Newtonsoft.Json;
using OxyPlot;
using SkiaSharp;
using SkiaSharpFormsDemos;
using SkiaSharpFormsDemos.Transforms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SKPaintSurfaceEventArgs = SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs;
using TouchTracking;
using WpfApplication1;
using WpfApplication1.GetDataApi;
using OxyPlot.Xamarin;
using testxamarin.Entities;
using testxamarin.Resx;
using OxyPlot.Axes;
using OxyPlot.Series;
using WebApi.Entities;
using static System.Net.WebRequestMethods;
using WebApi;
using Entry = Microcharts.Entry;
using System.Threading.Tasks;
using SkiaSharp.Views.Forms;
using Microcharts.Forms;
using OxyPlot.Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Maps;
using System.Dynamic;
using Xamarin.Essentials;
using System.Windows.Input;
using OxyPlot.Annotations;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using Device = Xamarin.Forms.Device;

namespace testxamarin
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
	public partial class MainPage : ContentPage
	{
        MatrixDisplay matrixDisplay = new MatrixDisplay();
        TouchManipulationBitmap bitmap;

        List<WebApi.Entities.DeviceLog> listDevicelog;
        List<WebApi.Entities.DeviceLog> listmeter;

        public IEnumerable<RideItemViewModel> Rides {get { return repository.GetAll().Select(x => new RideItemViewModel()); } }
        /// <summary>
        /// Yields at most the first 31 rides, in the order the repository returns them.
        /// </summary>
        public IEnumerable<Bikr.Ride> LastRides { get { return repository.GetAll().Take(31); } }

        ProjectSanLuongModel project;
        /// <summary>
        /// Index of the highlighted button, 1 to 4, written only by SetLuaChon.
        /// </summary>
        int luachon;
        string SNLuachon = null;
        int? FaultLuachon = null;
        PlotModel plotDoThiInverter; 
        PlotModel plotDoThiTong;

        readonly Bikr.IRideRepository repository = new Bikr.SampleRideRepository();
        /// <summary>
        /// Set true on appearing and false on disappearing; SetMau returns early when it is false,
        /// so the flow animation pauses while the page is hidden.
        /// </summary>
        bool isrun = true;
        /// <summary>
        /// OnDisappearing counts each time the page is left. A timer keeps the count it was
        /// started under and stops at its next tick once the page has been left since, and
        /// OnAppearing starts the three timers again for the count it finds (luotdongho).
        /// </summary>
        int luothien = 0;
        int luotdongho = 0;
        /// <summary>
        /// Offsets from 0 to 1 of the moving cyan gradient stops. They start at 0 and 1, step by
        /// 0.1 on each tick and wrap to 0 once they reach 1, so the two boxes animate out of phase.
        /// </summary>
        float demmau = 0;
        float demmau2 = 1;
        int numberrow = 3000;
        /// <summary>
        /// Time and screen X of the previous touch release, used to detect a double tap.
        /// </summary>
        DateTime lantruoc;
        double truclan1;
        /// <summary>
        /// Counts zoom-in taps; a zoom-out sets it to -1 and the increment after it brings it back
        /// to 0.
        /// </summary>
        int dem = 0;
        bool ismove;
        Point toadoPress;

        List<ProjectSanLuongNgayThangModel> listsanluongngay;
        List<ProjectSanLuongNgayThangModel> listsanluongthang;

        ToolbarItem menuLuuCauHinh = new ToolbarItem();
        ToolbarItem menuCongSuat = new ToolbarItem();
        bool dk = true;

        HttpWebRequest webRequest;

        List<IGrouping<long?, WebApi.Entities.DeviceLog>> listgroup;
        List<Hourly> listWeather;
        bool islock = false;

        bool zoom = false;
        int stepzoom = 0;
        DateTime lastclick;
        LineSeries selectLine;

        List<OxyPlot.Series.BarItem> listbarPdc;

        DateTime? ngaydachonhientai;
        /// <summary>
        /// SN and Fault_code are optional and are only stored here.
        /// </summary>
        public MainPage(ProjectSanLuongModel projectmodel, DateTime date, string SN = null, int? Fault_code = null)
        {
            InitializeComponent();
            listview.ItemTemplate = new DataTemplate(CreateDeviceCell);

            pickerBieudo.Items.Add(AppResources.bieudoidc);
            pickerBieudo.Items.Add(AppResources.bieudolechidc10);
            pickerBieudo.Items.Add(AppResources.bieudovdc);
            pickerBieudo.Items.Add(AppResources.bieudopdc);
            pickerBieudo.Items.Add(AppResources.bieudolechidc6);
            pickerBieudo.Items.Add(AppResources.bieudolechtb);
            pickerBieudo.Items.Add(AppResources.bieudomaxi);
            pickerBieudo.Items.Add(AppResources.bieudomaxv);
            pickerBieudo.Items.Add(AppResources.bieudomaxpdc);
            pickerBieudo.Items.Add(AppResources.bieudogiamhieusuat);


            pickerBieudo2.Items.Add(AppResources.bieudoidc);
            pickerBieudo2.Items.Add(AppResources.bieudolechidc10);
            pickerBieudo2.Items.Add(AppResources.bieudovdc);
            pickerBieudo2.Items.Add(AppResources.bieudopdc);
            pickerBieudo2.Items.Add(AppResources.bieudolechidc6);
            pickerBieudo2.Items.Add(AppResources.bieudolechtb);
            pickerBieudo2.Items.Add(AppResources.bieudomaxi);
            pickerBieudo2.Items.Add(AppResources.bieudomaxv);
            pickerBieudo2.Items.Add(AppResources.bieudomaxpdc);
            pickerBieudo2.Items.Add(AppResources.bieudogiamhieusuat);


            this.project = projectmodel;
            lbTenDuAn.Text = this.project.TenDuAn;
            this.SizeChanged += MainPage_SizeChanged;
            this.SNLuachon = SN;
            this.FaultLuachon = Fault_code;

            SetLuaChon(1);
            datepicker.Date = date;

            lastclick = DateTime.Now;
            this.isrun = true;
            // Each callback returns true, so every timer keeps repeating until the page is left;
            // while it is shown only SetMau's work is gated by isrun.
            var luot = luothien;
            Device.StartTimer(new TimeSpan(0, 1, 0), () =>
            {
                if (luot != luothien) return false;
                // Marshalled to the main thread because the called methods update UI elements.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadData(0);
                });
                return true;
            });
            Device.StartTimer(new TimeSpan(0, 10, 0), () =>
            {
                if (luot != luothien) return false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadWeather();
                });
                return true;
            });

            // Called once now because the weather timer's first tick is ten minutes away.
            LoadWeather();

            Device.StartTimer(new TimeSpan(0, 0, 0,0,300), () =>
            {
                if (luot != luothien) return false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetMau();
                });
                return true;
            });
            // Selects the first and third of the ten chart types added above.
            pickerBieudo.SelectedIndex = 0;
            pickerBieudo2.SelectedIndex = 2;
            // The busy indicator is shown and the date picker disabled before the initial load,
            // which passes 1 where the minute timer passes 0.
            this.aBusy.IsRunning = true;
            datepicker.IsEnabled = false;
            this.aBusy.IsVisible = true;
            LoadData(1);
            // Secondary order places both toolbar items in the overflow menu rather than the main
            // bar.
            menuLuuCauHinh.Text = AppResources.luucauhinhdc;
            menuLuuCauHinh.Order = ToolbarItemOrder.Secondary;
            menuLuuCauHinh.Clicked += toolLuuCauHinh_Clicked;

            menuCongSuat.Text = AppResources.dieuchinhcongsuat;
            menuCongSuat.Order = ToolbarItemOrder.Secondary;
            menuCongSuat.Clicked += ToolbarItem_Clicked;

            stValue.IsVisible = false;
            // Invoked with a null sender and null event args.
            this.Button_Clicked_2(null, null);
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.isrun = true;
            // The timers stopped when the page was left; they start again as the constructor's.
            if (luotdongho != luothien)
            {
                var luot = luotdongho = luothien;
                Device.StartTimer(new TimeSpan(0, 1, 0), () => { if (luot != luothien) return false; Device.BeginInvokeOnMainThread(() => LoadData(0)); return true; });
                Device.StartTimer(new TimeSpan(0, 10, 0), () => { if (luot != luothien) return false; Device.BeginInvokeOnMainThread(() => LoadWeather()); return true; });
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, 300), () => { if (luot != luothien) return false; Device.BeginInvokeOnMainThread(() => SetMau()); return true; });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.isrun = false;
            luothien++;
            GC.Collect();
        }

        /// <summary>
        /// Animates the AC and DC boxes only while the displayed output is above zero; otherwise
        /// both boxes turn gray.
        /// </summary>
        private void SetMau()
        {
            double congsuat = 0;
            // Trim strips any leading or trailing 'k' and 'W' characters, so "12.5kW" parses to
            // 12.5. If parsing fails, TryParse leaves 0 and the gray branch runs.
            double.TryParse(lbPac.Text.Trim(new char[] { 'k', 'W' }), out congsuat);
            if(congsuat> 0)
            {
                // This check sits only in the positive branch, so the gray branch still runs while
                // the page is hidden.
                if (!this.isrun) return;
                var gradientBrush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                };
                gradientBrush.GradientStops.Add(new GradientStop(Color.Gray, 0));
                gradientBrush.GradientStops.Add(new GradientStop(Color.Gray, 1));
                // Gray stops at both ends with a cyan stop at the moving offset draw a cyan band;
                // at offset 0.3 the band peaks 30% of the way across the box.
                gradientBrush.GradientStops.Add(new GradientStop(Color.Cyan, demmau));

                var gradientBrush2 = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                };
                gradientBrush2.GradientStops.Add(new GradientStop(Color.Gray, 0));
                gradientBrush2.GradientStops.Add(new GradientStop(Color.Gray, 1));
                gradientBrush2.GradientStops.Add(new GradientStop(Color.Cyan, demmau2));

                // With 300 ms ticks, each offset sweeps across the box in about ten ticks, roughly
                // three seconds, before it wraps.
                demmau += 0.1f;
                demmau2 += 0.1f;
                if (demmau >= 1) demmau = 0;
                if (demmau2 >= 1) demmau2 = 0;

                boxAc.Background = gradientBrush;
                boxDC.Background = gradientBrush2;
            }
            else
            {
                boxAc.BackgroundColor = Color.Gray;
                boxDC.BackgroundColor = Color.Gray;
            }
        }

        /// <summary>
        /// Clears all four button highlights, then highlights the one matching i. A value outside 1
        /// to 4 is still stored, but no button is highlighted.
        /// </summary>
        private void SetLuaChon(int i)
        {
            this.bt1.BackgroundColor = Color.Transparent;
            this.bt2.BackgroundColor = Color.Transparent;
            this.bt3.BackgroundColor = Color.Transparent;
            this.bt4.BackgroundColor = Color.Transparent;
            luachon = i;
            if (i == 1) this.bt1.BackgroundColor = Color.FromHex("#E7E8ED");
            if (i == 2) this.bt2.BackgroundColor = Color.FromHex("#E7E8ED");
            if (i == 3) this.bt3.BackgroundColor = Color.FromHex("#E7E8ED");
            if (i == 4) this.bt4.BackgroundColor = Color.FromHex("#E7E8ED");
        }

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            Point pt = args.Location;

            double truc1 = 0;
            // Returns early when the plot has no model or axes, because Axes[0] and Axes[1] are
            // indexed below.
            if (this.oxyplot.Model == null || this.oxyplot.Model.Axes==null || this.oxyplot.Model.Axes.Count == 0) return;

            switch (args.Type)
            {
                case TouchActionType.Moved:
                    {
                        // InverseTransform maps the screen X to a value on the hour axis; only
                        // values strictly between 0 and 24 move the marker.
                        truc1 = this.oxyplot.Model.Axes[0].InverseTransform(pt.X);
                        if (truc1 > 0 && truc1 < 24)
                        {
                            // Removes every series tagged "linexoa" so that only one marker
                            // remains; i-- keeps the loop from skipping the series that shifts
                            // into the removed slot.
                            for (int i = 0; i < this.oxyplot.Model.Series.Count; i++)
                            {
                                if (this.oxyplot.Model.Series[i].Tag != null && this.oxyplot.Model.Series[i].Tag.ToString() == "linexoa")
                                {
                                    this.oxyplot.Model.Series.Remove(this.oxyplot.Model.Series[i]);
                                    i--;
                                }
                            }
                            this.selectLine = new LineSeries()
                            {
                                Tag = "linexoa",
                                MarkerType = MarkerType.None,
                                MarkerSize = 2,
                                MarkerStroke = OxyColors.White,
                                Color = OxyColors.LightBlue,
                                StrokeThickness = 2,
                                MarkerFill = OxyColors.SkyBlue,
                                MarkerStrokeThickness = 5,
                                YAxisKey = "p"
                            };
                            // The marker spans the full range of Axes[1]; YAxisKey "p" attaches it
                            // to the axis with that key.
                            this.selectLine.Points.Add(new DataPoint(truc1, this.oxyplot.Model.Axes[1].Minimum));
                            this.selectLine.Points.Add(new DataPoint(truc1, this.oxyplot.Model.Axes[1].Maximum));
                            this.oxyplot.Model.Series.Add(this.selectLine);
                            this.oxyplot.Model.InvalidatePlot(true);
                        }


                    }
                    break;
                case TouchActionType.Released:
                    {
                        truc1 = this.oxyplot.Model.Axes[0].InverseTransform(pt.X);
                        // On release the marker is redrawn at the timestamp of the sample group
                        // that GetGroup returns, not at the raw touch position.
                        LoadBieuDoDong(truc1);
                        // Weather is looked up only for hours strictly between 6 and 19. For
                        // example, truc1 = 9.75 gives phut = 585, and 585 % 60 = 45, so the lookup
                        // time is 09:45 on the picked date.
                        if (truc1 > 6 && truc1 < 19)
                        {
                            int phut = (int)(truc1 * 60);
                            SetThoiTietGan(new DateTime(this.datepicker.Date.Year, this.datepicker.Date.Month, this.datepicker.Date.Day, (int)truc1, phut % 60, 0));
                        }

                        // A double tap means two releases less than 300 ms apart and less than 10
                        // pixels apart on the X axis.
                        if ((DateTime.Now - this.lantruoc).TotalMilliseconds < 300 && Math.Abs(pt.X - this.truclan1) < 10)
                        {
                            // If the visible model shows the full 0 to 24 range, both models zoom
                            // in; the inverter model zooms only if its own axis is also at full
                            // range.
                            if (oxyplot.Model.Axes[0].ActualMaximum == 24 && oxyplot.Model.Axes[0].ActualMinimum == 0)
                            {
                                if (this.plotDoThiInverter.Axes[0].ActualMaximum == 24)
                                {
                                    this.plotDoThiInverter.Axes[0].Reset();
                                    // ZoomAt(8, x) keeps x fixed and divides the range by 8. From
                                    // 0 to 24 at x = 12, the axis becomes 10.5 to 13.5, which is
                                    // three hours wide.
                                    plotDoThiInverter.Axes[0].ZoomAt(8, truc1);
                                    this.plotDoThiInverter.Axes[0].MajorStep = 0.3;
                                }
                                this.plotDoThiTong.Axes[0].Reset();
                                this.plotDoThiTong.Axes[0].ZoomAt(8, truc1);
                                this.plotDoThiTong.Axes[0].MajorStep = 0.3;
                                this.oxyplot.Model.InvalidatePlot(true);
                            }
                            else
                            {
                                // Zooming out resets both hour axes to full range with a 2.4-hour
                                // step, which gives ten divisions over 24 hours.
                                dem = -1;
                                this.plotDoThiInverter.Axes[0].Reset();
                                this.plotDoThiTong.Axes[0].Reset();
                                this.plotDoThiInverter.Axes[0].MajorStep = 2.4;
                                this.plotDoThiTong.Axes[0].MajorStep = 2.4;
                                this.oxyplot.Model.InvalidatePlot(true);
                            }
                            dem++;
                        }

                        // Stored after every release so the next release can be compared against
                        // it for a double tap.
                        lantruoc = DateTime.Now;
                        truclan1 = pt.X;
                        break;
                    }
                case TouchActionType.Pressed:
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    {
                        break;
                    }
            }
        }



        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Clears the Skia surface on every paint; nothing else is drawn on it.
            args.Surface.Canvas.Clear();
        }

        /// <summary>
        /// Moves the marker to the first log of the group that GetGroup picks for the given hour,
        /// then lists that group's devices; a null group leaves the page unchanged.
        /// </summary>
        void LoadBieuDoDong(double truc1)
        {
            IGrouping<long?, WebApi.Entities.DeviceLog> list = GetGroup(truc1);
            if (list != null)
            {
                // Requires the first log's Datetime to have a value; the marker position is
                // replaced by that log's time of day.
                var time = list.First().Datetime.Value.TimeOfDay;
                truc1 = time.TotalHours;

                for (int i = 0; i < this.oxyplot.Model.Series.Count; i++)
                {
                    if (this.oxyplot.Model.Series[i].Tag != null && this.oxyplot.Model.Series[i].Tag.ToString() == "linexoa")
                    {
                        this.oxyplot.Model.Series.Remove(this.oxyplot.Model.Series[i]);
                        i--;
                    }
                }
                this.selectLine = new LineSeries()
                {
                    Tag = "linexoa",
                    MarkerType = MarkerType.None,
                    MarkerSize = 2,
                    MarkerStroke = OxyColors.White,
                    Color = OxyColors.LightBlue,
                    StrokeThickness = 2,
                    MarkerFill = OxyColors.SkyBlue,
                    MarkerStrokeThickness = 5,
                    YAxisKey = "p"
                };
                this.selectLine.Points.Add(new DataPoint(truc1, this.oxyplot.Model.Axes[1].Minimum));
                this.selectLine.Points.Add(new DataPoint(truc1, this.oxyplot.Model.Axes[1].Maximum));
                this.oxyplot.Model.Series.Add(this.selectLine);
                this.oxyplot.Model.InvalidatePlot(true);


                // ItemsSource is cleared first so the list view rebuilds from the new collection.
                this.listview.ItemsSource = null;

                // Rows are ordered by IdDevice.
                this.listview.ItemsSource = list.ToList().OrderBy(p => p.IdDevice).ToList();
                var gio = TimeSpan.FromHours(truc1);
                // TimeSpan.FromHours(9.75) formats as "H=9:45".
                lbH.Text = "H=" + gio.ToString(@"h\:mm");
                // Sums Pac over every log in the group, so each Pac must have a value. Logs of
                // 1200.4 and 800.3 show as "P=2001".
                lbP.Text = "P=" + list.Sum(p => p.Pac.Value).ToString("F0");
            }
        }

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
                    entries.Add(CreateBar(device.Idc8.Value, "M8"));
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
                                // The bar takes the inverter's own color from App.AlistColor, by
                                // id modulo 28 as its row. Any error in the id lookup or color
                                // conversion is swallowed, leaving the bar selected.
                                listbarPdc[(int)t.First().Index].Color = App.AlistColor[item % 28].ToOxyColor();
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
            int month = 0;
            double bucxathang = 0;
            double tongbucxa = 0;
            // Irradiance is fetched once per distinct month in the data, in list order, and spread
            // evenly over that month's days. For example, 150 for a 30-day month gives 5 per day,
            // so 20 recorded days add 100 to tongbucxa. This runs before padding, so only days
            // with data count.
            for (int i = 0; i < listsanluongngay.Count; i++)
            {
                if (month != listsanluongngay[i].Month)
                {
                    month = listsanluongngay[i].Month;
                    bucxathang = await MakeRequestBucXaAsync(month, (project.ViTri));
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
            var chart = new BarChart()
            {
                Entries = listsanluongngay.Select(CreateEntry),
                BackgroundColor = SKColors.Transparent,
                Margin = 5,
                LabelTextSize = 25
            };
            chartView.Chart = chart;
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
            var listthang = listsanluong.GroupBy(p => p.Month).ToList();
            for (int i = 1; i <= 12; i++)
            {
                var x = listthang.Where(p => p.Key == i);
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
            var chart = new BarChart()
            {
                Entries = listsanluongthang.Select(CreateEntryThang),
                BackgroundColor = SKColors.Transparent,
                Margin = 5,
                LabelTextSize = 25,

            };
            var tongsl = listsanluongthang.Sum(p => p.SanLuong);
            lbP.Text = Resx.AppResources.tongsl + " = " + tongsl.ToString("N0") + " kWh";
            lbTL.Text = Resx.AppResources.sohnangtong + " = " + (tongsl / project.CongXuatPin.Value).ToString("N1");
            // Money here multiplies the yearly total by the fixed factor 1.978 instead of the App
            // price.
            lbH.Text = Resx.AppResources.tien + " = " + (tongsl * 1.978f).ToString("N0") + " NVND";

            chartView.Chart = chart;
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
        async Task<double> MakeRequestBucXaAsync(int month, string vitri)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return GetDataApiService.GetBucXa(vitri, month);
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
                    return GetDataApiService.GetWeather(datepicker.Date, project.ViTri);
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
            webRequest.EndGetResponse(result).Close();
        }

        /// <summary>
        /// Builds a column chart of nine values, each Pdc divided by the matching Vdc for inputs 1
        /// to 9. The category index -1 lets OxyPlot place each column by its position.
        /// </summary>
        PlotModel GetBieuDo(DeviceLog dv)
        {
            var series = new BarSeries();
            series.Items.Add(new BarItem((double)(dv.Pdc1 / dv.Vdc1), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc2 / dv.Vdc2), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc3 / dv.Vdc3), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc4 / dv.Vdc4), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc5 / dv.Vdc5), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc6 / dv.Vdc6), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc7 / dv.Vdc7), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc8 / dv.Vdc8), -1));
            series.Items.Add(new BarItem((double)(dv.Pdc9 / dv.Vdc9), -1));
            var model = new PlotModel();
            model.Series.Add(series);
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
            for (int i = 0; i < listgroup.Count; i++)
            {
                foreach (var item in listgroup[i])
                {
                    if ((item.Datetime.Value.TimeOfDay.TotalHours - gio) > 0)
                    {
                        if (i == 0) return listgroup[i];
                        if ((item.Datetime.Value.TimeOfDay.TotalHours - gio) > (gio - listgroup[i - 1].First().Datetime.Value.TimeOfDay.TotalHours))
                        {
                            return listgroup[i - 1];
                        }
                        else
                        {
                            return listgroup[i];
                        }
                    }
                }
            }
            // No item is later than gio, so the last group is used.
            return listgroup[listgroup.Count - 1];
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
        void CheckLoiString(DeviceLog dv)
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

		/// <summary>
		/// Does nothing for a null or empty list. Results come only by side effect, through the
		/// BieuDoLechDong property of the input logs.
		/// </summary>
		private void LoadBieuDoLechDong(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				List<DeviceLog> listDataChart = new List<DeviceLog>();
				foreach (var group in list.GroupBy(p => p.IdDevice))
				{
					// Groups whose device id is 0 or less get no summary and no chart.
					if (group.Key > 0)
					{
						DeviceLog data = new DeviceLog();
						data.IdDevice = group.Key;
						data.IdDevice = group.First().IdDevice;
						data.Temp = group.Max(p => p.Temp.Value);
						data.Status = 0;
						data.Pac = group.Max(p => p.Pac);
						data.Fault_code = 0;
						data.E_today = group.Max(p => p.E_today);
						data.Vac1 = group.Max(p => p.Vac1);
						data.Vac2 = group.Max(p => p.Vac2);
						data.Vac3 = group.Max(p => p.Vac3);
						data.F = group.Max(p => p.F);
						// stringsPerInput picks the pairing scheme and is read from the first log of
						// the whole list, not of the group. For example, TypeDevice 30512 gives
						// 30512 / 10000 = 3, then 3 % 100 = 3. Any other decoded value leaves the
						// channels at 0 or null.
						int stringsPerInput = 2;
						if (list[0].TypeDevice > 1)
						{
							stringsPerInput = (int)list[0].TypeDevice / 10000 % 100;
						}
						// arrCount[k] counts the logs that fed accumulator k and is the divisor
						// for its mean.
						int[] arrCount = new int[24];
						double? lech1_2 = 0;
						double? lech2_3 = 0;
						double? lech1_3 = 0;
						double? lech4_5 = 0;
						double? lech5_6 = 0;
						double? lech4_6 = 0;
						double? lech7_8 = 0;
						double? lech8_9 = 0;
						double? lech7_9 = 0;
						double? lech10_11 = 0;
						double? lech11_12 = 0;
						double? lech10_12 = 0;
						foreach (DeviceLog log in group)
						{
							// Only logs between 10:00 and 14:00 inclusive with Pac below 98500
							// contribute or count.
							if (log.Datetime.Value.TimeOfDay <= new TimeSpan(14, 0, 0) && log.Datetime.Value.TimeOfDay >= new TimeSpan(10, 0, 0) && log.Pac < 98500)
							{
								// Adding to a null nullable double leaves it null, so each channel
								// some log of the device reports is zeroed before accumulating.
								// Channels no log reports stay null and show no value.
								if (data.Idc1 == null)
								{
									for (int i = 1; i <= 12; i++)
									{
										if (group.Any(p => p["Idc" + i] != null) && data["Idc" + i] == null)
										{
											data["Idc" + i] = 0d;
										}
									}
								}
								if (stringsPerInput == 2)
								{
									// Each reading adds 2(a−b)/(a+b), the gap relative to the
									// pair's mean. Both currents must exceed 2, which also keeps
									// the divisor nonzero. For IS1 = 10 and IS2 = 8 this adds
									// 2·2/18 ≈ 0.222.
									if (log.IS1 > 2 && log.IS2 > 2)
									{
										data.Idc1 += ((log.IS1 - log.IS2) / (log.IS1 + log.IS2)) * 2;
										arrCount[0]++;
									}
									if (log.IS3 > 2 && log.IS4 > 2)
									{
										data.Idc2 += ((log.IS3 - log.IS4) / (log.IS3 + log.IS4)) * 2;
										arrCount[1]++;
									}
									if (log.IS5 > 2 && log.IS6 > 2)
									{
										data.Idc3 += ((log.IS5 - log.IS6) / (log.IS5 + log.IS6)) * 2;
										arrCount[2]++;
									}
									if (log.IS7 > 2 && log.IS8 > 2)
									{
										data.Idc4 += ((log.IS7 - log.IS8) / (log.IS7 + log.IS8)) * 2;
										arrCount[3]++;
									}
									if (log.IS9 > 2 && log.IS10 > 2)
									{
										data.Idc5 += ((log.IS9 - log.IS10) / (log.IS9 + log.IS10)) * 2;
										arrCount[4]++;
									}
									if (log.IS11 > 2 && log.IS12 > 2)
									{
										data.Idc6 += ((log.IS11 - log.IS12) / (log.IS11 + log.IS12)) * 2;
										arrCount[5]++;
									}
									if (log.IS13 > 2 && log.IS14 > 2)
									{
										data.Idc7 += ((log.IS13 - log.IS14) / (log.IS13 + log.IS14)) * 2;
										arrCount[6]++;
									}
									if (log.IS15 > 2 && log.IS16 > 2)
									{
										data.Idc8 += ((log.IS15 - log.IS16) / (log.IS15 + log.IS16)) * 2;
										arrCount[7]++;
									}
									if (log.IS17 > 2 && log.IS18 > 2)
									{
										data.Idc9 += ((log.IS17 - log.IS18) / (log.IS17 + log.IS18)) * 2;
										arrCount[8]++;
									}
									if (log.IS19 > 2 && log.IS20 > 2)
									{
										data.Idc10 += ((log.IS19 - log.IS20) / (log.IS19 + log.IS20)) * 2;
										arrCount[9]++;
									}
									if (log.IS21 > 2 && log.IS22 > 2)
									{
										data.Idc11 += ((log.IS21 - log.IS22) / (log.IS21 + log.IS22)) * 2;
										arrCount[10]++;
									}
									if (log.IS23 > 2 && log.IS24 > 2)
									{
										data.Idc12 += ((log.IS23 - log.IS24) / (log.IS23 + log.IS24)) * 2;
										arrCount[11]++;
									}
								}
								else if (stringsPerInput == 3)
								{
									// Strings come in threes, and each three is compared pairwise
									// (1–2, 2–3, 1–3). Strings 1–3 feed slots 0–2, 4–6 feed slots
									// 3–5, 7–9 feed slots 6–8, and 10–12 feed slots 9–11.
									if (log.IS1 > 2 && log.IS2 > 2)
									{
										lech1_2 += ((log.IS1 - log.IS2) / (log.IS1 + log.IS2)) * 2;
										arrCount[0]++;
									}
									if (log.IS2 > 2 && log.IS3 > 2)
									{
										lech2_3 += ((log.IS2 - log.IS3) / (log.IS2 + log.IS3)) * 2;
										arrCount[1]++;
									}
									if (log.IS1 > 2 && log.IS3 > 2)
									{
										lech1_3 += ((log.IS1 - log.IS3) / (log.IS1 + log.IS3)) * 2;
										arrCount[2]++;
									}
									if (log.IS4 > 2 && log.IS5 > 2)
									{
										lech4_5 += ((log.IS4 - log.IS5) / (log.IS4 + log.IS5)) * 2;
										arrCount[3]++;
									}
									if (log.IS5 > 2 && log.IS6 > 2)
									{
										lech5_6 += ((log.IS5 - log.IS6) / (log.IS5 + log.IS6)) * 2;
										arrCount[4]++;
									}
									if (log.IS4 > 2 && log.IS6 > 2)
									{
										lech4_6 += ((log.IS4 - log.IS6) / (log.IS4 + log.IS6)) * 2;
										arrCount[5]++;
									}
									if (log.IS7 > 2 && log.IS8 > 2)
									{
										lech7_8 += ((log.IS7 - log.IS8) / (log.IS7 + log.IS8)) * 2;
										arrCount[6]++;
									}
									if (log.IS8 > 2 && log.IS9 > 2)
									{
										lech8_9 += ((log.IS8 - log.IS9) / (log.IS8 + log.IS9)) * 2;
										arrCount[7]++;
									}
									if (log.IS7 > 2 && log.IS9 > 2)
									{
										lech7_9 += ((log.IS7 - log.IS9) / (log.IS7 + log.IS9)) * 2;
										arrCount[8]++;
									}
									if (log.IS10 > 2 && log.IS11 > 2)
									{
										lech10_11 += ((log.IS10 - log.IS11) / (log.IS10 + log.IS11)) * 2;
										arrCount[9]++;
									}
									if (log.IS11 > 2 && log.IS12 > 2)
									{
										lech11_12 += ((log.IS11 - log.IS12) / (log.IS11 + log.IS12)) * 2;
										arrCount[10]++;
									}
									if (log.IS10 > 2 && log.IS12 > 2)
									{
										lech10_12 += ((log.IS10 - log.IS12) / (log.IS10 + log.IS12)) * 2;
										arrCount[11]++;
									}
								}
							}
						}
						if (stringsPerInput == 2)
						{
							// Signed ratios are summed first, so opposite deviations cancel before
							// the absolute value is scaled to percent. For the single reading
							// above, |0.222| / 1 × 100 ≈ 22.2.
							for (int i = 1; i <= 12; i++)
							{
								if (arrCount[i - 1] > 0 && data["Idc" + i] != null)
								{
									data["Idc" + i] = ((Math.Abs((double)data["Idc" + i]) / arrCount[i - 1]) * 100);
								}
							}
						}
						if (stringsPerInput == 3)
						{
							for (int i = 1; i <= 12; i++)
							{
								// A zero count means the accumulator is still 0, so a divisor of 1
								// yields 0 instead of dividing by zero.
								if (arrCount[i - 1] == 0)
								{
									arrCount[i - 1] = 1;
								}
							}
							// Idc1 to Idc4 each take the largest of their three pairwise mean
							// imbalances, in percent. Idc5 to Idc12 keep their initial 0 or null.
							if (data.Idc1 != null)
							{
								data.Idc1 = Math.Max(Math.Max((Math.Abs(lech1_2.Value) / arrCount[0]), (Math.Abs(lech2_3.Value) / arrCount[1])), (Math.Abs(lech1_3.Value) / arrCount[2])) * 100;
							}
							if (data.Idc2 != null)
							{
								data.Idc2 = Math.Max(Math.Max((Math.Abs(lech4_5.Value) / arrCount[3]), (Math.Abs(lech5_6.Value) / arrCount[4])), (Math.Abs(lech4_6.Value) / arrCount[5])) * 100;
							}
							if (data.Idc3 != null)
							{
								data.Idc3 = Math.Max(Math.Max((Math.Abs(lech7_8.Value) / arrCount[6]), (Math.Abs(lech8_9.Value) / arrCount[7])), (Math.Abs(lech7_9.Value) / arrCount[8])) * 100;
							}
							if (data.Idc4 != null)
							{
								data.Idc4 = Math.Max(Math.Max((Math.Abs(lech10_11.Value) / arrCount[9]), (Math.Abs(lech11_12.Value) / arrCount[10])), (Math.Abs(lech10_12.Value) / arrCount[11])) * 100;
							}
						}
						// One chart object is shared by every log of the group, so a later change
						// through any log reaches them all.
						Microcharts.BarChart bieuDoLechDong = CreateBarchartLechDong(data);
						foreach (DeviceLog log in group)
						{
							log.BieuDoLechDong = bieuDoLechDong;
						}
						data.BieuDoLechDong = bieuDoLechDong;
						listDataChart.Add(data);
					}
				}
				// The highest per-device maximum becomes the shared scale. An all-zero result is
				// raised to 1 to keep the scale positive.
				double maxValue = listDataChart.Max(p => (float?)p.BieuDoLechDong.MaxValue) ?? 0;
				if (maxValue == 0)
				{
					maxValue = 1;
				}
				// Writing through the logs reaches every group's chart. Logs without a chart are
				// skipped.
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].BieuDoLechDong != null)
					{
						list[i].BieuDoLechDong.MaxValue = (float)maxValue;
					}
				}
			}
		}

		private void LoadBieuDoMaxI(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				var listDevice = list.GroupBy(p => p.IdDevice);
				foreach (var grp in listDevice)
				{
					// This DeviceLog only carries the maxima for chart building and is never added
					// to the list.
					DeviceLog d = new DeviceLog();
					d.IS1 = grp.Max(p => p.IS1);
					d.IS2 = grp.Max(p => p.IS2);
					d.IS3 = grp.Max(p => p.IS3);
					d.IS4 = grp.Max(p => p.IS4);
					d.IS5 = grp.Max(p => p.IS5);
					d.IS6 = grp.Max(p => p.IS6);
					d.IS7 = grp.Max(p => p.IS7);
					d.IS8 = grp.Max(p => p.IS8);
					d.IS9 = grp.Max(p => p.IS9);
					d.IS10 = grp.Max(p => p.IS10);
					d.IS11 = grp.Max(p => p.IS11);
					d.IS12 = grp.Max(p => p.IS12);
					d.IS13 = grp.Max(p => p.IS13);
					d.IS14 = grp.Max(p => p.IS14);
					d.IS15 = grp.Max(p => p.IS15);
					d.IS16 = grp.Max(p => p.IS16);
					d.IS17 = grp.Max(p => p.IS17);
					d.IS18 = grp.Max(p => p.IS18);
					d.IS19 = grp.Max(p => p.IS19);
					d.IS20 = grp.Max(p => p.IS20);
					d.IS21 = grp.Max(p => p.IS21);
					d.IS22 = grp.Max(p => p.IS22);
					d.IS23 = grp.Max(p => p.IS23);
					d.IS24 = grp.Max(p => p.IS24);

					// One chart instance is shared by all logs of the device, so a later MaxValue
					// change reaches all of them at once.
					var c = CreateBarchartMaxI(d);
					foreach (var item in grp)
					{
						item.BieuDoMaxI = c;
					}
				}

				// The largest scale across all devices wins: charts with MaxValue 8 and 12 both
				// end up at 12. A zero maximum becomes 1, so the shared scale is never zero.
				double maxValue = list.Max(p => p.BieuDoMaxI.MaxValue);
				if (maxValue == 0)
				{
					maxValue = 1;
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].BieuDoMaxI != null)
					{
						list[i].BieuDoMaxI.MaxValue = (float)maxValue;
					}
				}

			}
		}

		private void LoadBieuDoMaxV(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				var listDevice = list.GroupBy(p => p.IdDevice);
				foreach (var grp in listDevice)
				{
					DeviceLog d = new DeviceLog();
					// Readings of 1000 or more are dropped before taking each channel's peak, so
					// only values below 1000 can set it.
					d.Vdc1 = grp.Where(p=>p.Vdc1 < 1000).Max(p => p.Vdc1);
					d.Vdc2 = grp.Where(p => p.Vdc2 < 1000).Max(p => p.Vdc2);
					d.Vdc3 = grp.Where(p => p.Vdc3 < 1000).Max(p => p.Vdc3);
					d.Vdc4 = grp.Where(p => p.Vdc4 < 1000).Max(p => p.Vdc4);
					d.Vdc5 = grp.Where(p => p.Vdc5 < 1000).Max(p => p.Vdc5);
					d.Vdc6 = grp.Where(p => p.Vdc6 < 1000).Max(p => p.Vdc6);
					d.Vdc7 = grp.Where(p => p.Vdc7 < 1000).Max(p => p.Vdc7);
					d.Vdc8 = grp.Where(p => p.Vdc8 < 1000).Max(p => p.Vdc8);
					d.Vdc9 = grp.Where(p => p.Vdc9 < 1000).Max(p => p.Vdc9);
					d.Vdc10 = grp.Where(p => p.Vdc10 < 1000).Max(p => p.Vdc10);
					d.Vdc11 = grp.Where(p => p.Vdc11 < 1000).Max(p => p.Vdc11);
					d.Vdc12 = grp.Where(p => p.Vdc12 < 1000).Max(p => p.Vdc12);

					var c = CreateBarchartVdc(d);
					foreach (var item in grp)
					{
						item.BieuDoMaxV = c;
					}
				}

				// This uses the same shared-scale step as the current charts, applied to the
				// voltage charts.
				double maxValue = list.Max(p => p.BieuDoMaxV.MaxValue);
				if (maxValue == 0)
				{
					maxValue = 1;
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].BieuDoMaxV != null)
					{
						list[i].BieuDoMaxV.MaxValue = (float)maxValue;
					}
				}
			}
		}

		private void LoadBieuDoMaxP(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				var listDevice = list.GroupBy(p => p.IdDevice);
				foreach (var grp in listDevice)
				{
					DeviceLog d = new DeviceLog();
					// This is the peak of each reading's voltage times current, not the product of
					// separate peaks. Readings (500 V, 2 A) and (400 V, 3 A) give 1200, not 1500.
					// The product is stored in Vdc and Idc is set to 1, so Vdc times Idc on d
					// equals that peak.
					d.Vdc1 = grp.Max(p => p.Vdc1 * p.Idc1);
					d.Idc1 = 1;
					d.Vdc2 = grp.Max(p => p.Vdc2 * p.Idc2);
					d.Idc2 = 1;
					d.Vdc3 = grp.Max(p => p.Vdc3 * p.Idc3);
					d.Idc3 = 1;
					d.Vdc4 = grp.Max(p => p.Vdc4 * p.Idc4);
					d.Idc4 = 1;
					d.Vdc5 = grp.Max(p => p.Vdc5 * p.Idc5);
					d.Idc5 = 1;
					d.Vdc6 = grp.Max(p => p.Vdc6 * p.Idc6);
					d.Idc6 = 1;
					d.Vdc7 = grp.Max(p => p.Vdc7 * p.Idc7);
					d.Idc7 = 1;
					d.Vdc8 = grp.Max(p => p.Vdc8 * p.Idc8);
					d.Idc8 = 1;
					d.Vdc9 = grp.Max(p => p.Vdc9 * p.Idc9);
					d.Idc9 = 1;
					d.Vdc10 = grp.Max(p => p.Vdc10 * p.Idc10);
					d.Idc10 = 1;
					d.Vdc11 = grp.Max(p => p.Vdc11 * p.Idc11);
					d.Idc11 = 1;
					d.Vdc12 = grp.Max(p => p.Vdc12 * p.Idc12);
					d.Idc12 = 1;

					var c = CreateBarchartPdc(d);
					foreach (var item in grp)
					{
						item.BieuDoMaxP = c;
					}
				}

				// This uses the same shared-scale step, applied to the power charts, with 1 as the
				// fallback for a zero maximum.
				double maxValue = list.Max(p => p.BieuDoMaxP.MaxValue);
				if (maxValue == 0)
				{
					maxValue = 1;
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].BieuDoMaxP != null)
					{
						list[i].BieuDoMaxP.MaxValue = (float)maxValue;
					}
				}
			}
		}

        private void LoadBieuDoLechDongTrungBinh(List<DeviceLog> list)
        {
            if (list != null && list.Count > 0)
            {
                // listTongHop holds the running deviation sums and listCount the matching reading
                // counts, one entry per device, in the same order.
                List<DeviceLog> listTongHop = new List<DeviceLog>();
                List<DeviceLog> listCount = new List<DeviceLog>();
                var listDevice = list.GroupBy(p => p.IdDevice);
                var listBlock = list.GroupBy(p => p.NumBlock);
                foreach (var item in listDevice)
                {
                    var sums = new DeviceLog();
                    var counts = new DeviceLog();
                    counts.IdDevice = item.Key;
                    sums.IdDevice = item.Key;
                    // Channels are zeroed only when some log of the device has a value in
                    // property IS1..IS24, so only those slots can accumulate later.
                    for (int i = 1; i <= 24; i++)
                    {
                        if (item.Any(p => p["IS" + i.ToString()] != null))
                        {
                            sums.ISA[i - 1] = 0;
                            counts.ISA[i - 1] = 0;
                        }

                    }
                    listTongHop.Add(sums);
                    listCount.Add(counts);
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
                            foreach (var log in item)
                            {
                                if (log.Status == 0)
                                {
                                    for (int i = 0; i < 24; i++)
                                    {
                                        if (log.ISA[i] > 2)
                                        {
                                            sum = sum + log.ISA[i].Value;
                                            count++;
                                        }
                                    }
                                }
                            }
                            var average = sum / count;
                            var deviation = 0.0;
                            foreach (var log in item)
                            {
                                if (log.Status == 0)
                                {
                                    for (int i = 0; i < 24; i++)
                                    {
                                        if (log.ISA[i] > 2)
                                        {
                                            // Adds each reading's absolute deviation as a
                                            // percentage of the block average. Example: readings
                                            // 10 and 12 give an average of 11 and about 9.09
                                            // percent each.
                                            deviation += Math.Abs(log.ISA[i].Value - average) / average * 100;
                                        }
                                    }
                                }
                            }
                            // Keeps the block only if the mean absolute deviation is under 10
                            // percent. The example above, at 9.09, passes.
                            if (deviation / count < 10)
                            {
                                foreach (var log in item)
                                {
                                    if (log.Status == 0)
                                    {
                                        var itemSum = listTongHop.Find(p => p.IdDevice == log.IdDevice);
                                        var itemCount = listCount.Find(p => p.IdDevice == log.IdDevice);
                                        for (int i = 0; i < 24; i++)
                                        {
                                            if (log.ISA[i] > 2)
                                            {
                                                // Adds a signed fraction, not a percentage, so 10
                                                // against 11 adds about -0.0909. The *100 is applied
                                                // later, after averaging.
                                                itemSum.ISA[i] = itemSum.ISA[i].Value + (log.ISA[i].Value - average) / average;
                                                itemCount.ISA[i] = itemCount.ISA[i].Value + 1;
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
                        if (listCount[i].ISA[k] > 0)
                        {
                            // Mean fraction times 100 gives the average percentage deviation. A
                            // single -0.0909 becomes -9.09.
                            listTongHop[i].ISA[k] = listTongHop[i].ISA[k].Value / (listCount[i].ISA[k].Value) * 100;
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
                        list[i].BieuDoLechDongTrungBinh.MaxValue = (float)maximum;
                        list[i].BieuDoLechDongTrungBinh.MinValue = (float)minimum;
                    }
                }
            }
        }

        /// <summary>
        /// Every record needs a Datetime value, and every record of a device with a positive id
        /// needs a Temp value, because .Value is read on both.
        /// </summary>
        private void LoadBieuDoLechDongSangChieuCu(List<WebApi.Entities.DeviceLog> list)
        {
            // A null or empty list leaves everything untouched and builds no charts.
            if (list != null && list.Count > 0)
            {
                var listTemp = new List<WebApi.Entities.DeviceLog>();
                foreach (var group in list.GroupBy(p => p.IdDevice))
                {
                    // Logs with IdDevice 0 or below get no summary and no new chart, and they keep
                    // whatever chart they already had.
                    if (group.Key > 0)
                    {
                        var summary = new DeviceLog();

                        summary.IdDevice = group.Key;
                        // Each measured field of the summary takes the group's maximum, while
                        // Status and Fault_code are set to 0.
                        summary.Temp = group.Max(p => p.Temp.Value);
                        summary.Status = 0;
                        summary.IdDevice = group.First().IdDevice;
                        summary.Pac = group.Max(p => p.Pac);
                        summary.Fault_code = 0;
                        summary.E_today = group.Max(p => p.E_today);
                        summary.Vac1 = group.Max(p => p.Vac1);
                        summary.Vac2 = group.Max(p => p.Vac2);
                        summary.Vac3 = group.Max(p => p.Vac3);
                        summary.F = group.Max(p => p.F);

                        // Index k is the pair for Idc(k+1), made of strings IS(2k+1) and IS(2k+2),
                        // and it counts qualifying readings from both windows together.
                        var count = new int[12];

                        // Holds only the afternoon sums, because morning sums build up directly in
                        // the summary's Idc properties.
                        var total = new double[12];

                        foreach (var log in group)
                        {
                            // The morning window includes 9:00 exactly, and the afternoon window
                            // includes 15:00. Readings strictly between the two are skipped and
                            // are not counted.
                            if(log.Datetime.Value.TimeOfDay <= new TimeSpan(9, 0, 0))
                            {
                                // Chi so hien tai (dong bo)
                                if (summary.Idc1 == null) {
                                    // A slot that is still null stays null under +=, so a slot
                                    // becomes 0.0 on the first record once some record of the
                                    // device carries a value for that Idc. This step runs again on
                                    // each record for as long as Idc1 is null.
                                    for (int i = 1; i <= 12; i++) { if (group.Any(p => p["Idc" + i] != null) && summary["Idc" + i] == null) { summary["Idc" + i] = 0.0; } } }

                                // Idc1
                                if (log.IS1 > 2 && log.IS2 > 2)
                                {
                                    // The morning ratio is twice the difference over the sum,
                                    // taken as odd string minus even string. For example, IS1=6
                                    // and IS2=4 give (2/10)*2 = 0.4.
                                    summary.Idc1 += (((log.IS1 - log.IS2) / (log.IS1 + log.IS2)) * 2);

                                    count[0]++;
                                }

                                // Idc2
                                if (log.IS3 > 2 && log.IS4 > 2)
                                {
                                    summary.Idc2 += (((log.IS3 - log.IS4) / (log.IS3 + log.IS4)) * 2);

                                    count[1]++;
                                }

                                // Idc3
                                if (log.IS5 > 2 && log.IS6 > 2)
                                {
                                    summary.Idc3 += (((log.IS5 - log.IS6) / (log.IS5 + log.IS6)) * 2);

                                    count[2]++;
                                }

                                // Idc4
                                if (log.IS7 > 2 && log.IS8 > 2)
                                {
                                    summary.Idc4 += (((log.IS7 - log.IS8) / (log.IS7 + log.IS8)) * 2);

                                    count[3]++;
                                }

                                // Idc5
                                if (log.IS9 > 2 && log.IS10 > 2)
                                {
                                    summary.Idc5 += (((log.IS9 - log.IS10) / (log.IS9 + log.IS10)) * 2);

                                    count[4]++;
                                }

                                // Idc6
                                if (log.IS11 > 2 && log.IS12 > 2)
                                {
                                    summary.Idc6 += (((log.IS11 - log.IS12) / (log.IS11 + log.IS12)) * 2);

                                    count[5]++;
                                }

                                // Idc7
                                if (log.IS13 > 2 && log.IS14 > 2)
                                {
                                    summary.Idc7 += (((log.IS13 - log.IS14) / (log.IS13 + log.IS14)) * 2);

                                    count[6]++;
                                }

                                // Idc8
                                if (log.IS15 > 2 && log.IS16 > 2)
                                {
                                    summary.Idc8 += (((log.IS15 - log.IS16) / (log.IS15 + log.IS16)) * 2);

                                    count[7]++;
                                }

                                // Idc9
                                if (log.IS17 > 2 && log.IS18 > 2)
                                {
                                    summary.Idc9 += (((log.IS17 - log.IS18) / (log.IS17 + log.IS18)) * 2);

                                    count[8]++;
                                }

                                // Idc10
                                if (log.IS19 > 2 && log.IS20 > 2)
                                {
                                    summary.Idc10 += (((log.IS19 - log.IS20) / (log.IS19 + log.IS20)) * 2);

                                    count[9]++;
                                }

                                // Idc11
                                if (log.IS21 > 2 && log.IS22 > 2)
                                {
                                    summary.Idc11 += (((log.IS21 - log.IS22) / (log.IS21 + log.IS22)) * 2);

                                    count[10]++;
                                }

                                // Idc12
                                if (log.IS23 > 2 && log.IS24 > 2)
                                {
                                    summary.Idc12 += (((log.IS23 - log.IS24) / (log.IS23 + log.IS24)) * 2);

                                    count[11]++;
                                }
                            }

                            // The afternoon sign is reversed to even string minus odd string. For
                            // example, IS1=4 and IS2=6 give (2/10)*2 = 0.4. The > 2 checks are
                            // false for null, so .Value always has a number here.
                            if (log.Datetime.Value.TimeOfDay >= new TimeSpan(15, 0, 0))
                            {
                                // Chi so hien tai (dong bo)
                                if (summary.Idc1 == null)
                                {
                                    for (int i = 1; i <= 12; i++) { if (group.Any(p => p["Idc" + i] != null) && summary["Idc" + i] == null) { summary["Idc" + i] = 0.0; } }
                                }

                                if (log.IS1 > 2 && log.IS2 > 2)
                                {
                                    total[0] += (((log.IS2 - log.IS1) / (log.IS1 + log.IS2)) * 2).Value;

                                    count[0]++;
                                }

                                // Idc2
                                if (log.IS3 > 2 && log.IS4 > 2)
                                {
                                    total[1] += (((log.IS4 - log.IS3) / (log.IS3 + log.IS4)) * 2).Value;

                                    count[1]++;
                                }

                                // Idc3
                                if (log.IS5 > 2 && log.IS6 > 2)
                                {
                                    total[2] += (((log.IS6 - log.IS5) / (log.IS5 + log.IS6)) * 2).Value;

                                    count[2]++;
                                }

                                // Idc4
                                if (log.IS7 > 2 && log.IS8 > 2)
                                {
                                    total[3] += (((log.IS8 - log.IS7) / (log.IS7 + log.IS8)) * 2).Value;

                                    count[3]++;
                                }

                                // Idc5
                                if (log.IS9 > 2 && log.IS10 > 2)
                                {
                                    total[4] += (((log.IS10 - log.IS9) / (log.IS9 + log.IS10)) * 2).Value;

                                    count[4]++;
                                }

                                // Idc6
                                if (log.IS11 > 2 && log.IS12 > 2)
                                {
                                    total[5] += (((log.IS12 - log.IS11) / (log.IS11 + log.IS12)) * 2).Value;

                                    count[5]++;
                                }

                                // Idc7
                                if (log.IS13 > 2 && log.IS14 > 2)
                                {
                                    total[6] += (((log.IS14 - log.IS13) / (log.IS13 + log.IS14)) * 2).Value;

                                    count[6]++;
                                }

                                // Idc8
                                if (log.IS15 > 2 && log.IS16 > 2)
                                {
                                    total[7] += (((log.IS16 - log.IS15) / (log.IS15 + log.IS16)) * 2).Value;

                                    count[7]++;
                                }

                                // Idc9
                                if (log.IS17 > 2 && log.IS18 > 2)
                                {
                                    total[8] += (((log.IS18 - log.IS17) / (log.IS17 + log.IS18)) * 2).Value;

                                    count[8]++;
                                }

                                // Idc10
                                if (log.IS19 > 2 && log.IS20 > 2)
                                {
                                    total[9] += (((log.IS20 - log.IS19) / (log.IS19 + log.IS20)) * 2).Value;

                                    count[9]++;
                                }

                                // Idc11
                                if (log.IS21 > 2 && log.IS22 > 2)
                                {
                                    total[10] += (((log.IS22 - log.IS21) / (log.IS21 + log.IS22)) * 2).Value;

                                    count[10]++;
                                }

                                // Idc12
                                if (log.IS23 > 2 && log.IS24 > 2)
                                {
                                    total[11] += (((log.IS24 - log.IS23) / (log.IS23 + log.IS24)) * 2).Value;

                                    count[11]++;
                                }
                            }

                        }

                        // A pair with no qualifying reading keeps its slot as it was, either null
                        // or 0.0, and so does a pair whose Idc no record carries.
                        for (int i = 1; i <= 12; i++)
                        {
                            if (count[i - 1] > 0 && summary["Idc" + i] != null)
                            {
                                // The absolute value is applied to each window's sum, not to each
                                // reading, so readings of opposite sign within a window cancel
                                // out. For example, a morning sum of 0.4 and an afternoon total of
                                // 0.4 with count 2 give (0.4+0.4)/2*100 = 40.
                                summary["Idc" + i] = (Math.Abs((double)summary["Idc" + i]) + Math.Abs(total[i - 1])) / count[i - 1] * 100;
                            }
                        }

                        // The chart is built only after every Idc slot of the summary holds its
                        // final score.
                        var chart = CreateBarchartLechDong(summary);

                        foreach (var log in group)
                        {
                            // The same chart object is given to every raw log of the device, so
                            // rescaling it through the input list also reaches the summary.
                            log.BieuDoLechDongSangChieu = chart;
                        }

                        summary.BieuDoLechDongSangChieu = chart;

                        listTemp.Add(summary);
                    }
                }

                var max = 0.0;

                // With no device of a positive id there is no chart, and the maximum stays 0.
                max = listTemp.Max(p => (float?)p.BieuDoLechDongSangChieu.MaxValue) ?? 0;

                if(max == 0)
                {
                    // When every chart peaks at 0, the shared maximum becomes 1, so no chart is
                    // given a maximum of 0.
                    max = 1;
                }

                // This loop walks the raw list, so a device's shared chart is set once per log,
                // each time to the same value. Logs with no chart are skipped.
                for (var i = 0; i < list.Count; i++)
                {
                    if (list[i].BieuDoLechDongSangChieu != null)
                    {
                        list[i].BieuDoLechDongSangChieu.MaxValue = (float)max;
                    }
                }
            }
        }

        /// <summary>
        /// Returns nothing and works by mutating its input: each entry of a device with a positive
        /// id receives that device's chart, and all charts end with the same MaxValue.
        /// </summary>
        private void LoadBieuDoLechDongSangChieu(List<DeviceLog> list)
        {
            // A null or empty list leaves every entry untouched.
            if (list != null && list.Count > 0)
            {
                // Holds one summary per device; it is only used afterwards to find the largest
                // chart maximum.
                List<DeviceLog> listdevice = new List<DeviceLog>();
                // Each group holds all entries of one device, in list order.
                foreach (var devicelogs in list.GroupBy(p => p.IdDevice))
                {
                    // Groups with a key of 0 or below are skipped, so their entries get no chart
                    // and are ignored by the final MaxValue pass.
                    if (devicelogs.Key > 0)
                    {
                        // The new summary starts with every Idc field unset, which the
                        // initialisation step below relies on.
                        var devicelog = new DeviceLog();
                        devicelog.IdDevice = devicelogs.Key;
                        devicelog.IdDevice = devicelogs.First().IdDevice;
                        // Measured fields take the maximum over the device's entries; Temp is read
                        // through .Value.
                        devicelog.Temp = devicelogs.Max(p => p.Temp.Value);
                        // Status and Fault_code are set to 0 instead of being aggregated.
                        devicelog.Status = 0;
                        devicelog.Pac = devicelogs.Max(p => p.Pac);
                        devicelog.Fault_code = 0;
                        devicelog.E_today = devicelogs.Max(p => p.E_today);
                        devicelog.Vac1 = devicelogs.Max(p => p.Vac1);
                        devicelog.Vac2 = devicelogs.Max(p => p.Vac2);
                        devicelog.Vac3 = devicelogs.Max(p => p.Vac3);
                        devicelog.F = devicelogs.Max(p => p.F);
                        // Defaults to layout 2. When TypeDevice exceeds 1, the layout is its
                        // ten-thousands digits modulo 100, taken from list[0]; for example, 30512
                        // / 10000 = 3 and 3 % 100 = 3. Layouts other than 2 or 3 accumulate
                        // nothing.
                        var type = 2;
                        if (list[0].TypeDevice > 1)
                        {
                            type = (list[0].TypeDevice.Value / 10000) % 100;
                        }
                        // Slots 0 to 11 count how many readings passed the threshold test for each
                        // comparison, and each slot is the divisor for its matching sum.
                        int[] arrCount = new int[24];
                        // These running sums are used only by layout 3, where three comparisons
                        // feed each of Idc1 to Idc4. They start at 0, so += never meets null.
                        double? lech1_2 = 0;
                        double? lech2_3 = 0;
                        double? lech1_3 = 0;
                        double? lech4_5 = 0;
                        double? lech5_6 = 0;
                        double? lech4_6 = 0;
                        double? lech7_8 = 0;
                        double? lech8_9 = 0;
                        double? lech7_9 = 0;
                        double? lech10_11 = 0;
                        double? lech11_12 = 0;
                        double? lech10_12 = 0;
                        foreach (var log in devicelogs)
                        {
                            // sign is +1 for morning readings and -1 for afternoon readings.
                            var sign = 1;
                            // Skips readings strictly between 9:00 and 15:00; a reading at 12:30
                            // is dropped, while exactly 9:00 counts as morning and exactly 15:00
                            // as afternoon.
                            if (!(log.Datetime.Value.TimeOfDay <= new TimeSpan(9, 00, 00) || log.Datetime.Value.TimeOfDay >= new TimeSpan(15, 00, 00)))
                            {
                                continue;
                            }
                            // With the sign flipped, an imbalance that is the same in the morning
                            // and the afternoon cancels out. A ratio of +0.4 at 8:00 and +0.4 at
                            // 16:00 adds +0.4 and then -0.4, giving 0.
                            if (log.Datetime.Value.TimeOfDay >= new TimeSpan(15, 00, 00))
                            {
                                sign = -1;
                            }
                            // Lifted += on a null double? stays null, so a field must be 0.0
                            // before it can accumulate. This step runs for each entry until Idc1
                            // has been set; on the first entry it sets every channel that some
                            // entry of the device carries.
                            if (devicelog.Idc1 == null)
                            {
                                for (int i = 1; i < 13; i++)
                                {

                                    // A field is set to 0.0 only when an entry of the device
                                    // carries a value and the summary field is still null, so a
                                    // running sum is never reset.
                                    if (devicelogs.Any(p => p["Idc" + i.ToString()] != null) && devicelog["Idc" + i.ToString()] == null)
                                    {
                                        devicelog["Idc" + i.ToString()] = 0.0;
                                    }
                                }
                            }
                            // If anything in one entry throws, the exception is swallowed. Sums
                            // already added for that entry stay, and the loop moves to the next
                            // entry.
                            try
                            {
                                // Layout 2 compares adjacent readings, (IS1, IS2) up to (IS23,
                                // IS24), and writes each result straight into Idc1 to Idc12.
                                if (type == 2)
                                {
                                    // Both readings must exceed 2, which keeps the divisor a + b
                                    // positive. The added term is ((sign * (a - b)) / (a + b)) * 2,
                                    // so equal readings add 0.
                                    if (log.IS1 > 2 && log.IS2 > 2)
                                    {
                                        devicelog.Idc1 += (sign * (log.IS1 - log.IS2) / (log.IS1 + log.IS2) * 2);
                                        arrCount[0]++;
                                    }
                                    if (log.IS3 > 2 && log.IS4 > 2)
                                    {
                                        devicelog.Idc2 += (sign * (log.IS3 - log.IS4) / (log.IS3 + log.IS4) * 2);
                                        arrCount[1]++;
                                    }
                                    if (log.IS5 > 2 && log.IS6 > 2)
                                    {
                                        devicelog.Idc3 += (sign * (log.IS5 - log.IS6) / (log.IS5 + log.IS6) * 2);
                                        arrCount[2]++;
                                    }
                                    if (log.IS7 > 2 && log.IS8 > 2)
                                    {
                                        devicelog.Idc4 += (sign * (log.IS7 - log.IS8) / (log.IS7 + log.IS8) * 2);
                                        arrCount[3]++;
                                    }
                                    if (log.IS9 > 2 && log.IS10 > 2)
                                    {
                                        devicelog.Idc5 += (sign * (log.IS9 - log.IS10) / (log.IS9 + log.IS10) * 2);
                                        arrCount[4]++;
                                    }
                                    if (log.IS11 > 2 && log.IS12 > 2)
                                    {
                                        devicelog.Idc6 += (sign * (log.IS11 - log.IS12) / (log.IS11 + log.IS12) * 2);
                                        arrCount[5]++;
                                    }
                                    if (log.IS13 > 2 && log.IS14 > 2)
                                    {
                                        devicelog.Idc7 += (sign * (log.IS13 - log.IS14) / (log.IS13 + log.IS14) * 2);
                                        arrCount[6]++;
                                    }
                                    if (log.IS15 > 2 && log.IS16 > 2)
                                    {
                                        devicelog.Idc8 += (sign * (log.IS15 - log.IS16) / (log.IS15 + log.IS16) * 2);
                                        arrCount[7]++;
                                    }
                                    if (log.IS17 > 2 && log.IS18 > 2)
                                    {
                                        devicelog.Idc9 += (sign * (log.IS17 - log.IS18) / (log.IS17 + log.IS18) * 2);
                                        arrCount[8]++;
                                    }
                                    if (log.IS19 > 2 && log.IS20 > 2)
                                    {
                                        devicelog.Idc10 += (sign * (log.IS19 - log.IS20) / (log.IS19 + log.IS20) * 2);
                                        arrCount[9]++;
                                    }
                                    if (log.IS21 > 2 && log.IS22 > 2)
                                    {
                                        devicelog.Idc11 += (sign * (log.IS21 - log.IS22) / (log.IS21 + log.IS22) * 2);
                                        arrCount[10]++;
                                    }
                                    if (log.IS23 > 2 && log.IS24 > 2)
                                    {
                                        devicelog.Idc12 += (sign * (log.IS23 - log.IS24) / (log.IS23 + log.IS24) * 2);
                                        arrCount[11]++;
                                    }
                                }
                                else if (type == 3)
                                {
                                    // Layout 3 splits IS1 to IS12 into groups of three and
                                    // compares each group in all three pairs: (1,2), (2,3) and
                                    // (1,3), then likewise for 4-6, 7-9 and 10-12. The results go
                                    // into lech1_2 to lech10_12 rather than into the summary.
                                    if (log.IS1 > 2 && log.IS2 > 2)
                                    {
                                        lech1_2 += (sign * (log.IS1 - log.IS2) / (log.IS1 + log.IS2) * 2);
                                        arrCount[0]++;
                                    }
                                    if (log.IS2 > 2 && log.IS3 > 2)
                                    {
                                        lech2_3 += (sign * (log.IS2 - log.IS3) / (log.IS2 + log.IS3) * 2);
                                        arrCount[1]++;
                                    }
                                    if (log.IS1 > 2 && log.IS3 > 2)
                                    {
                                        lech1_3 += (sign * (log.IS1 - log.IS3) / (log.IS1 + log.IS3) * 2);
                                        arrCount[2]++;
                                    }
                                    if (log.IS4 > 2 && log.IS5 > 2)
                                    {
                                        lech4_5 += (sign * (log.IS4 - log.IS5) / (log.IS4 + log.IS5) * 2);
                                        arrCount[3]++;
                                    }
                                    if (log.IS5 > 2 && log.IS6 > 2)
                                    {
                                        lech5_6 += (sign * (log.IS5 - log.IS6) / (log.IS5 + log.IS6) * 2);
                                        arrCount[4]++;
                                    }
                                    if (log.IS4 > 2 && log.IS6 > 2)
                                    {
                                        lech4_6 += (sign * (log.IS4 - log.IS6) / (log.IS4 + log.IS6) * 2);
                                        arrCount[5]++;
                                    }
                                    if (log.IS7 > 2 && log.IS8 > 2)
                                    {
                                        lech7_8 += (sign * (log.IS7 - log.IS8) / (log.IS7 + log.IS8) * 2);
                                        arrCount[6]++;
                                    }
                                    if (log.IS8 > 2 && log.IS9 > 2)
                                    {
                                        lech8_9 += (sign * (log.IS8 - log.IS9) / (log.IS8 + log.IS9) * 2);
                                        arrCount[7]++;
                                    }
                                    if (log.IS7 > 2 && log.IS9 > 2)
                                    {
                                        lech7_9 += (sign * (log.IS7 - log.IS9) / (log.IS7 + log.IS9) * 2);
                                        arrCount[8]++;
                                    }
                                    if (log.IS10 > 2 && log.IS11 > 2)
                                    {
                                        lech10_11 += (sign * (log.IS10 - log.IS11) / (log.IS10 + log.IS11) * 2);
                                        arrCount[9]++;
                                    }
                                    if (log.IS11 > 2 && log.IS12 > 2)
                                    {
                                        lech11_12 += (sign * (log.IS11 - log.IS12) / (log.IS11 + log.IS12) * 2);
                                        arrCount[10]++;
                                    }
                                    if (log.IS10 > 2 && log.IS12 > 2)
                                    {
                                        lech10_12 += (sign * (log.IS10 - log.IS12) / (log.IS10 + log.IS12) * 2);
                                        arrCount[11]++;
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // For layout 2, each field becomes its absolute sum divided by its count,
                        // times 100. For example, sums of +0.4 and -0.1 over 2 readings give |0.3|
                        // / 2 * 100 = 15. If a read or conversion throws, the remaining channels
                        // keep their raw sums.
                        try
                        {

                            if (type == 2)
                            {
                                for (int i = 1; i < 13; i++)
                                {
                                    // A count of 0 leaves the field unchanged, as 0.0 or null, and
                                    // a channel that no entry carries stays null.
                                    if (arrCount[i - 1] > 0 && devicelog["Idc" + i.ToString()] != null)
                                    {
                                        devicelog["Idc" + i.ToString()] = Math.Abs((double)devicelog["Idc" + i.ToString()]) / arrCount[i - 1] * 100;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        // Layout 3 reduces each group of three comparisons to its worst one.
                        if (type == 3)
                        {
                            for (int i = 1; i < 13; i++)
                            {
                                // Raising empty counts to 1 avoids division by zero. A sum that
                                // counted nothing is still 0, so it yields 0.
                                if (arrCount[i - 1] == 0)
                                {
                                    arrCount[i - 1] = 1;
                                }
                            }
                            // Only fields initialised earlier are written. Each one is the largest
                            // of its three averaged comparisons times 100; averages of 0.05, 0.12
                            // and 0.08 give 12. Idc5 to Idc12 keep whatever initialisation left
                            // them.
                            if (devicelog.Idc1 != null)
                            {
                                devicelog.Idc1 = Math.Max(Math.Max(Math.Abs(lech1_2.Value) / arrCount[0], Math.Abs(lech2_3.Value) / arrCount[1]), Math.Abs(lech1_3.Value) / arrCount[2]) * 100;
                            }
                            if (devicelog.Idc2 != null)
                            {
                                devicelog.Idc2 = Math.Max(Math.Max(Math.Abs(lech4_5.Value) / arrCount[3], Math.Abs(lech5_6.Value) / arrCount[4]), Math.Abs(lech4_6.Value) / arrCount[5]) * 100;
                            }
                            if (devicelog.Idc3 != null)
                            {
                                devicelog.Idc3 = Math.Max(Math.Max(Math.Abs(lech7_8.Value) / arrCount[6], Math.Abs(lech8_9.Value) / arrCount[7]), Math.Abs(lech7_9.Value) / arrCount[8]) * 100;
                            }
                            if (devicelog.Idc4 != null)
                            {
                                devicelog.Idc4 = Math.Max(Math.Max(Math.Abs(lech10_11.Value) / arrCount[9], Math.Abs(lech11_12.Value) / arrCount[10]), Math.Abs(lech10_12.Value) / arrCount[11]) * 100;
                            }
                        }
                        // The chart is built only after every Idc field of the summary holds its
                        // final value.
                        var bieudolechdongsangchieu = CreateBarchartLechDong(devicelog);
                        // Every raw entry of the device receives the same chart object, not a
                        // copy.
                        foreach (var item in devicelogs)
                        {
                            item.BieuDoLechDongSangChieu = bieudolechdongsangchieu;
                        }
                        devicelog.BieuDoLechDongSangChieu = bieudolechdongsangchieu;
                        listdevice.Add(devicelog);
                    }
                }
                // Finds the largest chart maximum across all summarised devices, so the final pass
                // can give every chart one common scale.
                double maxval = listdevice.Max(p => (float?)p.BieuDoLechDongSangChieu.MaxValue) ?? 0;
                // If every chart peaks at 0, the shared maximum becomes 1 instead, which keeps the
                // common scale non-zero.
                if (maxval == 0)
                {
                    maxval = 1;
                }
                // Walks the raw entries, not the summaries. Entries of one device share a chart
                // object, and that object is also held by the summary, so each chart is updated
                // once per entry and ends with the same value.
                for (int i = 0; i < list.Count; i++)
                {
                    // Entries without a chart, such as those from skipped groups, are passed over.
                    if (list[i].BieuDoLechDongSangChieu != null)
                    {
                        list[i].BieuDoLechDongSangChieu.MaxValue = (float)maxval;
                    }
                }
            }
        }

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
                    for (int b = 0; b <listgroup[a].Count(); b++)
                    {
                        // An entry counts as missing when Fault_code is 65535 or E_today has no
                        // value.
                        if (listgroup[a].ToList()[b].Fault_code == 65535 || !listgroup[a].ToList()[b].E_today.HasValue)
                        {
                            bool exist = false;
                            // Walks back through earlier groups, nearest first, and stops at the
                            // first entry of the same IdDevice that has valid data. That entry
                            // supplies SN, E_today and E_total.
                            for (var i = a - 1; i > 0; i--)
                            {
                                foreach (var c in listGroup[i])
                                {
                                    if (c.IdDevice == listgroup[a].ToList()[b].IdDevice)
                                    {
                                        if (c.Fault_code != 65535 && c.E_today.HasValue)
                                        {
                                            listgroup[a].ToList()[b].SN = c.SN;
                                            listgroup[a].ToList()[b].E_today = c.E_today;
                                            listgroup[a].ToList()[b].E_total = c.E_total;
                                            // The NumBlock gap divided by 60 gives minutes, which
                                            // then give hours and days. For example, a gap of 7200
                                            // gives 120 minutes and 2 hours.
                                            var minute = (listgroup[a].ToList()[b].NumBlock.Value - c.NumBlock.Value) / 60;
                                            var hour = minute / 60;
                                            var day = hour / 24;
                                            // The largest unit above zero wins: days, then hours,
                                            // then minutes. If minutes is not above zero,
                                            // ThoiGianTruoc is left as it was.
                                            if (day > 0)
                                            {
                                                listgroup[a].ToList()[b].ThoiGianTruoc = day.ToString() + "d " + Resx.AppResources.ago;
                                            }
                                            else
                                            {
                                                if (hour > 0)
                                                {
                                                    listgroup[a].ToList()[b].ThoiGianTruoc = hour.ToString() + "h " + Resx.AppResources.ago;
                                                }
                                                else
                                                {
                                                    if (minute > 0)
                                                    {
                                                        listgroup[a].ToList()[b].ThoiGianTruoc = minute.ToString() + "m " + Resx.AppResources.ago;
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
                                listgroup[a].ToList()[b].ThoiGianTruoc = "1d " + Resx.AppResources.ago;
                            }
                        }
                    }
                }
                return listgroup;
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
                    Color = App.AlistColor[iddevice % 28].ToOxyColor()
                };
                lineSeries.Title = iddevice.ToString();
                lineSeries.StrokeThickness = 2;
                lineSeries.BrokenLineThickness = 2;
                lineSeries.MarkerSize = 2;
                lineSeries.MarkerType = MarkerType.None;
                lineSeries.MarkerStroke = App.AlistColor[iddevice % 28].ToOxyColor();
                lineSeries.MarkerFill = App.AlistColor[iddevice % 28].ToOxyColor();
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

        /// <summary>
        /// Page 0 is a refresh that appends records newer than those already held. Page 1 and
        /// higher load the picked day page by page, and page 1 clears both lists first. The method
        /// rebuilds the plots and labels from the whole list after every call.
        /// </summary>
        private async void LoadData(int page)
        {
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

            // With no data the busy indicator is cleared and the date picker re-enabled before
            // returning, so the user can pick another day.
            if (listDevicelog == null || listDevicelog.Count <= 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                return;
            }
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
                    catch { }
            }
            // Each NumBlock group collects the records of all devices that share that block
            // number.
            listgroup = listDevicelog.GroupBy(p => p.NumBlock).ToList();

            listgroup = FixGroup(listgroup);

            // allPac and allEtoday hold the totals for the last group, and maxP is the largest
            // group total, used as the top of the power axis.
            double allPac = 0, allEtoday = 0, maxP = 0;
            // seriesTong is the total power curve. seriesCanhBao, seriesLoi and seriesLoiMang are areas drawn over it whose heights
            // scale with counts of devices in the warning, fault and 0xffff fault-code states.
            var seriesTong = new AreaSeries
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
            var seriesCanhBao = new AreaSeries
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
            var seriesLoiMang = new AreaSeries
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
            var seriesLoi = new AreaSeries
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
            // seriesViTriLoi places plus markers only at groups that contain the selected serial with the
            // selected fault code.
            var seriesViTriLoi = new LineSeries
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
            // seriesLuoi plots meter IS14 values. seriesTieuThu is derived from seriesLuoi plus the total curve.
            var seriesLuoi = new AreaSeries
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
            var seriesTieuThu = new AreaSeries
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
            // minP is the bottom of the power axis. It starts at 0 and can only move below zero.
            double minP = 0;

            if (listmeter != null && listmeter.Count > 0)
            {
                for (int i = 0; i < listmeter.Count; i++)
                {
                    if (listmeter[i].IS14 < minP && listmeter[i].IS14 != null)
                    {
                        minP = listmeter[i].IS14.Value;
                    }
                    // X is the hour of day as a fraction, so 13:30 gives 13.5; the same mapping is
                    // used by every series.
                    seriesLuoi.Points.Add(new DataPoint(listmeter[i].Datetime.Value.TimeOfDay.TotalHours, listmeter[i].IS14.Value));
                }
                CheckListPoint(seriesLuoi);
            }
            if (listDevicelog != null && listDevicelog.Count > 0)
            {
                foreach (var item in listgroup)
                {
                    double groupPac = 0;
                    // Per group, soloi counts positive fault codes other than 0xffff, socanhbao counts
                    // positive statuses other than 0xffff, soloimang counts fault code 0xffff, and sodangphat
                    // counts devices with Pac above zero.
                    int soloi = 0; int soloimang = 0; int socanhbao = 0; int sodangphat = 0; int sostringloi = 0; var time = DateTime.Now;
                    bool isLoiDaChon = false;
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
                            if (sodangphat == 0)
                            {
                                time = itemlog.Datetime.Value;
                            }
                            groupPac = groupPac + itemlog.Pac.Value;
                            if (itemlog.Fault_code > 0 && itemlog.Fault_code != 0xffff)
                            {
                                soloi++;
                            }
                            if (itemlog.Status > 0 && itemlog.Status != 0xffff)
                            {
                                socanhbao++;
                            }
                            if (itemlog.Pac > 0)
                            {
                                sodangphat++;
                            }
                            if (itemlog.StringLoi > 0)
                            {
                                sostringloi = sostringloi + itemlog.StringLoi.Value;
                            }
                            if (itemlog.Fault_code == 0xffff)
                            {
                                soloimang++;
                            }
                            if (SNLuachon != null && itemlog.SN == SNLuachon && itemlog.Fault_code == FaultLuachon)
                            {
                                isLoiDaChon = true;
                            }
                        }
                        else
                        {
                            groupPac = groupPac + itemlog.IS14.Value;
                        }
                    }
                    if (groupPac > maxP) maxP = groupPac;
                    if (soloi == 0)
                    {
                        seriesLoi.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, 0));
                    }
                    else
                    {
                        // The area height is the average power per producing device times the
                        // number of faulting devices. For example, groupPac 30000, sodangphat 3 and soloi 1
                        // give 10000. With no producing device the height is 0.
                        seriesLoi.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, (sodangphat == 0 ? 0 : groupPac / sodangphat) * soloi));
                    }
                    if (socanhbao == 0)
                    {
                        seriesCanhBao.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, 0));
                    }
                    else
                    {
                        seriesCanhBao.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, (sodangphat == 0 ? 0 : groupPac / sodangphat) * socanhbao));
                    }
                    if (soloimang == 0)
                    {
                        seriesLoiMang.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, 0));
                    }
                    else
                    {
                        seriesLoiMang.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, (sodangphat == 0 ? 0 : groupPac / sodangphat) * soloimang));
                    }
                    if (isLoiDaChon)
                    {
                        // The marker sits at half the group total so it stays inside the area.
                        seriesViTriLoi.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, groupPac / 2));
                    }
                    seriesTong.Points.Add(new DataPoint(time.TimeOfDay.TotalHours, groupPac));
                }
                DateTime startOfData = DateTime.Now.Date.Subtract(TimeSpan.FromDays(1));
                string formatString = "H:mm";
                // The axis value is in hours. Only
                // the time of day is formatted, so 3 shows as "3:00" and 13.5 as "13:30".
                Func<double, string> labelFormatter = (hours) =>
                {
                    return startOfData.Add(TimeSpan.FromHours(hours)).ToString(formatString);
                };
                plotDoThiTong = new PlotModel();
                // The time axis always spans the full day, 0 to 24 hours, with a label every 3
                // hours.
                plotDoThiTong.Axes.Add(new OxyPlot.Axes.LinearAxis
                {
                    LabelFormatter = labelFormatter,
                    IsZoomEnabled = true,
                    Position = AxisPosition.Bottom,
                    Maximum = 24,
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
                // The power axis runs from minP to the largest group total, with ten major steps.
                plotDoThiTong.Axes.Add(new OxyPlot.Axes.LinearAxis
                {
                    Position = AxisPosition.Left,
                    Maximum = maxP,
                    Minimum = minP,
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
                plotDoThiTong.Legends.Add(new OxyPlot.Legends.Legend { LegendTextColor = OxyColor.FromArgb(180, 0, 0, 0), LegendTitleColor = OxyColor.FromArgb(180, 0, 0, 0) });
                plotDoThiTong.PlotAreaBorderColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.SubtitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.TextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.SelectionColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotDoThiTong.TitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                // During paging only the total curve (and the fault markers, when a serial is
                // selected) is on the plot. The other series are added on the final page.
                plotDoThiTong.Series.Add(seriesTong);
                if (SNLuachon != null)
                {
                    plotDoThiTong.Series.Add(seriesViTriLoi);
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

                    foreach (var item in listgroup)
                    {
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
                    CheckListPoint(seriesTong);
                    CheckListPoint(seriesLoi);
                    CheckListPoint(seriesCanhBao);
                }

                double allDCPac = 0.0;
                // The summary labels use only the last group. Pdc that is null is stored back as 0
                // before summing.
                List<DeviceLog> ofLastNumBlock = listgroup.LastOrDefault().ToList();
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
                    listview.ItemsSource = listgroup[listgroup.Count - 1].OrderBy(p => p.IdDevice).ToList();
                    chartSoSanhInverter.Model = CreateBarchartPdc(ofLastNumBlock.OrderBy(p => p.IdDevice).ToList());
                }

                double minTieuThu = 0;
                // Each grid point is paired with a total-curve point within 0.15 hours (9
                // minutes). An earlier or equal total point closer than the best later match wins
                // and ends the scan. Otherwise the nearest later point found is used. Consumption
                // is grid plus solar: a grid value of -2000 paired with a total of 5000 gives
                // 3000.
                if (listmeter != null && listmeter.Count > 0 && seriesLuoi != null && seriesLuoi.Points.Count > 0)
                {
                    for (int i = 0; i < seriesLuoi.Points.Count; i++)
                    {
                        var indexSau = -1;
                        var indexTruoc = -1;
                        var lech = 0.15;
                        for (int j = 0; j < seriesTong.Points.Count; j++)
                        {
                            if (seriesLuoi.Points[i].X < seriesTong.Points[j].X)
                            {
                                if (seriesTong.Points[j].X - seriesLuoi.Points[i].X < lech)
                                {
                                    indexSau = j;
                                    lech = seriesTong.Points[j].X - seriesLuoi.Points[i].X;
                                }
                            }
                            if (seriesLuoi.Points[i].X >= seriesTong.Points[j].X)
                            {
                                if (-seriesTong.Points[j].X + seriesLuoi.Points[i].X < lech)
                                {
                                    indexSau = -1;
                                    indexTruoc = j;
                                    break;
                                }
                            }
                        }
                        if (indexTruoc > -1)
                        {
                            // minTieuThu starts at 0 and keeps the lowest consumption sum, so it
                            // only changes when a sum is negative.
                            if (minTieuThu > seriesLuoi.Points[i].Y + seriesTong.Points[indexTruoc].Y)
                            {
                                minTieuThu = seriesLuoi.Points[i].Y + seriesTong.Points[indexTruoc].Y;
                            }
                            seriesTieuThu.Points.Add(new DataPoint(seriesLuoi.Points[i].X, (seriesLuoi.Points[i].Y + seriesTong.Points[indexTruoc].Y)));
                        }
                        else if (indexSau > -1)
                        {
                            if (minTieuThu > seriesLuoi.Points[i].Y + seriesTong.Points[indexSau].Y)
                            {
                                minTieuThu = seriesLuoi.Points[i].Y + seriesTong.Points[indexSau].Y;
                            }
                            seriesTieuThu.Points.Add(new DataPoint(seriesLuoi.Points[i].X, (seriesLuoi.Points[i].Y + seriesTong.Points[indexSau].Y)));
                        }
                    }
                    CheckListPoint(seriesTieuThu);
                }

                // The per-inverter plot gets the same time axis and a power axis up to the largest
                // single-record Pac, with ten major steps.
                plotDoThiInverter = new PlotModel();
                plotDoThiInverter.Axes.Add(new OxyPlot.Axes.LinearAxis
                {
                    LabelFormatter = labelFormatter,
                    IsZoomEnabled = true,
                    Position = AxisPosition.Bottom,
                    Maximum = 24,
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
                plotDoThiInverter.Legends.Add(new OxyPlot.Legends.Legend { LegendTextColor = OxyColor.FromArgb(180, 0, 0, 0), LegendTitleColor = OxyColor.FromArgb(180, 0, 0, 0) });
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
                    plotDoThiTong.Series.Add(seriesCanhBao);
                    plotDoThiTong.Series.Add(seriesLoiMang);
                    plotDoThiTong.Series.Add(seriesLoi);
                    plotDoThiTong.Series.Add(seriesLuoi);
                    plotDoThiTong.Series.Add(seriesTieuThu);
                    oxyplot.Model = plotDoThiTong;
                    islock = false;
                }
            }
        }

        /// <summary>
        /// Returns the Y of the series point nearest to x, and puts that point's X in xaxis. Only
        /// points less than half a major step of the first axis from x count. On a tie the
        /// right-hand point wins. When no point is in range, both the result and xaxis are 0.
        /// </summary>
        private double FindPointNearXAxis(LineSeries s,double x,out double xaxis)
        {
            
            double yleft = 0;
            // The value 1000000 marks that no left-hand point has been found yet.
            double xleft = 1000000;
            xaxis = 0;
            for (int i = 0; i < s.Points.Count(); i++)
            {               
                // Points at or left of x keep overwriting the candidate, so the last one within
                // range is kept.
                if (s.Points[i].X <= x)
                {
                    if(x - s.Points[i].X < oxyplot.Model.Axes[0].MajorStep / 2)
                    {
                      
                        xleft = s.Points[i].X;
                        yleft = s.Points[i].Y;
                    }
                }


                // The first right-hand point within range ends the scan, so this assumes the
                // points are sorted by X.
                if (s.Points[i].X > x)
                {
                    if (s.Points[i].X - x < oxyplot.Model.Axes[0].MajorStep / 2)
                    {
                        if (xleft != 1000000)
                        {
                            // Example with a half step of 1.5 and x = 10: a left point at 9
                            // (distance 1) beats a right point at 10.5 (distance 0.5) only if 1 <
                            // 0.5. It doesn't, so 10.5 is returned.
                            if ((x - xleft) < (s.Points[i].X - x))
                            {
                                xaxis = xleft;
                                return yleft;
                            }
                        }

                        xaxis = s.Points[i].X;
                        return s.Points[i].Y;
                    }
                }


            }
            // No right-hand point was in range, so a left-hand candidate is used if there is one.
            if (xleft != 1000000)
            {
                xaxis = xleft;
                return yleft;
            }
            return 0;
        }
        /// <summary>
        /// Clears and hides every Label in stValue, so all of its children must be Labels or the
        /// cast throws. It returns 0 in every case, since val is never changed.
        /// </summary>
        private double SetValue(double x)
        {
            double val = 0;
            for (int i = 0; i < stValue.Children.Count; i++)
            {
                var lb = (Label)stValue.Children[i];
                lb.Text = "";
                lb.IsVisible = false;
            }
            return val;
        }
        /// <summary>
        /// Only int identifiers are handled; any other value is ignored, and lastclick is not
        /// updated.
        /// </summary>
        public void onTabPressed(object componentIdentifier)
        {
            if (componentIdentifier is int)
            {
                int v = (int)componentIdentifier;
                {
                    double xmax = oxyplot.Model.Axes[0].ActualMaximum;
                    double xmin = oxyplot.Model.Axes[0].ActualMinimum;
                    // The position is treated as one of 300 steps across the visible range. With
                    // the range at 0–24, v = 150 gives x = 24 / 300 × 150 = 12.
                    double x = (xmax - xmin) / 300 * v + xmin;


                    // This tap counts as a double tap if it comes less than 200 ms after the
                    // previous int tap. The first of those two taps has already drawn a marker.
                    if ((DateTime.Now - lastclick).TotalMilliseconds < 200)
                    {
                        stepzoom = v;
                        if (zoom == false)
                        {
                            // Zooms in five times around the tapped x and divides the major step
                            // by the same factor, so the grid keeps its density. For example, a
                            // step of 3 becomes 0.6.
                            ZoomAt(oxyplot.Model.Axes[0], 5, x);
                            oxyplot.Model.Axes[0].MajorStep = oxyplot.Model.Axes[0].MajorStep / 5;
                            oxyplot.Model.InvalidatePlot(false);
                            zoom = true;
                        }
                        else
                        {
                            // Zooming out restores the fixed 0–24 range with step 3. Reset() drops
                            // the zoom so that Minimum and Maximum apply again.
                            zoom = false;
                            oxyplot.Model.Axes[0].MajorStep = 3;
                            oxyplot.Model.Axes[0].Minimum = 0;
                            oxyplot.Model.Axes[0].Maximum = 24;
                            oxyplot.Model.Axes[0].Reset();
                            oxyplot.Model.InvalidatePlot(true);
                        }

                    }
                    else
                    {
                        // Only one marker series exists at a time, because the previous one is
                        // removed before a new one is made.
                        if (selectLine != null)
                        {
                            oxyplot.Model.Series.Remove(selectLine);
                        }

                        // The marker is a two-point vertical line on the axis keyed "p", drawn in
                        // white with alpha 100 so that it is partly transparent.
                        selectLine = new LineSeries
                        {

                            MarkerType = MarkerType.None,

                            MarkerSize = 2,
                            MarkerStroke = OxyColors.White,
                            YAxisKey = "p",
                            Color = OxyColor.FromArgb(100, 255, 255, 255),
                            StrokeThickness = 2,
                            MarkerFill = OxyColors.SkyBlue,
                            MarkerStrokeThickness = 5,
                        };
                        double xaxis = SetValue(x);
                        // If xaxis is 0, the line goes at the tapped x; otherwise it goes at
                        // xaxis.
                        if (xaxis == 0)
                        {
                            selectLine.Points.Add(new DataPoint(x, 0));
                            selectLine.Points.Add(new DataPoint(x, 10));
                            oxyplot.Model.Series.Add(selectLine);
                            oxyplot.Model.InvalidatePlot(true);
                        }
                        else
                        {
                            selectLine.Points.Add(new DataPoint(xaxis, 0));
                            selectLine.Points.Add(new DataPoint(xaxis, 10));
                            oxyplot.Model.Series.Add(selectLine);
                            oxyplot.Model.InvalidatePlot(true);
                        }

                    }

                    // Set after both branches, so a third quick tap counts as another double tap
                    // and toggles the zoom back.
                    lastclick = DateTime.Now;
                }

            }
        }
        /// <summary>
        /// Zooms the first axis by a factor of 2 around the axis value 10.0, then redraws without
        /// updating the data.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            ZoomAt(oxyplot.Model.Axes[0], 2, 10.0);
            oxyplot.Model.InvalidatePlot(false);
        }
        /// <summary>
        /// The model may not be set yet when the page is first sized, hence the null check.
        /// </summary>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            if (oxyplot.Model != null)
                oxyplot.Model.InvalidatePlot(false);
        }
        /// <summary>
        /// Zooms the axis by factor around x. If x is omitted, it uses the value at the screen
        /// midpoint of the visible range.
        /// </summary>
        public void ZoomAt(Axis axis, double factor, double x = double.NaN)
        {
            if (double.IsNaN(x))
            {
                // The midpoint is taken in screen coordinates and mapped back, so on a non-linear
                // axis it is the visual centre, not the arithmetic mean.
                var m = (axis.Transform(axis.ActualMaximum) + axis.Transform(axis.ActualMinimum)) * 0.5;
                x = axis.InverseTransform(m);
            }

            axis.ZoomAt(factor, x);
        }
        /// <summary>
        /// Builds a horizontal bar model with one bar per device showing E_today. Each IdDevice and
        /// E_today must be non-null, because .Value throws on null. The listbarPdc field is
        /// replaced on each call.
        /// </summary>
        PlotModel CreateBarchartPdc(List<DeviceLog> list)
        {
            // The height grows 30 units per device plus 60; for example, 4 devices give 180.
            chartSoSanhInverter.HeightRequest = 30 * list.Count + 60;
            var pm = new PlotModel();
                     
            pm.Title = Resx.AppResources.sanluongin;
            var listIdDevice = new List<int>();            
            listbarPdc = new List<BarItem>();
            // The list is walked in reverse. The left category axis fills from the bottom, so this
            // puts list[0] at the top. Categories and bars are added in the same loop, so their
            // indexes match.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                listIdDevice.Add(list[i].IdDevice.Value);
                var barItem = new BarItem { Value = list[i].E_today.Value, Color = OxyColor.Parse("#5E838D") };
                listbarPdc.Add(barItem);
            }
            pm.PlotAreaBorderColor = OxyColors.Transparent;
            
            pm.TextColor = OxyColors.DarkGray;
            pm.Legends.Add(new OxyPlot.Legends.Legend { LegendTitleColor = OxyColors.DarkGray });
            
            // The categories are device ids; this axis shows them on the left, so the bars run
            // horizontally.
            pm.Axes.Add(new CategoryAxis()
            {
                AxislineStyle = LineStyle.Solid,
                AxislineColor = OxyColors.DarkGray,
                MinorTickSize = 0,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.Solid,
                Position = AxisPosition.Left,
                Key = "IdDevice",
                ItemsSource = listIdDevice
            });
            // Lets add a bar series to the plot...
            var barSeries = new BarSeries()
            {
                ItemsSource = listbarPdc,
                BarWidth = 35,
                TextColor = OxyColors.WhiteSmoke,
                LabelPlacement = OxyPlot.Series.LabelPlacement.Inside,
                LabelFormatString = "{0:.0} kWh "               
            };
            pm.Series.Add(barSeries);
            return pm;
        }
        /// <summary>
        /// Returns false only when both currents are positive, their sum times vdc is above 6500,
        /// and they differ by at least 20% of their mean. Otherwise it returns true.
        /// </summary>
        bool NguongLoi(double st1,double st2,double vdc)
        {
            // Using !(x > 0) also treats NaN as not positive.
            if (!(st1 > 0) || !(st2 > 0)) return true;
            if (!((st1 + st2) * vdc > 6500)) return true;
            // The difference is taken relative to the mean. For st1 = 10 and st2 = 8: 2 × 2 / 18 ≈
            // 0.222, which is not below 0.2, so the result is false. With st2 = 9: 2 / 19 ≈ 0.105,
            // so the result is true.
            double dolech = Math.Abs(st1 - st2) * 2.0 / (st1 + st2);
            double nguong = 0.2;
            if (dolech < nguong)
                return true;
            else return false;
        }
        BarChart CreateBarchartVdc(DeviceLog device)
        {
            var chart = new BarChart();
        
            var Loai = 3;
            // Loai is the number of voltage inputs to show. It is 12 when TypeDevice is null, and
            // otherwise the two digits above the millions. For example, 206000000 / 1000000 = 206,
            // and 206 % 100 = 6. A result of 0 shows no bars.
            if (device.TypeDevice == null) Loai = 12;
            else
                Loai = (device.TypeDevice.Value / 1000000) % 100;
            var ListValue = new List<Microcharts.Entry>();
            double Max = 0;
            // Lifted comparisons are false for a null Vdc, so null inputs never set Max. Only
            // inputs within Loai are counted.
            if (device.Vdc1 > Max && Loai >= 1)
            { Max = (double)device.Vdc1; }
            if (device.Vdc2 > Max && Loai >= 2)
            { Max = (double)device.Vdc2; }
            if (device.Vdc3 > Max && Loai >= 3) 
            {Max = (double)device.Vdc3; }
            if (device.Vdc4 > Max && Loai >= 4) 
            { Max = (double)device.Vdc4; }
            if (device.Vdc5 > Max && Loai >= 5) 
            { Max = (double)device.Vdc5; }
            if (device.Vdc6 > Max && Loai >= 6) 
            { Max = (double)device.Vdc6; }
            if (device.Vdc7 > Max && Loai >= 7) 
            {Max = (double)device.Vdc7; }
            if (device.Vdc8 > Max && Loai >= 8) 
            { Max = (double)device.Vdc8; }
            if (device.Vdc9 > Max && Loai >= 9) 
            {Max = (double)device.Vdc9; }
            if (device.Vdc10 > Max && Loai >=10) 
            { Max = (double)device.Vdc10; }
            if (device.Vdc11 > Max && Loai >= 11)
            { Max = (double)device.Vdc11; }
            if (device.Vdc12 > Max && Loai >=12) 
            {Max = (double)device.Vdc12; }

            // A bar is added only for non-null inputs within Loai, in order V1 to V12.
            if (device.Vdc1 != null && Loai >= 1)
                ListValue.Add(CreateBar((double)device.Vdc1, "V1"));
            if (device.Vdc2 != null && Loai >= 2)
                ListValue.Add(CreateBar((double)device.Vdc2, "V2"));
            if (device.Vdc3 != null && Loai >= 3)
                ListValue.Add(CreateBar((double)device.Vdc3, "V3"));
            if (device.Vdc4 != null && Loai >= 4)
                ListValue.Add(CreateBar((double)device.Vdc4, "V4"));
            if (device.Vdc5 != null && Loai >= 5)
                ListValue.Add(CreateBar((double)device.Vdc5, "V5"));
            if (device.Vdc6 != null && Loai >= 6)
                ListValue.Add(CreateBar((double)device.Vdc6, "V6"));
            if (device.Vdc7 != null && Loai >= 7)
                ListValue.Add(CreateBar((double)device.Vdc7, "V7"));
            if (device.Vdc8 != null && Loai >= 8)
                ListValue.Add(CreateBar((double)device.Vdc8, "V8"));
            if (device.Vdc9 != null && Loai >= 9)
                ListValue.Add(CreateBar((double)device.Vdc9, "V9"));
            if (device.Vdc10 != null && Loai >= 10)
                ListValue.Add(CreateBar((double)device.Vdc10, "V10"));
            if (device.Vdc11 != null && Loai >= 11)
                ListValue.Add(CreateBar((double)device.Vdc11, "V11"));
            if (device.Vdc12 != null && Loai >= 12)
                ListValue.Add(CreateBar((double)device.Vdc12, "V12"));

            chart.Entries = ListValue;
            chart.BackgroundColor = SKColor.Parse("#FAF9F9");
            chart.Margin = 5;
            
            // With no positive voltage, the scale is set to 100, so the chart still has a non-zero
            // maximum.
            if (Max == 0) Max = 100;
            chart.MaxValue = (float)Max;
            chart.LabelTextSize = 25;
            return chart;
        }
         /// <summary>
         /// Charts the product Vdc × Idc for each of the twelve inputs, divided by 1000. Unlike the
         /// voltage chart, no type-based input count is applied.
         /// </summary>
         BarChart CreateBarchartPdc(DeviceLog device)
        {
            var chart = new Microcharts.BarChart();
            var ListValue = new List<Microcharts.Entry>();
            double Max = 0;
            // A product is null if either factor is null, and the comparison is then false, so
            // that input doesn't affect Max.
            if ((device.Vdc1 * device.Idc1) > Max) { Max = (double)device.Vdc1 * (double)device.Idc1; }
            if ((device.Vdc2 * device.Idc2) > Max) { Max = (double)device.Vdc2 * (double)device.Idc2; }
            if ((device.Vdc3 * device.Idc3) > Max) { Max = (double)device.Vdc3 * (double)device.Idc3; }
            if ((device.Vdc4 * device.Idc4) > Max) { Max = (double)device.Vdc4 * (double)device.Idc4; }
            if ((device.Vdc5 * device.Idc5) > Max) { Max = (double)device.Vdc5 * (double)device.Idc5; }
            if ((device.Vdc6 * device.Idc6) > Max) { Max = (double)device.Vdc6 * (double)device.Idc6; }
            if ((device.Vdc7 * device.Idc7) > Max) { Max = (double)device.Vdc7 * (double)device.Idc7; }
            if ((device.Vdc8 * device.Idc8) > Max) { Max = (double)device.Vdc8 * (double)device.Idc8; }
            if ((device.Vdc9 * device.Idc9) > Max) { Max = (double)device.Vdc9 * (double)device.Idc9; }
            if ((device.Vdc10 * device.Idc10) > Max) { Max = (double)device.Vdc10 * (double)device.Idc10; }
            if ((device.Vdc11 * device.Idc11) > Max) { Max = (double)device.Vdc11 * (double)device.Idc11; }
            if ((device.Vdc12 * device.Idc12) > Max) { Max = (double)device.Vdc12 * (double)device.Idc12; }
            // Each non-null Vdc needs its Idc as well, because casting a null Idc throws. For
            // example, 600 × 9 / 1000 gives a bar of 5.4.
            if (device.Vdc1 != null)
                ListValue.Add(CreateBar((((double)device.Vdc1) * (double)device.Idc1 / 1000), "P1"));
            if (device.Vdc2 != null)
                ListValue.Add(CreateBar(((double)device.Vdc2 * (double)device.Idc2) / 1000, "P2"));
            if (device.Vdc3 != null)
                ListValue.Add(CreateBar(((double)device.Vdc3 * (double)device.Idc3) / 1000, "P3"));
            if (device.Vdc4 != null)
                ListValue.Add(CreateBar(((double)device.Vdc4 * (double)device.Idc4) / 1000, "P4"));
            if (device.Vdc5 != null)
                ListValue.Add(CreateBar(((double)device.Vdc5 * (double)device.Idc5) / 1000, "P5"));
            if (device.Vdc6 != null)
                ListValue.Add(CreateBar(((double)device.Vdc6 * (double)device.Idc6) / 1000, "P6"));
            if (device.Vdc7 != null)
                ListValue.Add(CreateBar(((double)device.Vdc7 * (double)device.Idc7) / 1000, "P7"));
            if (device.Vdc8 != null)
                ListValue.Add(CreateBar(((double)device.Vdc8 * (double)device.Idc8) / 1000, "P8"));
            if (device.Vdc9 != null)
                ListValue.Add(CreateBar(((double)device.Vdc9 * (double)device.Idc9) / 1000, "P9"));
            if (device.Vdc10 != null)
                ListValue.Add(CreateBar(((double)device.Vdc10 * (double)device.Idc10) / 1000, "P10"));
            if (device.Vdc11 != null)
                ListValue.Add(CreateBar(((double)device.Vdc11 * (double)device.Idc11) / 1000, "P11"));
            if (device.Vdc12 != null)
                ListValue.Add(CreateBar(((double)device.Vdc12 * (double)device.Idc12) / 1000, "P12"));
            chart.Entries = ListValue;
            chart.BackgroundColor = SKColor.Parse("#FAF9F9");
            chart.Margin = 5;
            // Max is divided by 1000 like the bars so that the scale matches them. With no
            // positive product, the scale becomes 1000 / 1000 = 1.
            if (Max == 0) Max = 1000;
            chart.MaxValue = (float)Max / 1000;
            chart.LabelTextSize = 25;
            return chart;
        }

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
                entries.Add(CreateBar((double)device.Idc8, "M8", false, -(double)device.Idc8 / 100));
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
                    entries.Add(CreateBar(device.ISA[i] ?? 0, $"{i}"));

                    if ((device.ISA[i] ?? 0) > maxValue) maxValue = device.ISA[i] ?? 0;
                }
            }
            barchart.Entries = entries;
            barchart.BackgroundColor = SKColor.Parse("#FAF9F9");
            barchart.Margin = 5;
            if (maxValue > 0)
                barchart.MaxValue = (float)maxValue;
            barchart.LabelTextSize = 25;
            return barchart;
        }
        /// <summary>
        /// Colours the bar by the value itself. The checks run from mild to severe, so the last
        /// match wins: -18 first turns Gray, then DarkOrange, and -25 ends Red.
        /// </summary>
        private Entry CreateBar(double value, string lb)
        {
            // A zero is nudged to 0.0001. Its label still reads 0.0, and the value fails every
            // negative check, so the bar stays DarkSeaGreen.
            if (value == 0)
            {
                value = 0.0001;
            }
            var color = SKColors.DarkSeaGreen;
            if (value < 0)
            {
                color = SKColors.Gray;
            }
            if (value < -15)
            {
                color = SKColors.DarkOrange;
            }
            if (value < -20)
            {
                color = SKColors.Red;
            }
            var colortext = SKColors.Black.WithAlpha(205);
            return new Entry((float)value)
            {
                TextColor = colortext,
                Label = lb,
                Color = color.WithAlpha(250),
                ValueLabel = value.ToString("F1")
            };
        }
        /// <summary>
        /// Colours by the tile ratio rather than the value. C# overload resolution sends
        /// two-argument calls to the overload above, because it prefers a candidate that needs no
        /// default arguments. A tile below -0.15 gives DarkOrange and one below -0.2 gives Red, and
        /// either overrides the green base colour.
        /// </summary>
        private Entry CreateBar(double value, string lb, bool chan = false, double tile = 0,bool colorchu=true)
        {
            if (value == 0)
            {
                value = 0.0001;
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
            var colortext = SKColors.Black.WithAlpha(205);
            // Every call in this file passes true or leaves the default, so the text stays
            // semi-opaque black in those calls.
            if (!colorchu) colortext = SKColors.Red;
            return new Entry((float)value)
            {
                TextColor = colortext,
                Label = lb,
                Color = color.WithAlpha(250),
                ValueLabel = value.ToString("F1")
            };
        }
        /// <summary>
        /// Makes a daily production entry labelled with the day number, and its value label is
        /// rounded to a whole number by the F0 format.
        /// </summary>
        private Entry CreateEntry(ProjectSanLuongNgayThangModel item)
        {
            var label = item.Day.ToString();

            var color = SKColors.DarkCyan;
            var colortext = SKColors.DarkCyan.WithAlpha(200);
            return new Entry((float)item.SanLuong)
            {
                ValueLabel = item.SanLuong.ToString("F0"),
                TextColor = colortext,
                Label = label,
                Color = color.WithAlpha(250)
            };
        }
        /// <summary>
        /// Same as CreateEntry, but the label is the month number, for monthly totals.
        /// </summary>
        private Entry CreateEntryThang(ProjectSanLuongNgayThangModel item)
        {
            var label = item.Month.ToString();

            var color = SKColors.DarkCyan;
            var colortext = SKColors.DarkCyan.WithAlpha(200);
            return new Entry((float)item.SanLuong)
            {
                ValueLabel = item.SanLuong.ToString("F0"),
                TextColor = colortext,
                Label = label,
                Color = color.WithAlpha(250)
            };
        }
        private async void btTietGiam_Clicked(object sender, EventArgs e)
        {
            // The curtailment page gets a one-item collection holding the current project.
            // IdProject.Value throws InvalidOperationException if IdProject is null.
            var page = new ViewLichCatGiam(new ObservableCollection<ProjectSanLuongModel> { project }, project.IdProject.Value);
            await Navigation.PushAsync(page);
        }
        private void chartView_Touch(object sender, SKTouchEventArgs e)
        {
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
        /// LoiPage receives an empty list. Only the last group in listgroup is scanned. A positive
        /// Fault_code takes priority and gives a Type 2 entry from GetMaLoi. Otherwise a positive
        /// Status gives a Type 1 entry from GetStatus. Devices with neither are skipped.
        /// </summary>
        private async void bt5_Clicked(object sender, EventArgs e)
        {
            List<BangMaLoi> listloi = new List<BangMaLoi>();
            if (datepicker.Date == DateTime.Now.Date)
            {
                if (listgroup != null && listgroup.Count > 0)
                {
                    foreach (var devicetuhientai in listgroup.Last())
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
                            listloi.Add(maloi);
                        }
                        else if (devicetuhientai.Status > 0)
                        {
                            BangMaLoi maloi = devicetuhientai.GetStatus();
                            maloi.TenDuAn = project.TenDuAn;
                            maloi.project = project;
                            maloi.Type = 1;
                            maloi.Datetime = devicetuhientai.Datetime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                            maloi.SN = devicetuhientai.SN;
                            listloi.Add(maloi);
                        }
                    }
                }
            }
            LoiPage page = new LoiPage(listloi,null,project.IdProjectString,project.TenDuAn,-1);
            await Navigation.PushAsync(page);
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
                    fault_code: null, projectmodel: project));
                ((ListView)sender).SelectedItem = null;
            }
        }

        private void listview_ChildAdded(object sender, ElementEventArgs e)
        {
        }

        /// <summary>
        /// After MyPage is pushed, menuLuuCauHinh and menuCongSuat are removed if the toolbar has more than one
        /// item, which collapses the menu that ToolbarItem_Clicked_1 opens.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            MyPage page = new MyPage(project);
            await Navigation.PushAsync(page);
            if(contenPageMain.ToolbarItems.Count>1)
            {
                contenPageMain.ToolbarItems.Remove(menuLuuCauHinh);
                contenPageMain.ToolbarItems.Remove(menuCongSuat);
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
                var rows = listview.ItemsSource as List<DeviceLog>;
                if (rows.Count == 0 || rows[0].IS1== null)
                {
                    await DisplayAlert("system Message", Resx.AppResources.dulieukhongco, "Yes");
                    return;
                }
                for (int i = 0; i < rows.Count(); i++)
                {
                    var thongsoforinverter = new ThongSoDauNoiInverter();
                    thongsoforinverter.IdProjectString = rows[i].IdProject;
                    thongsoforinverter.SN = rows[i].SN;
                    thongsoforinverter.Type = 1;
                    // Only non-null strings are written. A reading above 1 is kept, so 6.2 saves
                    // as 6.2, while anything at or below 1 saves as 0.0, so 0.8 becomes 0. A null
                    // string leaves its SoKwTam slot unset.
                    for (int j = 1; j <= 24; j++)
                    {
                        if (rows[i]["IS" + j] != null)
                        {
                            if ((((double?)rows[i]["IS" + j]) ?? 0) > 1)
                            {
                                thongsoforinverter["SoKwTam" + j] = (double)rows[i]["IS" + j];
                            }
                            else
                            {
                                thongsoforinverter["SoKwTam" + j] = 0.0;
                            }
                        }
                    }
                    // Each Vdc value fills two consecutive SoTam slots: Vdc k goes to SoTam 2k-1
                    // and 2k, so Vdc3 fills SoTam5 and SoTam6.
                    thongsoforinverter.SoTam1 = rows[i].Vdc1;
                    thongsoforinverter.SoTam2 = rows[i].Vdc1;
                    thongsoforinverter.SoTam3 = rows[i].Vdc2;
                    thongsoforinverter.SoTam4 = rows[i].Vdc2;
                    thongsoforinverter.SoTam5 = rows[i].Vdc3;
                    thongsoforinverter.SoTam6 = rows[i].Vdc3;
                    thongsoforinverter.SoTam7 = rows[i].Vdc4;
                    thongsoforinverter.SoTam8 = rows[i].Vdc4;
                    thongsoforinverter.SoTam9 = rows[i].Vdc5;
                    thongsoforinverter.SoTam10 = rows[i].Vdc5;
                    thongsoforinverter.SoTam11 = rows[i].Vdc6;
                    thongsoforinverter.SoTam12 = rows[i].Vdc6;
                    thongsoforinverter.SoTam13 = rows[i].Vdc7;
                    thongsoforinverter.SoTam14 = rows[i].Vdc7;
                    thongsoforinverter.SoTam15 = rows[i].Vdc8;
                    thongsoforinverter.SoTam16 = rows[i].Vdc8;
                    thongsoforinverter.SoTam17 = rows[i].Vdc9;
                    thongsoforinverter.SoTam18 = rows[i].Vdc9;
                    thongsoforinverter.SoTam19 = rows[i].Vdc10;
                    thongsoforinverter.SoTam20 = rows[i].Vdc10;
                    thongsoforinverter.SoTam21 = rows[i].Vdc11;
                    thongsoforinverter.SoTam22 = rows[i].Vdc11;
                    thongsoforinverter.SoTam23 = rows[i].Vdc12;
                    thongsoforinverter.SoTam24 = rows[i].Vdc12;
                    listthongsosauluu.Add(thongsoforinverter);
                }
                GetDataApiService.LuuCauHinh(listthongsosauluu);
                DisplayAlert("system Message", Resx.AppResources.luuthanhcong, "Yes");
                // After a save, the extra toolbar items are collapsed in the same way as in
                // ToolbarItem_Clicked.
                if (contenPageMain.ToolbarItems.Count > 1)
                {
                    contenPageMain.ToolbarItems.Remove(menuLuuCauHinh);
                    contenPageMain.ToolbarItems.Remove(menuCongSuat);
                }
            }
        }

        /// <summary>
        /// Toggles menuLuuCauHinh and menuCongSuat. When the toolbar has more than one item, the code treats the
        /// two as shown and removes them; otherwise it adds them.
        /// </summary>
        private void ToolbarItem_Clicked_1(object sender, EventArgs e)
        {
            if (contenPageMain.ToolbarItems.Count > 1)
            {
                contenPageMain.ToolbarItems.Remove(menuLuuCauHinh);
                contenPageMain.ToolbarItems.Remove(menuCongSuat);
            }
            else
            {
                contenPageMain.ToolbarItems.Add(menuLuuCauHinh);
                contenPageMain.ToolbarItems.Add(menuCongSuat);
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

        /// <summary>
        /// Returns a new ViewCell each call, so no views are shared between rows. Rows 0–3 hold
        /// text at 20/18/18/18 units, and rows 4 and 5 hold the two charts. Column 0 sizes to its
        /// content, which is the 20-wide status strip, and column 1 takes the remaining width.
        /// </summary>
        private ViewCell CreateDeviceCell()
        {
            var grid = new Grid
            {
                RowSpacing = 2,
                Margin = new Thickness(0, 1, 0, 0),
                ColumnSpacing = 15,
                Padding = new Thickness(5, 8, 5, 8)
            };
            // A dynamic resource, unlike the FindStyle lookups, follows later replacement of
            // "SemiLight" in the resources.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SemiLight");

            grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 18 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 18 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 18 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 115 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 114 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var errorFrame = new Frame
            {
                WidthRequest = 20,
                HeightRequest = 40,
                HasShadow = false
            };
            errorFrame.SetBinding(VisualElement.BackgroundColorProperty, "ColorError");
            // The frame, the IR label and the inverter image all sit in column 0. Children added
            // later draw on top, so the image covers the IR label, which covers this error frame.
            AddToGrid(grid, errorFrame, 0, 0, 3, 1);

            var irLabel = new Label
            {
                Padding = new Thickness(0, 2, 0, 2),
                Margin = new Thickness(0, 0, 0, 2),
                WidthRequest = 20,
                MaxLines = 1,
                VerticalOptions = LayoutOptions.End,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            irLabel.SetBinding(Label.TextProperty, "IR");
            irLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorIR");
            irLabel.SetBinding(Label.TextColorProperty, "ColorIRText");
            // Spans one row more than the frame. With VerticalOptions End it sits at the bottom of
            // rows 0–3, below the image area.
            AddToGrid(grid, irLabel, 0, 0, 4, 1);

            var inverterImage = new Image
            {
                Margin = new Thickness(-2, -3, -3, -3),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = PlatformImage("Inverter")
            };
            AddToGrid(grid, inverterImage, 0, 0, 3, 1);

            var idLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 20,
                FontSize = 14,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            idLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorSelection");
            idLabel.SetBinding(Label.TextProperty, "IdDevice");
            // Row 0 of column 1 holds four views in one cell, kept apart only by left margins. The
            // 20-wide id is at 0, the serial at 25, the thermometer icon at 180 (ending at 192),
            // and the temperature at 197. Widening an item means moving the margins after it.
            AddToGrid(grid, idLabel, 0, 1, 1, 2);

            var serialLabel = new Label
            {
                Margin = new Thickness(25, 1, 0, 0),
                FontSize = 14,
                TextColor = Color.FromHex("#242424"),
                FontAttributes = FontAttributes.Bold
            };
            serialLabel.SetBinding(Label.TextProperty, "SN");
            AddToGrid(grid, serialLabel, 0, 1, 1, 2);

            var temperatureLabel = new Label
            {
                Margin = new Thickness(197, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                Style = FindStyle("ValueLabel"),
                WidthRequest = 45,
                HorizontalTextAlignment = TextAlignment.Center
            };
            temperatureLabel.SetBinding(Label.TextProperty, "TempString");
            temperatureLabel.SetBinding(Label.TextColorProperty, "ColorTempText");
            temperatureLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorTemp");
            AddToGrid(grid, temperatureLabel, 0, 1, 1, 2);

            var temperatureImage = new Image
            {
                Margin = new Thickness(180, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 12,
                Source = PlatformImage("temp")
            };
            AddToGrid(grid, temperatureImage, 0, 1, 1, 2);

            var statusRow = CreateValueRow();
            statusRow.Children.Add(CreateIcon("status"));
            // Each value row is a run of icon and bound-label pairs. The text and styling come
            // only from the bound property and the "ValueLabel" style.
            statusRow.Children.Add(CreateValueLabel("TrangThai"));
            statusRow.Children.Add(CreateIcon("ic_calories"));
            statusRow.Children.Add(CreateValueLabel("CongXuat"));
            AddToGrid(grid, statusRow, 1, 1, 1, 2);

            var errorRow = CreateValueRow();
            errorRow.Children.Add(CreateIcon("error"));
            errorRow.Children.Add(CreateValueLabel("Loi"));
            errorRow.Children.Add(CreateIcon("total"));
            errorRow.Children.Add(CreateValueLabel("E_TodayString"));
            AddToGrid(grid, errorRow, 2, 1, 1, 2);

            var voltageRow = CreateValueRow();
            voltageRow.BackgroundColor = Color.FromHex("#E2E2E2");
            voltageRow.Padding = new Thickness(2);
            voltageRow.Children.Add(CreateIcon("electric"));
            voltageRow.Children.Add(CreateValueLabel("DienAp"));
            AddToGrid(grid, voltageRow, 3, 1, 1, 2);

            var lastTimeLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            lastTimeLabel.SetBinding(Label.TextProperty, "ThoiGianTruoc");
            // Shares row 3 with the voltage row. HorizontalOptions End pushes the timestamp to the
            // right edge so the two do not overlap while both are short.
            AddToGrid(grid, lastTimeLabel, 3, 1, 1, 2);

            // Each chart area spans both columns, filling the 115- and 114-unit rows.
            AddToGrid(grid, CreateChartArea("BieuDoChart", "TenDo1", "TenCam1", new Thickness(0, 2, 0, 0)), 4, 0, 1, 3);
            AddToGrid(grid, CreateChartArea("BieuDoChart2", "TenDo2", "TenCam2", new Thickness(0)), 5, 0, 1, 3);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Sets the attached row, column and span properties before adding the view to the grid.
        /// </summary>
        private static void AddToGrid(Grid grid, View view, int row, int column, int rowSpan, int columnSpan)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Android and iOS get the bare name, left for the native resource lookup. UWP gets a
        /// packaged file path, so "temp" becomes "Assets/temp.png". The return converts the
        /// OnPlatform value to ImageSource right away, using the platform that is current at that
        /// moment.
        /// </summary>
        private static ImageSource PlatformImage(string name)
        {
            var source = new OnPlatform<ImageSource>();
            source.Platforms.Add(new On
            {
                Platform = new List<string> { Device.Android, Device.iOS },
                Value = name
            });
            source.Platforms.Add(new On
            {
                Platform = new List<string> { Device.UWP },
                Value = "Assets/" + name + ".png"
            });
            return source;
        }

        /// <summary>
        /// Checks the page's own resources first, then the application's. Returns null if the key
        /// is absent in both or the value is not a Style. The lookup happens once, at the call, so
        /// the label keeps the style it found even if the resource changes later.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }

        /// <summary>
        /// Horizontal and start-aligned, so the row is only as wide as its children rather than
        /// stretching across the cell.
        /// </summary>
        private static StackLayout CreateValueRow()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Fixes the width at 12 so icons line up with the 12-wide thermometer in row 0.
        /// </summary>
        private static Image CreateIcon(string name)
        {
            return new Image
            {
                WidthRequest = 12,
                Source = PlatformImage(name)
            };
        }

        /// <summary>
        /// Instance method because FindStyle reads the page's Resources.
        /// </summary>
        private Label CreateValueLabel(string path)
        {
            var label = new Label
            {
                Style = FindStyle("ValueLabel"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Both the chart and the legend go into one single-cell grid and overlap, with the legend
        /// pushed down by its top margin. The chart is 90 high and the legend margin is 96, leaving
        /// a 6-unit gap. The legend colours are fixed here; only the series names come from the
        /// bound paths.
        /// </summary>
        private static Grid CreateChartArea(string chartPath, string redNamePath, string orangeNamePath, Thickness chartMargin)
        {
            var area = new Grid();

            var chart = new ChartView
            {
                Margin = chartMargin,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 90,
                BackgroundColor = Color.Transparent
            };
            chart.SetBinding(ChartView.ChartProperty, chartPath);
            area.Children.Add(chart);

            var legend = new StackLayout
            {
                Margin = new Thickness(0, 96, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            // The red box is inset 4 from the left edge. The orange box's 6-unit margin separates
            // it from the first name label.
            legend.Children.Add(CreateLegendBox(4, Color.Red));
            legend.Children.Add(CreateLegendLabel(redNamePath));
            legend.Children.Add(CreateLegendBox(6, Color.Orange));
            legend.Children.Add(CreateLegendLabel(orangeNamePath));
            area.Children.Add(legend);

            return area;
        }

        /// <summary>
        /// Square 9×9 swatch. Start alignment on both axes keeps it from stretching to the row
        /// height.
        /// </summary>
        private static BoxView CreateLegendBox(double left, Color color)
        {
            return new BoxView
            {
                Margin = new Thickness(left, 0, 0, 0),
                WidthRequest = 9,
                HeightRequest = 9,
                BackgroundColor = color,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Text colour is a dynamic resource, so it follows changes to "TextBlack". The text itself
        /// comes from the binding path.
        /// </summary>
        private static Label CreateLegendLabel(string path)
        {
            var label = new Label
            {
                Margin = new Thickness(0),
                FontSize = 8,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            label.SetDynamicResource(Label.TextColorProperty, "TextBlack");
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
