/*
 * A page's code-behind that builds a bar chart from the first 31 rides of a sample repository and
 * an OxyPlot model holding three fixed sample series, then signs in with the stored credentials.
 * Two repeating UI timers run from construction: a 500 ms one drives the blinking fault indicator
 * in SetMau and a 200 ms one calls SetMauNang. After a non-empty token comes back, Login loads
 * data at once and again every minute, then checks a local "config" file. MakeRequestBucXaAsync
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
			_ = new AreaSeries
			{
				Fill = OxyColors.SkyBlue,
				StrokeThickness = 1,
				MarkerSize = 1,
				MarkerType = MarkerType.None,
				MarkerStroke = OxyColors.SkyBlue,
				MarkerFill = OxyColors.Yellow,
				MarkerStrokeThickness = 1
			};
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
			model.LegendTextColor = OxyColor.FromArgb(205, 0,0,0);
			model.LegendTitleColor = OxyColor.FromArgb(205, 0, 0, 0);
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

			new List<ContentView>();
			
			aBusy.IsRunning = false;
			datepicker.IsEnabled = true;
			
			
			aBusy.IsVisible = false;
			SizeChanged += MainPage_SizeChanged;
			// SetMau shows the fault colour only on every other tick, so this 500 ms timer gives a
			// one-second blink: 0.5 s gray, then 0.5 s fault colour. Returning true keeps the
			// timer repeating.
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () =>
			{
				// interact with UI elements
				Device.BeginInvokeOnMainThread(() =>
				{
					SetMau();

				});
				return true; // True = Repeat again, False = Stop the timer
			});
			Device.StartTimer(new TimeSpan(0, 0, 0, 0, 200), () =>
			{
				// interact with UI elements
				Device.BeginInvokeOnMainThread(() =>
				{
					SetMauNang();
				});
				return true; // True = Repeat again, False = Stop the timer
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
				bvLoi.BackgroundColor = (Color)Color.DarkGray;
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
                // Every minute LoadData(true) runs on the main thread. The direct call after it
                // loads once right away, so the first data doesn't wait a minute. Each successful
                // Login adds another such timer.
                Device.StartTimer(new TimeSpan(0, 1, 0), () =>
                {
                    // interact with UI elements
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadData(true);
                    });
                    return true; // True = Repeat again, False = Stop the timer
                }
                                    );

                LoadData(true);
            }

            var fileip = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "config");
            if (!File.Exists(fileip))
            {
                ToolbarItem_Clicked(null, null);
            }
            else
            {
                string ip = File.ReadAllText(fileip);
                if (ip.Length >= 1 && ip.Length <= 2)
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
		/// Time the page was last hidden; until then it holds the construction time.
		/// </summary>
		DateTime datetimeDisappear = DateTime.Now;
        protected override void OnAppearing()
        {
			isrun = true;
			base.OnAppearing();
           
        }

        protected override void OnDisappearing()
        {
			 datetimeDisappear = DateTime.Now;
			

			base.OnDisappearing();
			isrun = false;
			// Requests a full garbage collection each time the page goes off screen.
			GC.Collect();
		}
		
		int chonLoadInverer = 1;
		/// <summary>
		/// Task.Run moves the blocking GetBucXa call onto a thread-pool thread so the UI thread
		/// isn't held up. vitri and mont are passed through unchanged.
		/// </summary>
		async Task<double> MakeRequestBucXaAsync(string vitri,int mont)
		{
			return await Task.Run(
				() =>
				{
					try
					{
						return GetDataApiService.GetBucXa(vitri, mont);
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
	}

}
