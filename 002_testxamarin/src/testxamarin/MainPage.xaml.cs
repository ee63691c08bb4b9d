/*
 * Drives a solar project monitoring page: the constructor fills two chart pickers, stores the
 * project and the optional serial and fault filters, and starts three repeating timers that call
 * LoadData every minute, LoadWeather every ten minutes and SetMau every 300 ms. SetMau animates
 * the two power-flow boxes from the number shown in lbPac, and the shared isrun flag, toggled by
 * OnAppearing and OnDisappearing, stops that animation while the page is hidden. Touching the plot
 * moves a vertical marker series tagged "linexoa". On release, LoadBieuDoDong snaps the marker to
 * a logged sample and fills the device list and the H and P labels. A quick second tap toggles an
 * 8x zoom on the hour axis of both plot models.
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

namespace testxamarin
{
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

        ToolbarItem menu1 = new ToolbarItem();
        ToolbarItem menu2 = new ToolbarItem();
        bool dk = true;

        HttpWebRequest webRequest;

        List<IGrouping<long?, WebApi.Entities.DeviceLog>> listgroub;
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
            // Each callback returns true, so every timer keeps repeating; only SetMau's work is
            // gated by isrun.
            Device.StartTimer(new TimeSpan(0, 1, 0), () =>
            {
                // Marshalled to the main thread because the called methods update UI elements.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadData(0);
                });
                return true;
            });
            Device.StartTimer(new TimeSpan(0, 10, 0), () =>
            {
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
            menu1.Text = AppResources.luucauhinhdc;
            menu1.Order = ToolbarItemOrder.Secondary;
            menu1.Clicked += toolLuuCauHinh_Clicked;

            menu2.Text = AppResources.dieuchinhcongsuat;
            menu2.Order = ToolbarItemOrder.Secondary;
            menu2.Clicked += ToolbarItem_Clicked;

            stValue.IsVisible = false;
            // Invoked with a null sender and null event args.
            this.Button_Clicked_2(null, null);
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.isrun = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.isrun = false;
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
                var t3 = TimeSpan.FromHours(truc1);
                // TimeSpan.FromHours(9.75) formats as "H=9:45".
                lbH.Text = "H=" + t3.ToString(@"h\:mm");
                // Sums Pac over every log in the group, so each Pac must have a value. Logs of
                // 1200.4 and 800.3 show as "P=2001".
                lbP.Text = "P=" + list.Sum(p => p.Pac.Value).ToString("F0");
            }
        }
    }
}
