/*
 * A page's code-behind that builds a bar chart from the first 31 rides of a sample repository and
 * an OxyPlot model holding three fixed sample series, then signs in with the stored credentials.
 * Two repeating UI timers run from construction: a 500 ms one drives the blinking fault indicator
 * in SetMau and a 200 ms one calls SetMauNang. After a non-empty token comes back, Login loads
 * data at once and again every minute, then checks a local "config" file. The timers stop while
 * the page is hidden and start again when it shows. MakeRequestBucXaAsync
 * runs the GetBucXa lookup off the UI thread and returns 4 when it throws.
 */
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PushDemo.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using testxamarin.Resx;
using WpfApplication1;
using WpfApplication1.GetDataApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Bikr;
using OxyPlot.Xamarin.Forms;
using SkiaSharp.Views.Forms;
using WebApi.Entities;
using System.Security.Cryptography;
using ZXing;
using ZXing.Mobile;
using Entry = Microcharts.Entry;
using Color = Xamarin.Forms.Color;
using Exception = System.Exception;
using Device = Xamarin.Forms.Device;




namespace testxamarin
{
	[DesignTimeVisible(false)]
	public partial class MyView : ContentPage
	{


		/// <summary>
		/// Yields one newly constructed RideItemViewModel per stored ride, so its count follows the
		/// repository; it re-queries the repository on each read.
		/// </summary>
		public IEnumerable<RideItemViewModel> Rides
		{
			get { return repository.GetAll().Select(x => new RideItemViewModel()); }
		}
		/// <summary>
		/// The first 31 rides in the repository's own order, re-queried on every read; the
		/// constructor feeds these to the bar chart through CreateEntry.
		/// </summary>
		public IEnumerable<Ride> LastRides
		{
			get { return repository.GetAll().Take(31); }
		}
		readonly IRideRepository repository = new SampleRideRepository();
		string username;
		string password;
		/// <summary>
		/// Blink phase for SetMau: 0 means the next tick shows the fault colour, 1 means it shows
		/// gray.
		/// </summary>
		int maubv=0;
		double hnangKyVong = 4;
		List<ProjectSanLuongNgayThangModel> listsanluongngay;
		ObservableCollection<ProjectSanLuongModel> listHBucXa;
		/// <summary>
		/// The detail yield rows of the last full LoadData, which LoadData(false) reuses.
		/// </summary>
		List<ProjectSanLuongModel> listHBucXaChiTiet = new List<ProjectSanLuongModel>();
		bool bucxadaload = false;
		List<WebApi.Entities.BangMaLoi> Bangloihientai;
		List<WebApi.Entities.DataHienHanh> listInverter;

		IOrderedEnumerable<ProjectSanLuongModel> loaddatahientai;
		/// <summary>
		/// Named XAML elements such as datepicker, chartView and aBusy exist only after
		/// InitializeComponent, so every access to them comes after that call.
		/// </summary>
		public MyView(string userstring, string pass)
		{
			luachon = 1;
			// The thread's UI culture and the resource culture get the same object, so strings
			// from AppResources match the thread's culture.
			var cultureInfo = new System.Globalization.CultureInfo("");
			System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
			AppResources.Culture = cultureInfo; // set the RESX for resource localization
			username = userstring;
			password = pass;


			InitializeComponent();
			((DatatemplateSelector)Resources["RowTemplate"]).InverterTemplate = new DataTemplate(CreateDeviceRow);
			_notificationRegistrationService = ServiceContainer.Resolve<INotificationRegistrationService>();

			datepicker.Date = DateTime.Now;

			var chart = new BarChart
			{
				Entries = LastRides.Select(CreateEntry),
				BackgroundColor = SKColors.Transparent,
				Margin = 5,
				LabelTextSize = 25
			};
			
			chartView.Chart = chart;
			datepicker.Format = "dd/MM/yyyy";
			stValue.IsVisible = false;
			// The bottom axis spans 0 to 24 with a major step of 3, giving nine labelled ticks (0,
			// 3, … 24).
			PlotModel model = new PlotModel();
			model.Axes.Add(
					new LinearAxis()
					{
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
						MajorGridlineStyle = LineStyle.Dot,
						MajorGridlineThickness = 0.5,
						MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
						TextColor = OxyColors.Black
						

					});
			// Series attach to these value axes through YAxisKey, so the keys "p", "v" and "i"
			// must match the ones set on the line series below.
			model.Axes.Add(
				new LinearAxis()
				{
					Position = AxisPosition.Left,
					Maximum = 10,
					Minimum = 0,
					AxislineThickness = 2,
					AxislineColor = OxyColors.SkyBlue,
					MajorStep = 2,

					MinorTickSize = 4,
					MajorTickSize = 7,
					FontSize = 8,
					TicklineColor = OxyColors.SkyBlue,
					MajorGridlineStyle = LineStyle.Dot,
					MajorGridlineThickness = 0.5,
					MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
					Title = "P",
					Key = "p"

				});
			model.Axes.Add(
				new LinearAxis()
				{
					Position = AxisPosition.Right,
					Maximum = 10,
					Minimum = 0,
					AxislineThickness = 2,
					AxislineColor = OxyColors.Green,
					MajorStep = 2,

					MinorTickSize = 4,
					MajorTickSize = 7,
					FontSize = 8,
					TicklineColor = OxyColors.Green,
					MajorGridlineStyle = LineStyle.Dot,
					MajorGridlineThickness = 0.5,
					MajorGridlineColor = OxyColor.FromArgb(50, 255, 255, 255),
					Title = "V",
					Key = "v"

				});
			// The current axis spans 0 to 1 in steps of 0.2 (six labels), which fits the sample
			// current values of 0.1 to 0.9.
			model.Axes.Add(
				new LinearAxis()
				{
					Position = AxisPosition.Right,
					Maximum = 1,
					Minimum = 0,
					AxislineThickness = 2,
					AxislineColor = OxyColors.Orange,
					MajorStep = .2,

					MinorTickSize = 4,
					MajorTickSize = 7,
					FontSize = 8,
					TicklineColor = OxyColors.Orange,
					MajorGridlineStyle = LineStyle.Dot,
					MajorGridlineThickness = 0.5,
					MajorGridlineColor = OxyColor.FromArgb(50, 255, 255, 255),
					Title = "I",
					Key = "i"

				});

			var voltline = new LineSeries
			{
				MarkerType = MarkerType.None,
				MarkerSize = 1,
				MarkerStroke = OxyColors.DarkGray,
				Color = OxyColors.SkyBlue,
				StrokeThickness = 2,
				MarkerFill = OxyColors.SkyBlue,
				MarkerStrokeThickness = 5,
				YAxisKey = "v"
			};


			var amperline = new LineSeries
			{
				MarkerType = MarkerType.None,
				MarkerSize = 1,
				MarkerStroke = OxyColors.Orange,
				Color = OxyColors.Orange,
				StrokeThickness = 2,
				MarkerFill = OxyColors.Orange,
				MarkerStrokeThickness = 5,
				YAxisKey = "i"
			};

			var powerline = new LineSeries
			{
				MarkerType = MarkerType.None,
				MarkerSize = 1,
				MarkerStroke = OxyColors.DarkGray,
				Color = OxyColors.Green,
				StrokeThickness = 2,
				MarkerFill = OxyColors.SkyBlue,
				MarkerStrokeThickness = 5,
				YAxisKey = "p"
			};
			var legend = new OxyPlot.Legends.Legend();
			legend.LegendTextColor = OxyColor.FromArgb(205, 0,0,0);
			legend.LegendTitleColor = OxyColor.FromArgb(205, 0, 0, 0);
			model.Legends.Add(legend);
			model.PlotAreaBorderColor = OxyColor.FromArgb(205, 0, 0, 0);
			model.SubtitleColor = OxyColor.FromArgb(205, 0, 0, 0);
			model.TextColor = OxyColor.FromArgb(205, 0, 0, 0);
			model.SelectionColor = OxyColor.FromArgb(205, 0, 0, 0);
			model.TitleColor = OxyColor.FromArgb(205, 0, 0, 0);


			// All three sample series use the same seven x positions, from 0 to 8.9, so their
			// points line up vertically on the 0–24 bottom axis.
			voltline.Points.Add(new DataPoint(0, 6));
			voltline.Points.Add(new DataPoint(1.4, 2.1));
			voltline.Points.Add(new DataPoint(2, 4.2));
			voltline.Points.Add(new DataPoint(3.3, 2.3));
			voltline.Points.Add(new DataPoint(4.7, 7.4));
			voltline.Points.Add(new DataPoint(6, 6.2));
			voltline.Points.Add(new DataPoint(8.9, 8.9));


			powerline.Points.Add(new DataPoint(0, 3));
			powerline.Points.Add(new DataPoint(1.4, 4.1));
			powerline.Points.Add(new DataPoint(2, 5.2));
			powerline.Points.Add(new DataPoint(3.3, 3.3));
			powerline.Points.Add(new DataPoint(4.7, 8.4));
			powerline.Points.Add(new DataPoint(6, 9.2));
			powerline.Points.Add(new DataPoint(8.9, 1.9));



			amperline.Points.Add(new DataPoint(0, 0.3));
			amperline.Points.Add(new DataPoint(1.4, 0.1));
			amperline.Points.Add(new DataPoint(2, 0.2));
			amperline.Points.Add(new DataPoint(3.3, 0.3));
			amperline.Points.Add(new DataPoint(4.7, 0.4));
			amperline.Points.Add(new DataPoint(6, 0.2));
			amperline.Points.Add(new DataPoint(8.9, 0.9));

			aBusy.IsRunning = false;
			datepicker.IsEnabled = true;
			
			
			aBusy.IsVisible = false;
			SizeChanged += MainPage_SizeChanged;
			// SetMau shows the fault colour only on every other tick, so this 500 ms timer gives a
			// one-second blink: 0.5 s gray, then 0.5 s fault colour. The timers repeat until the
			// page disappears; OnAppearing starts them again.
			int lan = lantimer;
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () =>
			{
				// interact with UI elements
				Device.BeginInvokeOnMainThread(() =>
				{
					SetMau();

				});
				return lan == lantimer; // True = Repeat again, False = Stop the timer
			});
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), () =>
			{
				// interact with UI elements
				Device.BeginInvokeOnMainThread(() =>
				{
					SetMauNang();
				});
				return lan == lantimer; // True = Repeat again, False = Stop the timer
			});
			model.Series.Add(voltline);

			model.Series.Add(powerline);

			model.Series.Add(amperline);
			lastclick = DateTime.Now;
			// Login is async void, so the constructor returns before the token arrives, and
			// exceptions from Login don't reach the caller.
			Login();
		}

		float demmau = 1;
		float demmau2 = 1;
		/// <summary>
		/// Priority when a fault is shown: any entry coloured red wins, then any entry in the
		/// "Dark" resource colour, otherwise DarkGray. For example, a list holding one Dark fault
		/// and one Red fault turns the indicator red. A null or empty list keeps it gray in both
		/// phases.
		/// </summary>
		private void SetMau()
		{
			if (maubv == 0)
			{
				maubv = 1;
				bvLoi.BackgroundColor = (Color)Application.Current.Resources["TextGray"];
				return;
			}
			else { maubv = 0; }
			if (Bangloihientai == null || Bangloihientai.Count == 0)
			{
				bvLoi.BackgroundColor = (Color)Application.Current.Resources["TextGray"];
			}
			else if (Bangloihientai.Find(p => p.ColorError == Color.Red) != null)
			{
				bvLoi.BackgroundColor = Color.Red;
			}
			else if (Bangloihientai.Find(p => p.ColorError == (Color)Application.Current.Resources["Dark"]) != null)
			{
				bvLoi.BackgroundColor = (Color)Application.Current.Resources["Dark"];
			}
			else
				bvLoi.BackgroundColor = Color.DarkGray;
		}
		int stepzoom=0;
		bool zoom = false;
		DateTime lastclick;

		LineSeries selectLine=null;

		DateTime? ngaydachonhientai;
		int luachon = 0;
		readonly INotificationRegistrationService _notificationRegistrationService;

        /// <summary>
        /// If the token is null or empty, no refresh timer starts and no data loads, but the config
        /// check below still runs.
        /// </summary>
        private async void Login()
        {
            string token = await GetDataApiService.GetTokenLogin(username, password);

            if (token != null && token.Length > 0)
            {
                // Every minute LoadData(true) runs on the main thread until the page disappears;
                // OnAppearing starts it again. The direct call after it loads once right away, so
                // the first data doesn't wait a minute.
                dangnhap = true;
                int lan = lantimer;
                Device.StartTimer(new TimeSpan(0, 1, 0), () =>
                {
                    // interact with UI elements
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadData(true);
                    });
                    return lan == lantimer; // True = Repeat again, False = Stop the timer
                }
                                    );

                LoadData(true);
            }

            var configPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "config");
            if (!File.Exists(configPath))
            {
                ToolbarItem_Clicked(null, null);
            }
            else
            {
                string config = File.ReadAllText(configPath);
                if (config.Length >= 1 && config.Length <= 2)
                {
                    ToolbarItem_Clicked(null, null);
                }
            }
        }

        /// <summary>
        /// Set to true when the page appears and to false when it disappears.
        /// </summary>
        bool isrun=true;
		/// <summary>
		/// Round of the page's repeating timers: each timer stops once OnDisappearing has moved it
		/// on. dangnhap tells OnAppearing that Login had started the one-minute reload.
		/// </summary>
		int lantimer = 0;
		bool dangnhap = false;
		/// <summary>
		/// Time the page was last hidden; until then it holds the construction time.
		/// </summary>
		DateTime datetimeDisappear = DateTime.Now;
        protected override void OnAppearing()
        {
			// Back from hidden: the timers that OnDisappearing stopped start again.
			if (!isrun)
			{
				int lan = lantimer;
				Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () =>
				{
					Device.BeginInvokeOnMainThread(() => SetMau());
					return lan == lantimer;
				});
				Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), () =>
				{
					Device.BeginInvokeOnMainThread(() => SetMauNang());
					return lan == lantimer;
				});
				if (dangnhap)
					Device.StartTimer(new TimeSpan(0, 1, 0), () =>
					{
						Device.BeginInvokeOnMainThread(() => LoadData(true));
						return lan == lantimer;
					});
			}
			isrun = true;
			base.OnAppearing();
           
        }

        protected override void OnDisappearing()
        {
			 datetimeDisappear = DateTime.Now;
			

			base.OnDisappearing();
			isrun = false;
			lantimer++;
			// Requests a full garbage collection each time the page goes off screen.
			GC.Collect();
		}
		
		int chonLoadInverter = 1;
		/// <summary>
		/// Task.Run moves the blocking GetBucXa call onto a thread-pool thread so the UI thread
		/// isn't held up. vitri and month are passed through unchanged.
		/// </summary>
		async Task<double> MakeRequestBucXaAsync(string vitri,int month)
		{
			return await Task.Run(
				() =>
				{
					try
					{
						return GetDataApiService.GetBucXa(vitri, month);
					}
					catch (Exception e)
					{

						Console.WriteLine("Error: " + e.Message);
					}
					// Reached only when GetBucXa throws. The message goes to the console, and 4 is
					// returned, the same value hnangKyVong starts with.
					return 4d;
				}
				);
		}

/*
 * Builds the month view: it fetches daily energy output for the month starting at the picked date,
 * fills days that have no record, and charts the days in date order. It also computes total
 * output, its money value and average sun hours per day, and then hides the busy indicator and
 * re-enables the date picker. Other helpers turn device, project and daily records into chart
 * bars, estimate expected sun hours from monthly irradiation, and regroup inverters under
 * per-project header rows with string-current statistics. LoadBucXa caches its per-location
 * results in listHBucXa after the first call and reuses them on later calls.
 */
        private async void LoadDataMonth()
        {
            gridToday.IsVisible = false;
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;

            listsanluongngay = await GetDataApiService.GetProjectMonthSanLuongIdUser(new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day));
            // On a null or empty result the busy indicator is cleared at once and an empty list is
            // used, so the chart still shows one bar per day.
            if (listsanluongngay == null || listsanluongngay.Count == 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                listsanluongngay = new List<WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel>();
            }

            // songay counts the days in the span that had a real record, and it is the divisor for
            // average sun hours below.
            int songay = 0;
            // The span runs from the picked date to the same day next month, so 15 Mar covers 15
            // Mar to 14 Apr, which is 31 days.
            for (DateTime date = datepicker.Date; date < datepicker.Date.AddMonths(1); date = date.AddDays(1))
            {
                if (listsanluongngay.Where(p => p.Year == date.Date.Year && p.Month == date.Date.Month && p.Day == date.Date.Day).Count() == 0)
                {
                    WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel point = new WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel();
                    // Each missing day gets a near-zero entry, so every day of the span has a bar
                    // and the day counts as empty.
                    point.SanLuong = 0.000001d;
                    point.Day = date.Day;
                    point.Month = date.Month;
                    point.Year = date.Year;
                    listsanluongngay.Add(point);
                }
                else
                    songay++;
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
            double congxuatpin = 0;
            // If lbSoDuAn does not parse as a number, congxuatpin stays 0 and the sun-hours label is
            // left unchanged.
            double.TryParse(lbSoDuAn.Text, out congxuatpin);

            lbP.Text = Resx.AppResources.tongsl + " = " + sanluong.ToString("N0") + " kWh";
            // The money value is total kWh times the app-wide price giadienEvn.
            lbH.Text = Resx.AppResources.tien + " = " + (sanluong * ((Application.Current) as App).giadienEvn).ToString("N0") + " NVND";
            if (congxuatpin > 0)
            {
                // Average sun hours is total output divided by congxuatpin, then by the days with
                // data: 3000 kWh, congxuatpin 100 and songay 30 give 1.0 h per day; a month without data
                // gives 0.
                lbTL.Text = Resx.AppResources.sohnangtb + " = " + ((sanluong / congxuatpin) / Math.Max(songay, 1)).ToString("N1") + "h/Ngày";
            }
            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            datepicker.IsEnabled = true;
        }
        private Microcharts.Entry CreateEntry(WpfApplication1.GetDataApi.ProjectSanLuongNgayThangModel item)
        {
            string label = item.Day.ToString();
            var color = SKColors.DarkCyan;
            var colortext = SKColors.DarkCyan.WithAlpha(200);

            return new Microcharts.Entry((float)item.SanLuong)
            {
                ValueLabel = item.SanLuong.ToString("F0"),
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
        private Microcharts.Entry CreateEntry(WebApi.Entities.DataHienHanh item)
        {
            string label = "■";
            var color = SKColors.DarkCyan;
            if (item.Fault_Code == 65535 || item.Status == 65535 || (DateTime.Now - item.Datetime.Value).TotalMinutes > 15)
            {
                color = SKColors.DarkGray;
            }
            else if (item.Fault_Code > 0)
            {
                color = SKColors.Red;
            }
            else if (item.Status > 0)
            {
                color = SKColors.Orange;
            }
            var colortext = SKColor.Parse(item.ColorID.ToHex());
            // A zero Pac is replaced with 0.1 in the passed object itself, and the bar is drawn in
            // thousandths, so a Pac of 2500 gives 2.5.
            if (item.Pac == 0)
                item.Pac = 0.1;
            return new Microcharts.Entry((float)item.Pac.Value / 1000)
            {
                TextColor = colortext,
                Label = label,
                Color = color.WithAlpha(255)
            };
        }
        private Microcharts.Entry CreateEntryChiTiet(WpfApplication1.GetDataApi.ProjectSanLuongModel item)
        {
            string label = "■";
            var color = SKColor.Parse(item.ColorID.ToHex());
            var colortext = SKColor.Parse(item.ColorID.ToHex());

            // A zero output is raised to 0.1 on the model itself before the bar is built.
            if (item.SanLuong == 0)
                item.SanLuong = 0.1d;
            return new Microcharts.Entry((float)item.SanLuong)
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
                        WebApi.Entities.DataHienHanh header = new WebApi.Entities.DataHienHanh();
                        // A project in list with no matching entry in listchitiet gets a header
                        // without name and colour.
                        item = listchitiet.Where(p => p.IdProjectString == idproject).FirstOrDefault();
                        if (item != null)
                        {
                            header.TenDuAn = item.TenDuAn;
                            header.ColorID = item.ColorID;
                        }
                        header.IdProjectString = idproject;

                        // After the insert, index i holds the header row, and the next pass
                        // reaches the moved device row, which then takes the project color in the
                        // else branch.
                        listgroup.Insert(i, header);
                    }
                    else
                    if (item != null)
                        listgroup[i].ColorID = item.ColorID;

                    var sostring = 0;
                    double sum = 0, count = 0;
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
                            count++;
                        }

                        if ((double)listgroup[i]["IS" + j.ToString()] > dongmax)
                            dongmax = (double)listgroup[i]["IS" + j.ToString()];

                    }
                    // For IS1=5.2, IS2=0.1, IS3=6.0 and IS4 null, SoString is 3 and DongTrungBinh
                    // is (5.2+6.0)/2 = 5.6.
                    if (count > 0)
                        listgroup[i].DongTrungBinh = sum / count;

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

/*
 * Code-behind for a page that switches among three views of plant output: day (1), month (2) and
 * inverter chart (3). SetLuaChon stores the mode in luachon, highlights its button and picks the
 * list source and row height, while the button handlers toggle gridToday, stValue, chartView and
 * oxyplot. Date changes reload through LoadData or LoadDataMonth depending on luachon, and the
 * month button keeps the picked day in ngaydachonhientai so that the day and chart buttons can put
 * it back. Tapping a row opens MainPage, and the toolbar item registers the device for
 * notifications tagged with the user's Id.
 */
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
            var brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(1, 0);
            brush.GradientStops.Add(new GradientStop(SKColor.Parse("#E45E26").ToFormsColor(), 0));
            brush.GradientStops.Add(new GradientStop(SKColor.Parse("#E45E26").ToFormsColor(), 1));
            // The offset is read before the decrement below, so the current call draws at the old
            // demmau value.
            brush.GradientStops.Add(new GradientStop(SKColor.Parse("#FC821F").ToFormsColor(), demmau));
            demmau = demmau - 0.1f;
            if (demmau < 0f)
            {
                demmau = 1f;
            }
            bvNang.Background = brush;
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
            bool dangthang = luachon == 2;
            SetLuaChon(2);
            // The day is saved before the picker is snapped below, so the day and chart buttons
            // can restore it; a second press in month view keeps the day saved by the first.
            if (!dangthang)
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
                var project = loaddatahientai.Where(p=>p.IdProjectString==item.IdProjectString).FirstOrDefault();
                if (project != null)
                {
                    MainPage page = new MainPage(project, datepicker.Date, null, null);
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
                SetButtonInverterChon(chonLoadInverter);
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

/*
 * Turns device log records into per-string display rows and switches the page's list between
 * inverters when one of five buttons is pressed. Each button handler calls SetButtonInverterChon
 * with its own number. Button 1 shows the already held listInverter. Buttons 2 to 5 fetch logs for
 * the picked date from GetDataApiService, pass them through ConvertDevicelogToDataHienHanh and
 * then LoadListInverter, and bind the result to listview. The conversion gates each of 24 string
 * values on a paired reading above 15, divides by that reading unless the device is type 4, and
 * shifts the timestamp by a number of hours chosen by TypeDevice. The page state chonLoadInverter,
 * listInverter and loaddatahientai is read or written along the way.
 */
        /// <summary>
        /// Builds one output row per input log, in the same order, so the result has as many rows
        /// as the input. For each of IS1 to IS24, a null source leaves the output field unset and a
        /// paired gate value not above 15 gives 0. Otherwise the value is divided by the gate for
        /// types other than 4, or copied unchanged for type 4. Device ID, project ID and SN are
        /// copied as they are.
        /// </summary>
        private List<DataHienHanh> ConvertDevicelogToDataHienHanh(List<WebApi.Entities.DeviceLog> list)
        {
            // A null input gives null back rather than an empty list, so whatever consumes the
            // result receives null in that case.
            if (list == null)
            {
                return null;
            }
            var rows = new List<DataHienHanh>();
            for (int i = 0; i < list.Count; i++)
            {
                var temp = new DataHienHanh();
                // Any TypeDevice other than 4, including values outside 1 to 3, takes this
                // dividing branch; only type 4 keeps the raw IS values.
                if (list[i].TypeDevice != 4)
                {
                    // A null IS1 skips the whole block, so temp.IS1 keeps whatever a new
                    // DataHienHanh starts with instead of becoming 0.
                    if (list[i].IS1 != null)
                    {
                        // The test is strictly greater than, so Idc1 of exactly 15 counts as weak
                        // and gives 0. Because only values above 15 reach the division, the
                        // divisor can never be zero there.
                        if (list[i].Idc1 > 15)
                        {
                            // Worked example: IS1 = 48 and Idc1 = 16 give 48 / 16 = 3. Whether a
                            // fractional part survives depends on the numeric types of IS1 and
                            // Idc1.
                            temp.IS1 = list[i].IS1 / list[i].Idc1;
                        }
                        else
                        {
                            // Weak readings are zeroed rather than left null, so such a string
                            // shows as 0; for example, IS1 = 48 with Idc1 = 10 gives 0.
                            temp.IS1 = 0;
                        }
                    }
                    // IS2 to IS12 repeat the same pattern, each paired with the Idc field of the
                    // same number.
                    if (list[i].IS2 != null)
                    {
                        if (list[i].Idc2 > 15)
                        {
                            temp.IS2 = list[i].IS2 / list[i].Idc2;
                        }
                        else
                        {
                            temp.IS2 = 0;
                        }
                    }
                    if (list[i].IS3 != null)
                    {
                        if (list[i].Idc3 > 15)
                        {
                            temp.IS3 = list[i].IS3 / list[i].Idc3;
                        }
                        else
                        {
                            temp.IS3 = 0;
                        }
                    }
                    if (list[i].IS4 != null)
                    {
                        if (list[i].Idc4 > 15)
                        {
                            temp.IS4 = list[i].IS4 / list[i].Idc4;
                        }
                        else
                        {
                            temp.IS4 = 0;
                        }
                    }
                    if (list[i].IS5 != null)
                    {
                        if (list[i].Idc5 > 15)
                        {
                            temp.IS5 = list[i].IS5 / list[i].Idc5;
                        }
                        else
                        {
                            temp.IS5 = 0;
                        }
                    }
                    if (list[i].IS6 != null)
                    {
                        if (list[i].Idc6 > 15)
                        {
                            temp.IS6 = list[i].IS6 / list[i].Idc6;
                        }
                        else
                        {
                            temp.IS6 = 0;
                        }
                    }
                    if (list[i].IS7 != null)
                    {
                        if (list[i].Idc7 > 15)
                        {
                            temp.IS7 = list[i].IS7 / list[i].Idc7;
                        }
                        else
                        {
                            temp.IS7 = 0;
                        }
                    }
                    if (list[i].IS8 != null)
                    {
                        if (list[i].Idc8 > 15)
                        {
                            temp.IS8 = list[i].IS8 / list[i].Idc8;
                        }
                        else
                        {
                            temp.IS8 = 0;
                        }
                    }
                    if (list[i].IS9 != null)
                    {
                        if (list[i].Idc9 > 15)
                        {
                            temp.IS9 = list[i].IS9 / list[i].Idc9;
                        }
                        else
                        {
                            temp.IS9 = 0;
                        }
                    }
                    if (list[i].IS10 != null)
                    {
                        if (list[i].Idc10 > 15)
                        {
                            temp.IS10 = list[i].IS10 / list[i].Idc10;
                        }
                        else
                        {
                            temp.IS10 = 0;
                        }
                    }
                    if (list[i].IS11 != null)
                    {
                        if (list[i].Idc11 > 15)
                        {
                            temp.IS11 = list[i].IS11 / list[i].Idc11;
                        }
                        else
                        {
                            temp.IS11 = 0;
                        }
                    }
                    // IS12 is the last value paired with an Idc field; the pairing changes from
                    // the next block on.
                    if (list[i].IS12 != null)
                    {
                        if (list[i].Idc12 > 15)
                        {
                            temp.IS12 = list[i].IS12 / list[i].Idc12;
                        }
                        else
                        {
                            temp.IS12 = 0;
                        }
                    }
                    // From IS13 onward the gate and divisor switch from Idc to Vdc fields with an
                    // offset of 12: IS13 uses Vdc1, IS14 uses Vdc2, and so on up to IS24 with
                    // Vdc12.
                    if (list[i].IS13 != null)
                    {
                        // The same strict threshold of 15 now applies to Vdc1. For example, IS13 =
                        // 600 with Vdc1 = 300 gives 2, while Vdc1 = 15 gives 0.
                        if (list[i].Vdc1 > 15)
                        {
                            temp.IS13 = list[i].IS13 / list[i].Vdc1;
                        }
                        else
                        {
                            temp.IS13 = 0;
                        }
                    }
                    if (list[i].IS14 != null)
                    {
                        if (list[i].Vdc2 > 15)
                        {
                            temp.IS14 = list[i].IS14 / list[i].Vdc2;
                        }
                        else
                        {
                            temp.IS14 = 0;
                        }
                    }
                    if (list[i].IS15 != null)
                    {
                        if (list[i].Vdc3 > 15)
                        {
                            temp.IS15 = list[i].IS15 / list[i].Vdc3;
                        }
                        else
                        {
                            temp.IS15 = 0;
                        }
                    }
                    if (list[i].IS16 != null)
                    {
                        if (list[i].Vdc4 > 15)
                        {
                            temp.IS16 = list[i].IS16 / list[i].Vdc4;
                        }
                        else
                        {
                            temp.IS16 = 0;
                        }
                    }
                    if (list[i].IS17 != null)
                    {
                        if (list[i].Vdc5 > 15)
                        {
                            temp.IS17 = list[i].IS17 / list[i].Vdc5;
                        }
                        else
                        {
                            temp.IS17 = 0;
                        }
                    }
                    if (list[i].IS18 != null)
                    {
                        if (list[i].Vdc6 > 15)
                        {
                            temp.IS18 = list[i].IS18 / list[i].Vdc6;
                        }
                        else
                        {
                            temp.IS18 = 0;
                        }
                    }
                    if (list[i].IS19 != null)
                    {
                        if (list[i].Vdc7 > 15)
                        {
                            temp.IS19 = list[i].IS19 / list[i].Vdc7;
                        }
                        else
                        {
                            temp.IS19 = 0;
                        }
                    }
                    if (list[i].IS20 != null)
                    {
                        if (list[i].Vdc8 > 15)
                        {
                            temp.IS20 = list[i].IS20 / list[i].Vdc8;
                        }
                        else
                        {
                            temp.IS20 = 0;
                        }
                    }
                    if (list[i].IS21 != null)
                    {
                        if (list[i].Vdc9 > 15)
                        {
                            temp.IS21 = list[i].IS21 / list[i].Vdc9;
                        }
                        else
                        {
                            temp.IS21 = 0;
                        }
                    }
                    if (list[i].IS22 != null)
                    {
                        if (list[i].Vdc10 > 15)
                        {
                            temp.IS22 = list[i].IS22 / list[i].Vdc10;
                        }
                        else
                        {
                            temp.IS22 = 0;
                        }
                    }
                    if (list[i].IS23 != null)
                    {
                        if (list[i].Vdc11 > 15)
                        {
                            temp.IS23 = list[i].IS23 / list[i].Vdc11;
                        }
                        else
                        {
                            temp.IS23 = 0;
                        }
                    }
                    // IS24 closes the dividing branch, paired with Vdc12.
                    if (list[i].IS24 != null)
                    {
                        if (list[i].Vdc12 > 15)
                        {
                            temp.IS24 = list[i].IS24 / list[i].Vdc12;
                        }
                        else
                        {
                            temp.IS24 = 0;
                        }
                    }
                }
                else
                {
                    // Type 4 uses the same gates and threshold as the other branch but stores the
                    // IS values unchanged. An IS1 of 48 with Idc1 = 16 therefore stays 48 here
                    // instead of becoming 3, while Idc1 = 10 still gives 0.
                    if (list[i].IS1 != null)
                    {
                        if (list[i].Idc1 > 15)
                        {
                            temp.IS1 = list[i].IS1;
                        }
                        else
                        {
                            temp.IS1 = 0;
                        }
                    }
                    if (list[i].IS2 != null)
                    {
                        if (list[i].Idc2 > 15)
                        {
                            temp.IS2 = list[i].IS2;
                        }
                        else
                        {
                            temp.IS2 = 0;
                        }
                    }
                    if (list[i].IS3 != null)
                    {
                        if (list[i].Idc3 > 15)
                        {
                            temp.IS3 = list[i].IS3;
                        }
                        else
                        {
                            temp.IS3 = 0;
                        }
                    }
                    if (list[i].IS4 != null)
                    {
                        if (list[i].Idc4 > 15)
                        {
                            temp.IS4 = list[i].IS4;
                        }
                        else
                        {
                            temp.IS4 = 0;
                        }
                    }
                    if (list[i].IS5 != null)
                    {
                        if (list[i].Idc5 > 15)
                        {
                            temp.IS5 = list[i].IS5;
                        }
                        else
                        {
                            temp.IS5 = 0;
                        }
                    }
                    if (list[i].IS6 != null)
                    {
                        if (list[i].Idc6 > 15)
                        {
                            temp.IS6 = list[i].IS6;
                        }
                        else
                        {
                            temp.IS6 = 0;
                        }
                    }
                    if (list[i].IS7 != null)
                    {
                        if (list[i].Idc7 > 15)
                        {
                            temp.IS7 = list[i].IS7;
                        }
                        else
                        {
                            temp.IS7 = 0;
                        }
                    }
                    if (list[i].IS8 != null)
                    {
                        if (list[i].Idc8 > 15)
                        {
                            temp.IS8 = list[i].IS8;
                        }
                        else
                        {
                            temp.IS8 = 0;
                        }
                    }
                    if (list[i].IS9 != null)
                    {
                        if (list[i].Idc9 > 15)
                        {
                            temp.IS9 = list[i].IS9;
                        }
                        else
                        {
                            temp.IS9 = 0;
                        }
                    }
                    if (list[i].IS10 != null)
                    {
                        if (list[i].Idc10 > 15)
                        {
                            temp.IS10 = list[i].IS10;
                        }
                        else
                        {
                            temp.IS10 = 0;
                        }
                    }
                    if (list[i].IS11 != null)
                    {
                        if (list[i].Idc11 > 15)
                        {
                            temp.IS11 = list[i].IS11;
                        }
                        else
                        {
                            temp.IS11 = 0;
                        }
                    }
                    // As in the dividing branch, IS1 to IS12 are gated on the Idc field of the
                    // same number.
                    if (list[i].IS12 != null)
                    {
                        if (list[i].Idc12 > 15)
                        {
                            temp.IS12 = list[i].IS12;
                        }
                        else
                        {
                            temp.IS12 = 0;
                        }
                    }
                    // IS13 to IS24 are gated on Vdc1 to Vdc12 here too, matching the offset of 12
                    // used in the dividing branch.
                    if (list[i].IS13 != null)
                    {
                        if (list[i].Vdc1 > 15)
                        {
                            temp.IS13 = list[i].IS13;
                        }
                        else
                        {
                            temp.IS13 = 0;
                        }
                    }
                    if (list[i].IS14 != null)
                    {
                        if (list[i].Vdc2 > 15)
                        {
                            temp.IS14 = list[i].IS14;
                        }
                        else
                        {
                            temp.IS14 = 0;
                        }
                    }
                    if (list[i].IS15 != null)
                    {
                        if (list[i].Vdc3 > 15)
                        {
                            temp.IS15 = list[i].IS15;
                        }
                        else
                        {
                            temp.IS15 = 0;
                        }
                    }
                    if (list[i].IS16 != null)
                    {
                        if (list[i].Vdc4 > 15)
                        {
                            temp.IS16 = list[i].IS16;
                        }
                        else
                        {
                            temp.IS16 = 0;
                        }
                    }
                    if (list[i].IS17 != null)
                    {
                        if (list[i].Vdc5 > 15)
                        {
                            temp.IS17 = list[i].IS17;
                        }
                        else
                        {
                            temp.IS17 = 0;
                        }
                    }
                    if (list[i].IS18 != null)
                    {
                        if (list[i].Vdc6 > 15)
                        {
                            temp.IS18 = list[i].IS18;
                        }
                        else
                        {
                            temp.IS18 = 0;
                        }
                    }
                    if (list[i].IS19 != null)
                    {
                        if (list[i].Vdc7 > 15)
                        {
                            temp.IS19 = list[i].IS19;
                        }
                        else
                        {
                            temp.IS19 = 0;
                        }
                    }
                    if (list[i].IS20 != null)
                    {
                        if (list[i].Vdc8 > 15)
                        {
                            temp.IS20 = list[i].IS20;
                        }
                        else
                        {
                            temp.IS20 = 0;
                        }
                    }
                    if (list[i].IS21 != null)
                    {
                        if (list[i].Vdc9 > 15)
                        {
                            temp.IS21 = list[i].IS21;
                        }
                        else
                        {
                            temp.IS21 = 0;
                        }
                    }
                    if (list[i].IS22 != null)
                    {
                        if (list[i].Vdc10 > 15)
                        {
                            temp.IS22 = list[i].IS22;
                        }
                        else
                        {
                            temp.IS22 = 0;
                        }
                    }
                    if (list[i].IS23 != null)
                    {
                        if (list[i].Vdc11 > 15)
                        {
                            temp.IS23 = list[i].IS23;
                        }
                        else
                        {
                            temp.IS23 = 0;
                        }
                    }
                    if (list[i].IS24 != null)
                    {
                        if (list[i].Vdc12 > 15)
                        {
                            temp.IS24 = list[i].IS24;
                        }
                        else
                        {
                            temp.IS24 = 0;
                        }
                    }
                }
                // The timestamp is shifted by device type: type 1 keeps the time, types 2 and 4
                // add 12 hours, and type 3 adds 16. Any other type leaves temp.Datetime
                // unassigned, so it keeps its starting value.
                if (list[i].TypeDevice == 1)
                {
                    temp.Datetime = list[i].Datetime;
                }
                else if (list[i].TypeDevice == 2 || list[i].TypeDevice == 4)
                {
                    // Reading Datetime.Value requires the log's Datetime to have a value for types
                    // 2, 3 and 4, while type 1 copies it as it is. Example: 08:00 becomes 20:00
                    // the same day, and 14:00 becomes 02:00 the next day, because AddHours carries
                    // over into the date.
                    temp.Datetime = list[i].Datetime.Value.AddHours(12);
                }
                else if (list[i].TypeDevice == 3)
                {
                    // Example: 09:30 plus 16 hours gives 01:30 on the following day.
                    temp.Datetime = list[i].Datetime.Value.AddHours(16);
                }
                // These identifiers sit outside the type branches, so they are copied for every
                // row whatever its TypeDevice.
                temp.IdDevice = list[i].IdDevice;
                temp.IdProjectString = list[i].IdProject;
                temp.SN = list[i].SN;
                // The row is added even when all IS fields were skipped as null, so the output
                // count always matches the input count.
                rows.Add(temp);
            }
            return rows;
        }
        /// <summary>
        /// Switches the list to inverter number i, where the buttons pass 1 to 5. Because the
        /// method is async void, the click handlers call it without awaiting, and the part after
        /// the await runs once the fetch returns. An i outside 1 to 5 still resets all five buttons
        /// and, unless it is 1, still triggers a fetch, but no button is left highlighted.
        /// </summary>
        private async void SetButtonInverterChon(int i)
        {
            // The selection is recorded before any await, so it is already updated while the fetch
            // is still in progress.
            chonLoadInverter = i;
            // All five buttons are cleared first, so only the one set in the final if chain ends
            // up LightBlue.
            btIn1.BackgroundColor = Color.WhiteSmoke;
            btIn2.BackgroundColor = Color.WhiteSmoke;
            btIn3.BackgroundColor = Color.WhiteSmoke;
            btIn4.BackgroundColor = Color.WhiteSmoke;
            btIn5.BackgroundColor = Color.WhiteSmoke;
            // Inverter 1 is served from listInverter without a network call. Before that list is
            // bound, listInverter[0].DongMax is copied into the App's dongmax when the list holds
            // an item; before the first load it is null. Every other number goes through a fetch.
            if (i != 1)
            {
                // The API argument is one lower than the button number, so button 2 asks for 1 and
                // button 5 asks for 4. The date is read from datepicker at the moment of the
                // click.
                List<WebApi.Entities.DeviceLog> deviceLogs = await GetDataApiService.GetLogHieuXuat(datepicker.Date, i - 1);
                // A fetch that returns after another inverter or view was chosen is dropped.
                if (chonLoadInverter != i || luachon != 3)
                    return;
                // If the fetch returns null, the conversion returns null, and that null is what
                // LoadListInverter receives.
                List<WebApi.Entities.DataHienHanh> datahientai = ConvertDevicelogToDataHienHanh(deviceLogs);
                // loaddatahientai.ToList() gives LoadListInverter a new list, so adding to or
                // removing from that list leaves loaddatahientai unchanged, although the items
                // themselves are shared.
                List<DataHienHanh> newlists = LoadListInverter(datahientai, loaddatahientai.ToList());
                // Setting ItemsSource replaces all shown rows. It runs after the await, so the
                // previous rows stay visible until the fetch returns.
                listview.ItemsSource = newlists;
            }
            else
            {
                if (listInverter != null && listInverter.Count > 0)
                    (Application.Current as App).dongmax = listInverter[0].DongMax;
                // The cached list is bound directly, so the view shows the same list object that
                // listInverter refers to.
                listview.ItemsSource = listInverter;
            }
            // For any i other than 1 this runs only after the await above, so every button stays
            // WhiteSmoke until the fetch for that inverter completes.
            if (i == 1)
            {
                btIn1.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 2)
            {
                btIn2.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 3)
            {
                btIn3.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 4)
            {
                btIn4.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 5)
            {
                btIn5.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
        }
        /// <summary>
        /// Each handler passes its own fixed number. Button 1 shows the cached list, and buttons 2
        /// to 5 fetch with that number minus one.
        /// </summary>
        private void btIn1_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(1);
        }

        /// <summary>
        /// Traced: pressing btIn2 sets chonLoadInverter to 2, calls GetLogHieuXuat with the picked
        /// date and 1, binds the converted rows, and then turns btIn2 LightBlue.
        /// </summary>
        private void btIn2_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(2);
        }

        /// <summary>
        /// Traced: pressing btIn3 fetches with argument 2 and highlights btIn3 once the rows are
        /// bound.
        /// </summary>
        private void btIn3_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(3);
        }

        /// <summary>
        /// Pressing btIn4 fetches with argument 3 and highlights btIn4 once the rows are bound.
        /// </summary>
        private void btIn4_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(4);
        }

        /// <summary>
        /// Pressing btIn5 fetches with argument 4, the highest argument any button sends to
        /// GetLogHieuXuat.
        /// </summary>
        private void btIn5_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(5);
        }

/*
 * Builds, in code, the list cell for one device row: a grid holding one horizontal stack with an
 * id badge, a name label and 24 bars. The labels bind to IdDevice, ColorID and TenDuAn on the
 * row's binding context. Each bar binds its width and colour to DataGet through two converters,
 * passing its own slot number so the converters can pick that slot's value. FindResource looks up
 * those converters.
 */
        /// <summary>
        /// Bar parameters run from 1 up to this count, one bar per slot.
        /// </summary>
        private const int BarCount = 24;

        public MyView()
        {
            InitializeComponent ();
        }

        private ViewCell CreateDeviceRow()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0),
                ColumnSpacing = 0,
                Padding = new Thickness(0)
            };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SemiLight");
            // A single row of fixed height 10, which leaves room for the 8-high bars.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var stack = new StackLayout
            {
                Spacing = 1,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(stack, 0);
            Grid.SetColumnSpan(stack, 1);
            Grid.SetRow(stack, 0);

            var idLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                WidthRequest = 24,
                MaxLines = 1,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 8,
                FontFamily = "Arial",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            idLabel.SetBinding(Label.TextProperty, "IdDevice");
            // The badge background comes from each item's ColorID, so every device keeps its own
            // colour.
            idLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorID");
            stack.Children.Add(idLabel);

            var nameLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 9,
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, "TenDuAn");
            nameLabel.SetDynamicResource(Label.TextColorProperty, "TextBlack");
            stack.Children.Add(nameLabel);

            // Looked up once per row and shared by all bars; only the parameter differs between
            // bars.
            var sizeConverter = (IValueConverter)FindResource("ConverterSize");
            var colorConverter = (IValueConverter)FindResource("ConverterColor");

            for (int index = 1; index <= BarCount; index++)
            {
                // The parameter is passed as a string, so the third bar gets "3".
                string parameter = index.ToString();
                var bar = new BoxView
                {
                    HeightRequest = 8,
                    Margin = new Thickness(0)
                };
                // Both bindings read the same DataGet value: one converter turns it into a width,
                // the other into a colour.
                bar.SetBinding(VisualElement.WidthRequestProperty, new Binding("DataGet", converter: sizeConverter, converterParameter: parameter));
                bar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("DataGet", converter: colorConverter, converterParameter: parameter));
                stack.Children.Add(bar);
            }

            grid.Children.Add(stack);
            return new ViewCell { View = grid };
        }

        private object FindResource(string key)
        {
            // A key found in the page's own resources wins over the application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

/*
 * Builds the plant dashboard for the chosen date by merging per-inverter daily yield rows with the
 * latest live inverter readings. LoadData first folds yield rows into one summary per project, or
 * reuses the existing list, then walks the live readings project by project. It fills numbered
 * per-slot values on each summary, collects current fault and warning entries into Bangloihientai,
 * and gives each project a Fault_code. It then feeds the running totals to the power bar, the
 * yield bar chart, the fault-breakdown gauge and the expected-versus-actual gauge. It ends by
 * re-applying the current list selection through SetLuaChon.
 */
		/// <summary>
		/// Passing false skips the yield download and rebuilds only the live part from listHBucXa
		/// and listHBucXaChiTiet.
		/// The method is async void, so callers cannot await it, and two overlapping calls both
		/// write the same labels, charts and Bangloihientai.
		/// </summary>
		async void LoadData(bool isLoadBucXa = true)
		{
			(Xamarin.Forms.Application.Current as App).widthListview = listview.Width;
			// After more than an hour since datetimeDisappear, the picker jumps back to today.
			// This happens before the isrun check, so the date is reset even when no data is then
			// loaded.
			if ((DateTime.Now - datetimeDisappear).TotalHours > 1)
			{
				datetimeDisappear = DateTime.Now;
				datepicker.Date = DateTime.Now;

			}
			if (isrun == false)
			{
				return;
			}
			ObservableCollection<ProjectSanLuongModel> lissanluong = new ObservableCollection<ProjectSanLuongModel>();
			List<ProjectSanLuongModel> lissanluongChiTiet = new List<ProjectSanLuongModel>();
			if (isLoadBucXa)
			{
				// Yield rows whose SN contains "??" are dropped. Ordering by IdProject makes the
				// grouping, and so each project's colour index, follow project id order.
				var listdatadetail = await WpfApplication1.GetDataApi.GetDataApiService.GetProjectSanLuongByDatePlusChiTiet(datepicker.Date);
				// A failed download leaves the figures shown until the next load.
				if (listdatadetail == null)
					return;
				lissanluongChiTiet = listdatadetail.Where(h => h.SN.Contains("??") == false).OrderBy(p => p.IdProject).ToList();
				var listgroup = lissanluongChiTiet.GroupBy(p => p.IdProject);
				int index = 0;
				// Only SanLuong is summed over the group; every other summary field is copied from
				// the group's first row. DemLoi is the zero-based position of the group.
				foreach (var item in listgroup)
				{
					ProjectSanLuongModel pr = new ProjectSanLuongModel();
					pr.IdProject = item.First().IdProject;
					pr.DemLoi = index;
					pr.SanLuong = item.Sum(h => h.SanLuong);

					pr.ViTri = item.First().ViTri;
					pr.TenDuAn = item.First().TenDuAn;
					pr.CongXuatPin = item.First().CongXuatPin;
					pr.CongXuatInverter = item.First().CongXuatInverter;
					pr.BucXaH = item.First().BucXaH;
					pr.Numblock = item.First().Numblock;
					pr.listSN = item.First().listSN;
					pr.listIdDevice = item.First().listIdDevice;
					pr.ThanhPho = item.First().ThanhPho;
					pr.SoInThayStatus = item.First().SoInThayStatus;
					pr.IdProjectString = item.First().IdProjectString;
					// Colours repeat every 28 projects, so the 29th project (index 28) reuses the
					// first colour.
					pr.ColorID = App.AlistColor[(index) % 28];
					pr.MaEVN = item.First().MaEVN;
					pr.LinkEvn = item.First().LinkEvn;
					pr.SoInLoi = item.First().SoInLoi;
					(Xamarin.Forms.Application.Current as App).giadienEvn = ((float?)item.First().SoInLoi / 1000).Value;
					// Each detail row takes its project's index and colour, so the per-inverter
					// bars in the yield chart match the project's colour.
					foreach (var it in item)
					{
						it.DemLoi = index;
						it.ColorID = pr.ColorID;
					}
					lissanluong.Add(pr);
					index++;
				}
				// Hands the new summaries to LoadBucXa. The same objects are then updated in place
				// by the live-data pass below.
				LoadBucXa(lissanluong);
				listHBucXaChiTiet = lissanluongChiTiet;
			}
			else
			{
				// Reuses the summaries and detail rows from an earlier load, so the live pass
				// overwrites their slot values and Fault_code.
				lissanluong = listHBucXa;
				lissanluongChiTiet = listHBucXaChiTiet;
			}
			// Totals the panel capacity of all projects; the next line totals yield times SoInLoi
			// per project.
			lbSoDuAn.Text = lissanluong.Sum(p => p.CongXuatPin.Value).ToString("N0");
			lbTongTien.Text = lissanluong.Sum(p => p.SanLuong * p.SoInLoi.Value).ToString("N0");




			double PAC = 0;

			double PInverter = 0;

			List<WebApi.Entities.DataHienHanh> listHienThi = new List<WebApi.Entities.DataHienHanh>();
			// If this call returns null, every counter below stays at zero, and the gauges and
			// power bar use those zeros.
			List<WebApi.Entities.DataHienHanh> listHienHanh = await GetDataApiService.GetListDataHienHanh();

			double maxPac = 1;
			Bangloihientai = new List<WebApi.Entities.BangMaLoi>();
			int soinverter = 0;
			int soloi = 0;
			int sostatus = 0;
			int soloimang = 0;
			if (listHienHanh != null)
			{

				// LoadListInverter gets the readings in the order the service returned them,
				// before they are sorted by IdDevice.
				listInverter = LoadListInverter(listHienHanh, lissanluongChiTiet);
				listHienHanh = listHienHanh.OrderBy(p => p.IdDevice).ToList();

				var listIdProject = listHienHanh.GroupBy(p => p.IdProjectString).ToList();

				// maxPac is the best Pac-to-CongSuatIn ratio among readings stamped after today's
				// midnight, or 100 when there are none. It is used later to dim each healthy
				// inverter's colour relative to the best one.
				var listHomNay = listHienHanh.Where(p => p.Datetime > DateTime.Now.Date);
				if (listHomNay == null || listHomNay.Count() == 0)
				{
					maxPac = 100;
				}
				else
				{
					maxPac = listHomNay.Max(p => p.Pac.Value / p.CongSuatIn);
				}
				foreach (var readings in listIdProject)
				{
					// Live readings are grouped by IdProjectString and matched to summaries by
					// that key. A project with no live readings keeps whatever Fault_code and slot
					// values it already had.
					var listIt = lissanluong.Where(p => p.IdProjectString == readings.Key);
					foreach (var pr in listIt)
					{
						double congsuatinverter = 0;
						bool iscapnhat = true;
						// When SoInThayStatus is 1, slots follow the project's SN list from the
						// service: slot i+1 is the reading whose SN is the i-th serial, and the
						// inverter count is the list length. Otherwise every reading in the group
						// is counted and fills the next slot in order.
						if (pr.SoInThayStatus == 1)
						{
                            pr.listIdDevice = new List<int>();
                            // listIdDevice is reset to a new empty list before the call and passed
                            // to it.
                            pr.listSN = await GetDataApiService.GetSNByIdProject(pr.IdProject.Value, pr.listIdDevice);
							if (pr.listSN != null)
							{
								soinverter += pr.listSN.Count;
								for (int i = 0; i < pr.listSN.Count; i++)
								{
									// An SN with no reading leaves its slot untouched. Only the
									// first reading with a matching SN is used.
									var matches = readings.Where(p => p.SN == pr.listSN[i]);

									if (matches != null && matches.Count() > 0)
									{
										var reading = matches.First();
										listHienThi.Add(reading);
										// Readings not stamped today are still listed, but they
										// set no slot values and add nothing to PAC or PInverter.
										if (reading.Datetime.Value.Date == DateTime.Now.Date)
										{
											// Name_dv above 1000 carries a capacity in its last
											// three digits, so 1050 adds 50. Any reading without
											// that form clears iscapnhat, which stops the
											// project's CongXuatInverter from being replaced.
											if (reading.Name_dv != null && reading.Name_dv > 1000)
											{
												congsuatinverter += reading.Name_dv.Value % 1000;
											}
											else
											{
												iscapnhat = false;
											}
											PInverter += reading.CongSuatIn;
											PAC += reading.Pac.Value;
											// The slot percentage is Pac / 10 / CongSuatIn, capped
											// at 99. For example, Pac 5000 with CongSuatIn 50
											// gives 10.
											double percent = reading.Pac.Value / 10 / reading.CongSuatIn;
											if (percent > 99)
											{
												percent = 99;
											}
											// The summary is written through a string indexer, so
											// slot n uses keys such as "Pac1", "id1" and "CX1" for
											// n = 1.
											pr["Pac" + (i + 1).ToString()] = percent;
											if (reading.Temp > pr.Temp)
											{
												pr.Temp = reading.Temp.Value;
											}
											pr["id" + (i + 1).ToString()] = reading.IdDevice.Value;
											pr["CX" + (i + 1).ToString()] = reading.CongSuatIn;

											// The checks run in this order, and the first match
											// sets the slot: a reading older than 10 minutes
											// (network loss, light gray), fault code 65535
											// (inverter link lost, gray), any other positive fault
											// (red, looked up through GetMaLoi), a positive status
											// (warning, Dark, Type 1), and otherwise normal.
											var lechgio = reading.Datetime.Value - DateTime.Now;
											if (lechgio.TotalMinutes < -10)
											{
												// Only the first slot adds a network-loss entry, so
												// a project whose whole group is stale yields one
												// list entry and not one per inverter.
												if (i == 0)
												{
													var maLoi = new WebApi.Entities.BangMaLoi();
													maLoi.TenLoiTT = "Mất kết nối mạng";
													maLoi.MoTa = "Kiểm tra lại kết nối internet, kiểm tra lại hệ thống có bị ngắt điện, kiểm tra lại dây nối và thiết bị truyền thông";
													maLoi.MaLoiTT = 11111111;
													maLoi.project = pr;
													maLoi.pac = 0;
													maLoi.Type = 2;
													maLoi.data = reading;
													maLoi.IdDevice = reading.IdDevice.Value;
													maLoi.ColorError = Xamarin.Forms.Color.LightGray;
													maLoi.date = reading.Datetime.Value;
													Bangloihientai.Add(maLoi);
												}

												pr["color" + (i + 1).ToString()] = Xamarin.Forms.Color.LightGray;
												pr["IN" + (i + 1).ToString()] = true;
												pr["F" + (i + 1).ToString()] = true;

												pr["TextF" + (i + 1).ToString()] = reading.IdDevice + " ➔ Mất kết nối mạng";
											}
											else
											{
												if (reading.Fault_Code == 65535)
												{


													var maLoi = new WebApi.Entities.BangMaLoi();
													maLoi.TenLoiTT = "Mất kết nối Inverter";
													maLoi.MoTa = "Kiểm tra lại dây nối và thiết bị truyền thông với Inverter";
													maLoi.MaLoiTT = 65535;
													maLoi.project = pr;
													maLoi.pac = 0;
													maLoi.Type = 2;
													maLoi.data = reading;
													maLoi.IdDevice = reading.IdDevice.Value;
													maLoi.ColorError = Xamarin.Forms.Color.Gray;
													maLoi.date = reading.Datetime.Value;
													Bangloihientai.Add(maLoi);
													pr["color" + (i + 1).ToString()] = Xamarin.Forms.Color.Gray;
													pr["IN" + (i + 1).ToString()] = true;
													pr["F" + (i + 1).ToString()] = true;

													pr["TextF" + (i + 1).ToString()] = reading.IdDevice + " ➔ Mất kết nối Inverter";

												}
												else
												{
													// Fault entries come from GetMaLoi and warnings from
													// GetStatus, and both are then given the project,
													// the reading and its time. Faults are marked Type
													// 2, warnings Type 1.
													if (reading.Fault_Code > 0)
													{
														var maLoi = GetDataApiService.GetMaLoi(reading.Fault_Code.Value);
														maLoi.ColorError = Xamarin.Forms.Color.Red;
														maLoi.pac = reading.Pac;
														maLoi.project = pr;
														maLoi.data = reading;
														maLoi.Type = 2;
														maLoi.date = reading.Datetime.Value;
														maLoi.IdDevice = reading.IdDevice.Value;
														Bangloihientai.Add(maLoi);

														pr["color" + (i + 1).ToString()] = Xamarin.Forms.Color.Red;
														pr["IN" + (i + 1).ToString()] = true;
														pr["F" + (i + 1).ToString()] = true;

														pr["TextF" + (i + 1).ToString()] = reading.IdDevice + " ➔ " + reading.GetMaLoi().TenLoiTT;
													}
													else
													{
														if (reading.Status > 0)
														{
															var trangThai = GetDataApiService.GetStatus(reading.Status.Value);
															trangThai.ColorError = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
															trangThai.Type = 1;
															trangThai.date = reading.Datetime.Value;
															trangThai.project = pr;
															trangThai.data = reading;
															trangThai.pac = reading.Pac;
															trangThai.IdDevice = reading.IdDevice.Value;
															Bangloihientai.Add(trangThai);


															pr["color" + (i + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
															pr["IN" + (i + 1).ToString()] = true;
															pr["F" + (i + 1).ToString()] = true;

															pr["TextF" + (i + 1).ToString()] = reading.IdDevice + " ➔ " + reading.GetStatus().TenLoiTT;
														}
														else
														{
															// F is false only in this normal case, which marks
															// the slot as having no fault text.
															pr["color" + (i + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"];
															pr["IN" + (i + 1).ToString()] = true;
															pr["F" + (i + 1).ToString()] = false;
														}

													}
												}
											}




											// Only fault-free readings that are not stale get
											// dimmed: alpha is scaled by the reading's share of
											// maxPac, with 0.1 as the floor. For example, a ratio
											// 0.5 of maxPac halves the alpha, and 0.05 becomes
											// 0.1.
											if (reading.Fault_Code == 0 && (Color)pr["color" + (i + 1).ToString()] != Xamarin.Forms.Color.LightGray)
											{

												if (reading.Pac.Value / reading.CongSuatIn / maxPac > 0.1)
												{
													pr["color" + (i + 1).ToString()] = ((Color)pr["color" + (i + 1).ToString()]).MultiplyAlpha(reading.Pac.Value / reading.CongSuatIn / maxPac);
												}
												else
												{
													pr["color" + (i + 1).ToString()] = ((Color)pr["color" + (i + 1).ToString()]).MultiplyAlpha(0.1);

												}
											}
										}
									}
								}
							}
						}
						else
						{
							// count advances only for readings stamped today, so slots stay packed
							// with no gaps from older readings.
							int count = 0;
							foreach (var reading in readings)
							{
								soinverter += 1;
								{


									listHienThi.Add(reading);
									// Same per-reading logic as the SN-list path above. Slot
									// numbers come from count, and here the network-loss entry is
									// added for the first of today's readings.
									if (reading.Datetime.Value.Date == DateTime.Now.Date)
									{
										if (reading.Name_dv != null && reading.Name_dv > 1000)
										{
											congsuatinverter += reading.Name_dv.Value % 1000;
										}
										else
										{
											iscapnhat = false;
										}
										PAC += reading.Pac.Value;
										PInverter += reading.CongSuatIn;
										double percent = reading.Pac.Value / 10 / reading.CongSuatIn;
										if (percent > 99)
										{
											percent = 99;
										}
										pr["Pac" + (count + 1).ToString()] = percent;
										if (reading.Temp > pr.Temp)
										{
											pr.Temp = reading.Temp.Value;
										}
										pr["id" + (count + 1).ToString()] = reading.IdDevice.Value;
										pr["CX" + (count + 1).ToString()] = reading.CongSuatIn;

										var lechgio = reading.Datetime.Value - DateTime.Now;
										if (lechgio.TotalMinutes < -10)
										{
											if (count == 0)
											{

												var maLoi = new WebApi.Entities.BangMaLoi();
												maLoi.TenLoiTT = "Mất kết nối mạng";
												maLoi.MoTa = "Kiểm tra lại kết nối internet, kiểm tra lại hệ thống có bị ngắt điện, kiểm tra lại dây nối và thiết bị truyền thông";
												maLoi.MaLoiTT = 11111111;
												maLoi.pac = 0;
												maLoi.Type = 2;
												maLoi.date = reading.Datetime.Value;
												maLoi.IdDevice = reading.IdDevice.Value;
												maLoi.project = pr;
												maLoi.data = reading;
												maLoi.ColorError = Xamarin.Forms.Color.LightGray;
												Bangloihientai.Add(maLoi);
											}
											pr["color" + (count + 1).ToString()] = Xamarin.Forms.Color.LightGray;
											pr["IN" + (count + 1).ToString()] = true;
											pr["F" + (count + 1).ToString()] = true;

											pr["TextF" + (count + 1).ToString()] = reading.IdDevice + " ➔ Mất kết nối mạng";
										}
										else
										{
											if (reading.Fault_Code == 65535)
											{


												var maLoi = new WebApi.Entities.BangMaLoi();
												maLoi.TenLoiTT = "Mất kết nối inverter";
												maLoi.MoTa = "Kiểm tra lại dây nối và thiết bị truyền thông với Inverter";
												maLoi.MaLoiTT = 65535;
												maLoi.pac = 0;
												maLoi.Type = 2;
												maLoi.date = reading.Datetime.Value;
												maLoi.project = pr;
												maLoi.data = reading;
												maLoi.IdDevice = reading.IdDevice.Value;
												maLoi.ColorError = Xamarin.Forms.Color.Gray;
												Bangloihientai.Add(maLoi);
												pr["color" + (count + 1).ToString()] = Xamarin.Forms.Color.Gray;
												pr["IN" + (count + 1).ToString()] = true;
												pr["F" + (count + 1).ToString()] = true;

												pr["TextF" + (count + 1).ToString()] = reading.IdDevice + " ➔ Mất kết nối Inverter";

											}
											else
											{
												if (reading.Fault_Code > 0)
												{
													var maLoi = GetDataApiService.GetMaLoi(reading.Fault_Code.Value);
													maLoi.ColorError = Xamarin.Forms.Color.Red;
													maLoi.Type = 2;
													maLoi.project = pr;
													maLoi.data = reading;
													maLoi.date = reading.Datetime.Value;
													maLoi.IdDevice = reading.IdDevice.Value;
													maLoi.pac = reading.Pac;
													Bangloihientai.Add(maLoi);
													pr["color" + (count + 1).ToString()] = Xamarin.Forms.Color.Red;
													pr["IN" + (count + 1).ToString()] = true;
													pr["F" + (count + 1).ToString()] = true;

													pr["TextF" + (count + 1).ToString()] = reading.IdDevice + " ➔ " + reading.GetMaLoi().TenLoiTT;
												}
												else
												{
													if (reading.Status > 0)
													{
														var trangThai = GetDataApiService.GetStatus(reading.Status.Value);
														trangThai.ColorError = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
														trangThai.Type = 1;
														trangThai.project = pr;
														trangThai.data = reading;
														trangThai.date = reading.Datetime.Value;
														trangThai.IdDevice = reading.IdDevice.Value;
														trangThai.pac = reading.Pac;
														Bangloihientai.Add(trangThai);
														pr["color" + (count + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
														pr["IN" + (count + 1).ToString()] = true;
														pr["F" + (count + 1).ToString()] = true;

														pr["TextF" + (count + 1).ToString()] = reading.IdDevice + " ➔ " + reading.GetStatus().TenLoiTT;
													}
													else
													{
														pr["color" + (count + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"];
														pr["IN" + (count + 1).ToString()] = true;
														pr["F" + (count + 1).ToString()] = false;
													}
												}
											}
										}
										if (reading.Fault_Code == 0 && (Color)pr["color" + (count + 1).ToString()] != Xamarin.Forms.Color.LightGray)
										{
											if (reading.Pac.Value / reading.CongSuatIn / maxPac > 0.1)
											{
												pr["color" + (count + 1).ToString()] = ((Color)pr["color" + (count + 1).ToString()]).MultiplyAlpha(reading.Pac.Value / reading.CongSuatIn / maxPac);
											}
											else
											{

												pr["color" + (count + 1).ToString()] = ((Color)pr["color" + (count + 1).ToString()]).MultiplyAlpha(0.1);
											}
										}
                                        count++;
									}
								}
							}
							// The measured inverter capacity replaces CongXuatInverter only in
							// this path, and only when there are readings of today and every one
							// carried a Name_dv above 1000.
							if (iscapnhat && count > 0)
							{
								if (pr.CongXuatInverter != congsuatinverter)
								{
									pr.CongXuatInverter = congsuatinverter;
								}
							}
						}

						// The project's status comes from its newest reading. If even that is more
						// than 10 minutes old, the whole project counts as a network loss
						// (Fault_code 2), and the readings are added to soloimang, filtered by
						// listSN when that list exists.
						var newest = readings.Max(p => p.Datetime.Value);
						var lechgioduan = newest - DateTime.Now;
						if (lechgioduan.TotalMinutes < -10)
						{
							if (pr.listSN != null)
							{
								soloimang += readings.Where(p => pr.listSN.Contains(p.SN)).Count();
							}
							else
							{
								soloimang += readings.Count();
							}
							if (pr != null)
							{
								pr.Fault_code = 2;
							}
							// The age label uses the largest whole unit. For example, 150 minutes
							// gives hours 2 and "2h", and 3000 minutes gives days 2 and "2d".
							var timespan = DateTime.Now - newest;
							long minutes = (long)timespan.TotalMinutes;
							long hours = minutes / 60;
							long day = hours / 24;
							if(day>0)
                            {
								pr.ThoiGianTruoc = day.ToString() + "d " + AppResources.ago;
							}else if(hours>0)
                            {
								pr.ThoiGianTruoc = hours.ToString() + "h " + AppResources.ago;
							}
							else if(minutes>0)
                            {
								pr.ThoiGianTruoc = minutes.ToString() + "m " + AppResources.ago;
							}
						}
						else
						{
							// A non-null but empty SN list falls to the unfiltered branch below,
							// so all readings in the group count.
							if (pr.listSN != null && pr.listSN.Count > 0)
							{
								// Fault code 65535 is counted as an inverter link loss, not as a
								// fault. Status 65535 is excluded from warnings.
								int loi = readings.Where(p => p.Fault_Code > 0 && p.Fault_Code != 65535 && pr.listSN.Contains(p.SN)).Count();
								int loimang = readings.Where(p => p.Fault_Code == 65535 && pr.listSN.Contains(p.SN)).Count();
								int canhbao = readings.Where(p => p.Status > 0 && p.Status != 65535 && pr.listSN.Contains(p.SN)).Count();
								// Priority is fault (1), then inverter link loss (4), then warning
								// (3), then normal (5). Link losses are still added to soloimang
								// when faults are also present, but warnings are then not counted.
								if (loi > 0)
								{
									if (pr != null)
									{
										pr.Fault_code = 1;
									}
									soloi += loi;

									soloimang += loimang;
								}
								else if (loimang > 0)
								{
									soloimang += loimang;
									if (pr != null)
									{
										pr.Fault_code = 4;
									}
								}
								else if (canhbao > 0)
								{
									// The warning total grows by the number of warning readings.
									if (pr != null)
									{
										pr.Fault_code = 3;
									}
									sostatus += canhbao;
								}
								else
								{
									pr.Fault_code = 5;
								}
							}
							else
							{
								// Same classification as above, without filtering by serial
								// number.
								int loi = readings.Where(p => p.Fault_Code > 0 && p.Fault_Code != 65535).Count();
								int loimang = readings.Where(p => p.Fault_Code == 65535).Count();
								int canhbao = readings.Where(p => p.Status > 0 && p.Status != 65535).Count();
								if (loi > 0)
								{
									if (pr != null)
									{
										pr.Fault_code = 1;
									}
									soloi += loi;

									soloimang += loimang;
								}
								else if (loimang > 0)
								{
									soloimang += loimang;
									if (pr != null)
									{
										pr.Fault_code = 4;
									}
								}
								else if (canhbao > 0)
								{
									if (pr != null)
									{
										pr.Fault_code = 3;
									}
									sostatus += canhbao;
								}
								else
								{
									pr.Fault_code = 5;
								}
							}
						}

					}
				}
			}

			// The power bar width is PAC / PInverter / 1000 * 100. For example, PAC 40000 with
			// PInverter 50 gives 80; with no capacity of today it is 0.
			bvNang.WidthRequest = PInverter > 0 ? (int)(PAC / PInverter / 1000 * 100) : 0;
			lbPac.Text = (PAC / 1000).ToString("N1");

			var chartSanLuong = new BarChart();
			// One bar per detail yield row. The axis top is at least hnangKyVong * 120, so with
			// hnangKyVong 4 the axis reaches 480 unless some bar is larger.
			chartSanLuong.Entries = lissanluongChiTiet.Select(CreateEntryChiTiet);
			if(lissanluongChiTiet!=null && lissanluongChiTiet.Count > 0)
            {
				var max = lissanluongChiTiet.Max(p => p.SanLuong);
				if(max< hnangKyVong*120)
                {
					chartSanLuong.MaxValue = (float)hnangKyVong * 120;
				}
				else
                {
					chartSanLuong.MaxValue = (float)max;
				}
			}			
			chartSanLuong.BackgroundColor = SKColors.Transparent;
			chartSanLuong.Margin = 1;
			chartSanLuong.LabelTextSize = 50;
			oxyplot.Chart = chartSanLuong;
			var gaugeLoi = new RadialGaugeChart();
			gaugeLoi.BackgroundColor = SKColor.Empty;
			gaugeLoi.LabelTextSize = 25;
			// The fault gauge's full scale is the inverter count gathered above.
			gaugeLoi.MaxValue = soinverter;


			var gaugeHNang = new RadialGaugeChart();
			gaugeHNang.BackgroundColor = SKColor.Empty;
			gaugeHNang.LabelTextSize = 25;
			// Actual hours are total yield divided by total panel capacity. For example, 2000 over
			// 500 gives 4.0h, shown next to the expected hnangKyVong.
			double hnangThucTe = (lissanluong.Sum(p => p.SanLuong) / lissanluong.Sum(p => p.CongXuatPin.Value));
			var entriesHNang = new List<Entry>();
			entriesHNang.Add(new Entry((float)hnangKyVong)
			{
				Color = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"]).ToHex())
			});
			lbkyvong.Text = hnangKyVong.ToString("F1")+"h";
			entriesHNang.Add(new Entry((float)hnangThucTe)
			{
				Color = SKColor.Parse("#D8762B")
			});
			lbthucte.Text = hnangThucTe.ToString("F1") + "h";

			var entries = new List<Entry>();
			entries.Add(new Entry(soloi)
			{
				Color = SKColor.Parse("#EC2629"),
				TextColor = SKColor.Parse("#EC2629"),
				Label = AppResources.loitb,
				ValueLabel = soloi.ToString(),
			});
			entries.Add(new Entry(soloimang)
			{
				Color = SKColor.Parse("#6D6D6D"),
				TextColor = SKColor.Parse("#6D6D6D"),
				Label = AppResources.loimang,
				ValueLabel = soloimang.ToString()
			});

			entries.Add(new Entry(sostatus)
			{
				Color = SKColor.Parse("#D8762B"),
				TextColor = SKColor.Parse("#D8762B"),
				Label = AppResources.canhbao,
				ValueLabel = sostatus.ToString(),
			});
			// Stable inverters are whatever remains of the inverter count after faults, network
			// and link losses, and warnings.
			int ondinh = soinverter - sostatus - soloi - soloimang;
			entries.Add(new Entry(ondinh)
			{
				Color = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"]).ToHex()),
				TextColor = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"]).ToHex()),
				Label = AppResources.ondinh,
				ValueLabel = ondinh.ToString()
			});
			// The two comparison entries are sorted by value, so their order in the gauge depends
			// on which one is smaller.
			entriesHNang = entriesHNang.OrderBy(p => p.Value).ToList();
			gaugeHNang.Entries = entriesHNang;
			gaugeLoi.Entries = entries;
			chartloi.Chart = gaugeLoi;

			chartpercent.Chart = gaugeHNang;



			// Sorting by Fault_code puts faulty projects (1) first and normal ones (5) last.
			loaddatahientai = lissanluong.OrderBy(p => p.Fault_code);

			// Re-applies the current selection to the freshly built data.
			SetLuaChon(luachon);


		}

	}

}